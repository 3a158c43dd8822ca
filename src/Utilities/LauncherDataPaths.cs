using System;
using System.IO;
using GameLauncher.Models.Patcher;

namespace GameLauncher.Utilities
{
    /// <summary>
    /// Per-user data folders of this launcher. Each launcher id gets its own root inside the
    /// per-user app data folder, so launchers of different owners never share data. Every getter
    /// creates its folder.
    /// </summary>
    public static class LauncherDataPaths
    {
        /// <summary>
        /// The folder all launchers used to share before each moved into its own root.
        /// </summary>
        public static string SharedRoot =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "GameLauncher");

        /// <summary>
        /// Folder name of this launcher, from its LauncherId setting ("Launcher_0" when unset).
        /// </summary>
        public static string Scope => "Launcher_" + LauncherConfig.LAUNCHER_ID;

        public static string GetRootDirectory() => Ensure(Path.Combine(SharedRoot, Scope));
        public static string GetLogsDirectory() => Ensure(Path.Combine(GetRootDirectory(), "Logs"));
        public static string GetSettingsDirectory() => Ensure(Path.Combine(GetRootDirectory(), "Settings"));
        public static string GetDataDirectory() => Ensure(Path.Combine(GetRootDirectory(), "Data"));
        public static string GetCacheDirectory() => Ensure(Path.Combine(GetRootDirectory(), "Cache"));

        /// <summary>
        /// Scratch folder under the system temp path, for update downloads and old temp files.
        /// </summary>
        public static string GetTempDirectory() => Ensure(Path.Combine(Path.GetTempPath(), "GameLauncherCache", Scope));
        public static string GetTempUpdatesDirectory() => Ensure(Path.Combine(GetTempDirectory(), "Updates"));

        private static string Ensure(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
