using System;

namespace GameLauncher.Models.Patcher.Manifest
{
    /// <summary>
    /// The launcher status file ({LaunchersHostUrl}{LauncherId}/{StatusName}): kill switch,
    /// maintenance, alert, minimum builds and the latest published launcher builds.
    /// </summary>
    public class LauncherStatusJSON
    {
        public bool IsEnabled { get; set; } = true;
        public bool IsActiveBySystem { get; set; } = true;
        public bool MaintenanceMode { get; set; }
        public string? AlertMessage { get; set; }
        public long? MinimumRequiredBuildId { get; set; }
        public DateTimeOffset? GlobalMinimumRequiredCommitTimestamp { get; set; }
        public LastLauncherBuilds? LastLauncherBuilds { get; set; }
    }

    public class LastLauncherBuilds
    {
        public LastLauncherBuildInfo? Windows { get; set; }
    }

    /// <summary>
    /// A published launcher build and its zip. Also kept in the update cache (XML).
    /// </summary>
    public class LastLauncherBuildInfo
    {
        public long LauncherBuildId { get; set; }
        public DateTimeOffset? GitHubCommitTimestamp { get; set; }
        public string? DownloadZipUrl { get; set; }
        public string? ZipFileName { get; set; }
        public long ZipFileSize { get; set; }
        public string? ZipFileHash { get; set; }
    }
}
