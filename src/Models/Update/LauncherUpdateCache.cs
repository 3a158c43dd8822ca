using System;
using GameLauncher.Models.Patcher.Manifest;

namespace GameLauncher.Models.Update
{
    /// <summary>
    /// Metadata of a downloaded launcher update zip (update_cache.xml, XmlSerializer).
    /// </summary>
    public class LauncherUpdateCache
    {
        public LastLauncherBuildInfo? BuildInfo { get; set; }
        public DateTime DownloadedAt { get; set; }
        public bool IsDownloadComplete { get; set; }
        public string? ZipFilePath { get; set; }
    }
}
