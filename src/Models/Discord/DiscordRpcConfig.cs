using System;

namespace GameLauncher.Models.Discord;

/// <summary>
/// Discord Rich Presence configuration (per app).
/// </summary>
public class DiscordRpcConfig
{
	/// <summary>
	/// Defaults to 0 until assigned.
	/// </summary>
	public long LauncherId { get; set; } = 0;
	/// <summary>Discord Application ID (appId) used for RPC connection.</summary>
	public string ApplicationId { get; set; } = string.Empty;

	/// <summary>
	/// If false, the Launcher will not connect to Discord.
	/// </summary>
	public bool Enabled { get; set; } = true;

	/// <summary>Asset key for the launcher's large image (usually static).</summary>
	public string LauncherLargeImageKey { get; set; } = "launcher_icon";

	/// <summary>Alt text for the launcher large image.</summary>
	public string LauncherLargeImageText { get; set; } = "Game Launcher Cloud";

	/// <summary>
	/// Asset key for the launcher's small image.
	/// Empty => no small image.
	/// </summary>
	public string LauncherSmallImageKey { get; set; } = string.Empty;

	/// <summary>Idle state text (when launcher is open, before game starts).</summary>
	public string IdleStateText { get; set; } = "Browsing Library";

	/// <summary>
	/// Independent of LauncherSmallImageKey, which can still be empty while this stays true.
	/// </summary>
	public bool ShowSmallImage { get; set; } = true;
	public bool EnableButton { get; set; } = true;
	public string ButtonLabel { get; set; } = "Ask to Join";
	public string ButtonUrl { get; set; } = "https://launcher.example/";

	/// <summary>
	/// Only the application ID is checked; image keys, button label and URL may still be empty.
	/// </summary>
	public bool IsValid()
	{
		// Whitespace-only counts as missing, so an ID of spaces fails validation and no RPC
		// connection should be attempted with it.
		return !string.IsNullOrWhiteSpace(ApplicationId);
	}
}
