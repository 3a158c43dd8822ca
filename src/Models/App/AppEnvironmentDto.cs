/*
 * Holds one app environment's install and play state, its optional build and tier-lock details,
 * and read-only values derived from them. CustomVersion reads through AppBuild, so it stays null
 * when only AppBuildId is set and no build object is attached.
 */
using System;
using System.Collections.Generic;
using GameLauncher.API.Models.AppModel;

namespace GameLauncher.Models.App;

public class AppEnvironmentDto
{
	public long Id { get; set; }

	public bool IsEnabled { get; set; } = true;
	public DateTime InstallDate { get; set; } = DateTime.Today;
	public DateTime LastPlayedDate { get; set; } = DateTime.Today;
	public string? Name { get; set; }
	public DateTimeOffset CreatedAt { get; set; }
	public DateTimeOffset UpdatedDate { get; set; }
	public long AppId { get; set; }
	public long? AppBuildId { get; set; }
	public long? NewsId { get; set; }
	public bool IsSystem { get; set; }
	public bool IsHidden { get; set; }
	public string? Alias { get; set; }
	public string? AccessCode { get; set; }
	public string? InstallPath { get; set; }
	public bool IsInstalled { get; set; }
	public AppBuildDto? AppBuild { get; set; }
	public AppPlatformsSettings? PlatformsSettingsOverride { get; set; }

	public string? CustomVersion => AppBuild?.CustomVersion;

	public bool IsTierLocked { get; set; }

	public List<string>? RequiredTierNames { get; set; }

	public string? TierLockReason { get; set; }

	/// <summary>
	/// Joins names with ", ", so ["Gold", "Silver"] gives "Gold, Silver"; a null or empty list
	/// gives an empty string, never null.
	/// </summary>
	public string RequiredTierLabel =>
		RequiredTierNames is { Count: > 0 }
			? string.Join(", ", RequiredTierNames)
			: string.Empty;

	// The "friendlier" version of "Name"
	public string? DisplayName =>
		string.IsNullOrEmpty(Alias) ? Name : Alias;
}
