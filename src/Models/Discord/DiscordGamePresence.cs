namespace GameLauncher.Models.Discord;

/// <summary>
/// Presence for a running game: title plus the optional button and joinable party from the app's
/// Discord settings.
/// </summary>
public class DiscordGamePresence
{
	public DiscordGamePresence(long appId, string title)
	{
		AppId = appId;
		Title = title;
	}

	public long AppId { get; }
	public string Title { get; }
	public string? ButtonLabel { get; set; }
	public string? ButtonUrl { get; set; }
	public string? PartyId { get; set; }
	public int PartySize { get; set; }
	public int PartyMax { get; set; }
	public string? JoinSecret { get; set; }
}
