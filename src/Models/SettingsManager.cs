using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameLauncher.Models.App;
using Newtonsoft.Json;

namespace GameLauncher.Models
{
    /// <summary>
    /// The user's launcher settings, kept in the settings folder as settings.json.
    /// </summary>
    public class LauncherUserSettings
    {
        public string Language { get; set; } = "en_US";
        /// <summary>
        /// Index into WindowResolution's size list (6 = 1600x900).
        /// </summary>
        public int CurrentResolution { get; set; } = 6;
        /// <summary>
        /// What happens when a game starts: 0 keep open, 1 minimize, 2 close.
        /// </summary>
        public int OnAppLaunchAction { get; set; }
        public bool AutoLogin { get; set; }
        public string Email { get; set; } = string.Empty;
        /// <summary>
        /// Stored encrypted by the sign-in view model.
        /// </summary>
        public string Password { get; set; } = string.Empty;
        /// <summary>
        /// Decimal MB/s; 0 or less means no cap.
        /// </summary>
        public double MaxDownloadSpeedMBps { get; set; }
        public bool UseDefaultInstallLocation { get; set; } = true;
        public string? CustomInstallFolder { get; set; }
        public long LastSelectedAppId { get; set; }
        public Dictionary<long, long> LastSelectedEnvironmentPerApp { get; set; } = new();
    }

    /// <summary>
    /// Loads and saves the user settings and the per-game records (settings.json and apps.json
    /// in the settings folder). An unreadable file starts from defaults.
    /// </summary>
    public static class SettingsManager
    {
        private static readonly object _lock = new();
        private static LauncherUserSettings? _settings;

        private static string SettingsPath => Path.Combine(Utility.GetSettingsDirectory(), "settings.json");
        private static string GamesInfoPath => Path.Combine(Utility.GetSettingsDirectory(), "apps.json");

        public static LauncherUserSettings Settings
        {
            get
            {
                lock (_lock)
                {
                    return _settings ??= Read<LauncherUserSettings>(SettingsPath) ?? new LauncherUserSettings();
                }
            }
        }

        public static void SaveSettings()
        {
            lock (_lock)
            {
                Write(SettingsPath, Settings);
            }
        }

        public static List<AppInfo>? LoadGamesInfo()
        {
            lock (_lock)
            {
                return Read<List<AppInfo>>(GamesInfoPath);
            }
        }

        public static void SaveGamesInfo(IEnumerable<AppInfo> games)
        {
            lock (_lock)
            {
                Write(GamesInfoPath, games.ToList());
            }
        }

        private static T? Read<T>(string path) where T : class
        {
            try
            {
                return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : null;
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"SettingsManager: Could not read {path} - {ex.Message}");
                return null;
            }
        }

        private static void Write(string path, object value)
        {
            try
            {
                // Written to a temp file first, so a failed write keeps the previous file.
                string temp = path + ".tmp";
                File.WriteAllText(temp, JsonConvert.SerializeObject(value, Formatting.Indented));
                File.Move(temp, path, true);
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"SettingsManager: Could not save {path} - {ex.Message}");
            }
        }
    }
}
