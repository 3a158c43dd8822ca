/*
 * Exposes the launcher's settings as typed static properties, and each one reads its key again
 * through LauncherSettings.Get on every access, so the value follows that lookup order: runtime
 * override, sidecar, executable trailer, then App.config. Text values pass through unchanged and
 * may be null, while numbers, flags and timestamps are parsed with fallbacks for missing or
 * unparseable values. Setters go through SetAppSetting, which records a session override first and
 * then tries to save the value to the executable's config file. LogConfiguration gathers the
 * settings into one text block for the error log when configuration logging is on, and
 * ManifestLoaded lets other code be told when a manifest has loaded.
 */
namespace GameLauncher.Models.Patcher
{
    using App = global::GameLauncher.App;
    using System;
    using GameLauncher;

    public static class LauncherConfig
    {
        /// <summary>
        /// Plain text settings like this one return null when the key is absent from every source,
        /// because Get mirrors AppSettings, so callers and LogConfiguration have to allow for null.
        /// </summary>
        public static string LAUNCHERS_HOST_URL
        {
            get
            {
                return LauncherSettings.Get("LaunchersHostUrl");
            }
        }
        public static string SYSTEM_MIRROR_HOST_URL
        {
            get
            {
                return LauncherSettings.Get("SystemMirrorHostUrl");
            }
        }
        public static string USERS_HOST_URL
        {
            get
            {
                return LauncherSettings.Get("UsersHostUrl");
            }
        }
        public static string BACKEND_URL
        {
            get
            {
                return LauncherSettings.Get("BackendUrl");
            }
        }
        public static string CLIENT_ID
        {
            get
            {
                return LauncherSettings.Get("ClientId");
            }
        }
        public static long LAUNCHER_ID
        {
            get
            {
                // The value is read as text and parsed on each access, and nothing is cached here.
                string value = LauncherSettings.Get("LauncherId");
                if (long.TryParse(value, out long result))
                {
                    return result;
                }
                // A missing key or a value that is not a whole number in long range gives 0. For
                // example, "12a" or an empty value both give 0, so 0 can't be told apart from an
                // unset id.
                return 0;
            }
        }
        public static string OAUTH_CALLBACK_URL
        {
            get
            {
                // Unlike the other URLs, this never returns null, because a missing key yields the
                // localhost default. An empty string in a source is returned as is, since ?? only
                // replaces null.
                return LauncherSettings.Get("OAuthCallbackUrl") ?? "http://localhost:3000";
            }
        }

        public static string LAUNCHER_MANIFEST_FILENAME
        {
            get
            {
                return LauncherSettings.Get("LauncherManifestFilename");
            }
        }

        public static string LAUNCHER_MANIFEST_FILENAME_V2
        {
            get
            {
                return LauncherSettings.Get("LauncherManifestFilenamev2");
            }
        }

        public static string STATUS_NAME
        {
            get
            {
                return LauncherSettings.Get("StatusName");
            }
        }

        public static bool USE_NEWS_MANIFEST
        {
            get
            {
                string value = LauncherSettings.Get("UseNewsManifest");
                // A flag reads true only when the value parses as a boolean and is true, so a
                // missing value, "yes" or "1" all read false. bool.TryParse ignores case and
                // surrounding whitespace, so " TRUE " counts as true.
                return bool.TryParse(value, out bool result) && result;
            }
        }

        public static string NEWS_MANIFEST_FILENAME
        {
            get
            {
                return LauncherSettings.Get("NewsManifestFilename");
            }
        }

        public static string MAINAPP_SUBDIRECTORY_NAME
        {
            get
            {
                return LauncherSettings.Get("MainAppSubdirectoryName");
            }
            set
            {
                // The new value goes in as a runtime override, so Get returns it at once for the
                // rest of the session, even if saving the config file fails.
                SetAppSetting("MainAppSubdirectoryName", value);
            }
        }

        public static bool ShowServerStatus
        {
            get
            {
                string value = LauncherSettings.Get("ShowServerStatus");
                return bool.TryParse(value, out bool result) && result;
            }
            set
            {
                // bool.ToString() stores "True" or "False", and the getter's case-insensitive
                // TryParse reads either one back.
                SetAppSetting("ShowServerStatus", value.ToString());
            }
        }

        /// <summary>
        /// The sender is null because the class is static. The handler list is held in a static
        /// field, so subscribers stay attached for the life of the process unless they remove
        /// themselves.
        /// </summary>
        public static event EventHandler? ManifestLoaded;

        public static void NotifyManifestLoaded()
        {
            // The ?. operator skips the call when no handler is attached, and any handlers run
            // synchronously on the calling thread.
            ManifestLoaded?.Invoke(null, EventArgs.Empty);
        }

        public static bool VerifyFilesAtLauncherStart
        {
            get
            {
                string value = LauncherSettings.Get("VerifyFilesAtLauncherStart");
                return bool.TryParse(value, out bool result) && result;
            }
            set
            {
                SetAppSetting("VerifyFilesAtLauncherStart", value.ToString());
            }
        }

        public static bool VerifyFilesAtAppStart
        {
            get
            {
                string value = LauncherSettings.Get("VerifyFilesAtAppStart");
                return bool.TryParse(value, out bool result) && result;
            }
            set
            {
                SetAppSetting("VerifyFilesAtAppStart", value.ToString());
            }
        }

        public static string GlobalCustomLaunchArguments
        {
            get
            {
                return LauncherSettings.Get("GlobalCustomLaunchArguments");
            }
            set
            {
                SetAppSetting("GlobalCustomLaunchArguments", value);
            }
        }

        public static int CheckForUpdatesInterval
        {
            get
            {
                string value = LauncherSettings.Get("CheckForUpdatesInterval");
                if (int.TryParse(value, out int result))
                {
                    return result;
                }
                // A missing value or one that is not an integer gives 0. LogConfiguration prints
                // this value in minutes.
                return 0;
            }
            set
            {
                SetAppSetting("CheckForUpdatesInterval", value.ToString());
            }
        }

        public static bool PlaySlideShowOnStart
        {
            get
            {
                string value = LauncherSettings.Get("PlaySlideShowOnStart");
                return bool.TryParse(value, out bool result) && result;
            }
            set
            {
                SetAppSetting("PlaySlideShowOnStart", value.ToString());
            }
        }

        public static int SlideShowInterval
        {
            get
            {
                string value = LauncherSettings.Get("SlideShowInterval");
                if (int.TryParse(value, out int result))
                {
                    return result;
                }
                // Same fallback to 0. LogConfiguration prints this value in seconds.
                return 0;
            }
            set
            {
                SetAppSetting("SlideShowInterval", value.ToString());
            }
        }

        public static bool AnalyticsTrackingEnabled
        {
            get
            {
                string value = LauncherSettings.Get("AnalyticsTrackingEnabled");
                // The default is the reverse of the other flags: this one is on unless the value
                // parses as false. A missing value or "off" gives true, because TryParse fails and
                // the leading ! turns that into true. "false" gives false and "true" gives true.
                return !bool.TryParse(value, out bool result) || result;
            }
            set
            {
                SetAppSetting("AnalyticsTrackingEnabled", value.ToString());
            }
        }

        public static bool EnableConfigurationLogging
        {
            get
            {
                string value = LauncherSettings.Get("EnableConfigurationLogging");
                return bool.TryParse(value, out bool result) && result;
            }
            set
            {
                SetAppSetting("EnableConfigurationLogging", value.ToString());
            }
        }

        public static long LAUNCHER_BUILD_ID
        {
            get
            {
                string value = LauncherSettings.Get("LauncherBuildId");
                if (long.TryParse(value, out long result))
                {
                    return result;
                }
                // A missing or non-numeric build id reads as 0, the same as LAUNCHER_ID.
                return 0;
            }
        }

        public static DateTimeOffset? LAUNCHER_BUILD_TIMESTAMP
        {
            get
            {
                string value = LauncherSettings.Get("LauncherBuildTimestamp");
                // A missing or empty value returns null before any parsing is tried.
                if (string.IsNullOrEmpty(value))
                    return null;

                if (DateTimeOffset.TryParse(value, out DateTimeOffset result))
                {
                    return result;
                }
                // A value that DateTimeOffset.TryParse rejects also gives null instead of
                // throwing. A value with no offset is taken as local time.
                return null;
            }
        }

        // GitHub commit info
        public static string GITHUB_COMMIT_ID
        {
            get
            {
                // Unlike the other text settings, this falls back to an empty string, so it is
                // never null.
                return LauncherSettings.Get("GitHubCommitId") ?? string.Empty;
            }
        }

        public static DateTimeOffset? GITHUB_COMMIT_TIMESTAMP
        {
            get
            {
                string value = LauncherSettings.Get("GitHubCommitTimestamp");
                if (string.IsNullOrEmpty(value))
                    return null;

                if (DateTimeOffset.TryParse(value, out DateTimeOffset result))
                {
                    return result;
                }
                return null;
            }
        }

        // Other settings
        public static bool LauncherEnabled { get; set; } = true;
        /// <summary>
        /// This one, LauncherEnabled and LauncherAlertMessage are plain in-memory values outside
        /// LauncherSettings. They start at their initializers on each launch and are never saved.
        /// </summary>
        public static bool LauncherMaintenanceMode { get; set; } = false;
        public static string LauncherAlertMessage { get; set; } = string.Empty;

        /// <summary>
        /// Sets an application setting value for the session and saves it to the exe config file
        /// </summary>
        private static void SetAppSetting(string key, string value)
        {
            // The override is set before the file write so the value applies for the session even
            // when the save below throws, and the empty catch swallows that exception.
            LauncherSettings.SetOverride(key, value);
            try
            {
                // ConfigurationUserLevel.None opens the running executable's own config file, not
                // a per-user file.
                System.Configuration.Configuration configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
                System.Configuration.KeyValueConfigurationCollection settings = configuration.AppSettings.Settings;
                // The indexer returns null for a missing key instead of throwing, so the key is
                // added when absent and updated in place otherwise.
                if (settings[key] == null)
                {
                    settings.Add(key, value);
                }
                else
                {
                    settings[key].Value = value;
                }
                // Modified writes only the changed entries. RefreshSection drops the cached
                // appSettings so that ConfigurationManager.AppSettings, the last source Get
                // consults, reads the new file contents.
                configuration.Save(System.Configuration.ConfigurationSaveMode.Modified);
                System.Configuration.ConfigurationManager.RefreshSection(configuration.AppSettings.SectionInformation.Name);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Logs all current configuration settings to the error log for debugging
        /// </summary>
        public static void LogConfiguration(string logType = "CONFIGURATION", string manifestSource = "App.config")
        {
            // Only log if configuration logging is enabled
            if (!EnableConfigurationLogging)
            {
                return;
            }

            // The whole report is built into one string so it lands as a single log entry. An
            // exception while reading any setting is logged as a one-line error instead of
            // reaching the caller.
            try
            {
                System.Text.StringBuilder configInfo = new();
                configInfo.AppendLine($"=== LAUNCHER {logType.ToUpper()} CONFIGURATION ===");
                configInfo.AppendLine($"Timestamp: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                configInfo.AppendLine($"Configuration Source: {manifestSource}");
                // Reading ConfigurationSource triggers the one-time sidecar and trailer loads, and
                // it names the layers actually present, including a note when the sidecar could
                // not be read.
                configInfo.AppendLine($"Settings Source: {LauncherSettings.ConfigurationSource}");
                configInfo.AppendLine();

                // Log all configuration categories
                configInfo.AppendLine("--- CONNECTION SETTINGS ---");
                configInfo.AppendLine($"LAUNCHERS_HOST_URL: {LAUNCHERS_HOST_URL ?? "NULL"}");
                configInfo.AppendLine($"USERS_HOST_URL: {USERS_HOST_URL ?? "NULL"}");
                configInfo.AppendLine($"BACKEND_URL: {BACKEND_URL ?? "NULL"}");
                // CLIENT_ID is masked: only whether it is set is logged, never its value.
                configInfo.AppendLine($"CLIENT_ID: {(string.IsNullOrEmpty(CLIENT_ID) ? "NULL" : "[SET]")}");
                // Numeric settings print 0 when they are unset or unparseable, so 0 in the log can
                // mean either case.
                configInfo.AppendLine($"LAUNCHER_ID: {LAUNCHER_ID}");
                configInfo.AppendLine($"LAUNCHER_MANIFEST_FILENAME: {LAUNCHER_MANIFEST_FILENAME ?? "NULL"}");
                configInfo.AppendLine($"STATUS_NAME: {STATUS_NAME ?? "NULL"}");
                configInfo.AppendLine();

                configInfo.AppendLine("--- NEWS SETTINGS ---");
                configInfo.AppendLine($"USE_NEWS_MANIFEST: {USE_NEWS_MANIFEST}");
                configInfo.AppendLine($"NEWS_MANIFEST_FILENAME: {NEWS_MANIFEST_FILENAME ?? "NULL"}");
                configInfo.AppendLine();

                configInfo.AppendLine("--- APPLICATION SETTINGS ---");
                configInfo.AppendLine($"MAINAPP_SUBDIRECTORY_NAME: {MAINAPP_SUBDIRECTORY_NAME ?? "NULL"}");
                configInfo.AppendLine($"ShowServerStatus: {ShowServerStatus}");
                configInfo.AppendLine();

                configInfo.AppendLine("--- FILE VERIFICATION SETTINGS ---");
                configInfo.AppendLine($"VerifyFilesAtLauncherStart: {VerifyFilesAtLauncherStart}");
                configInfo.AppendLine($"VerifyFilesAtAppStart: {VerifyFilesAtAppStart}");
                configInfo.AppendLine();

                configInfo.AppendLine("--- LAUNCH SETTINGS ---");
                configInfo.AppendLine($"GlobalCustomLaunchArguments: {GlobalCustomLaunchArguments ?? "NULL"}");
                configInfo.AppendLine();

                configInfo.AppendLine("--- UPDATE SETTINGS ---");
                configInfo.AppendLine($"CheckForUpdatesInterval: {CheckForUpdatesInterval} minutes");
                configInfo.AppendLine();

                configInfo.AppendLine("--- SLIDESHOW SETTINGS ---");
                configInfo.AppendLine($"PlaySlideShowOnStart: {PlaySlideShowOnStart}");
                configInfo.AppendLine($"SlideShowInterval: {SlideShowInterval} seconds");
                configInfo.AppendLine();

                configInfo.AppendLine("--- LOGGING SETTINGS ---");
                configInfo.AppendLine($"EnableConfigurationLogging: {EnableConfigurationLogging}");
                configInfo.AppendLine();

                configInfo.AppendLine("--- BUILD INFORMATION ---");
                configInfo.AppendLine($"LAUNCHER_BUILD_ID: {LAUNCHER_BUILD_ID}");
                var bts = LAUNCHER_BUILD_TIMESTAMP?.ToString("yyyy-MM-dd HH:mm:ss UTC") ?? "NULL";
                configInfo.AppendLine($"LAUNCHER_BUILD_TIMESTAMP: {bts}");
                configInfo.AppendLine($"GITHUB_COMMIT_ID: {GITHUB_COMMIT_ID ?? "NULL"}");
                var cts = GITHUB_COMMIT_TIMESTAMP?.ToString("yyyy-MM-dd HH:mm:ss UTC") ?? "NULL";
                configInfo.AppendLine($"GITHUB_COMMIT_TIMESTAMP: {cts}");
                configInfo.AppendLine();

                configInfo.AppendLine($"=== END {logType.ToUpper()} CONFIGURATION ===");

                // The report goes through App.LogErrorToFile, the same call used for the error
                // line below.
                App.LogErrorToFile(configInfo.ToString());
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"ERROR: Failed to log {logType.ToLower()} configuration: {ex.Message}");
            }
        }

        public static void LogStartupConfiguration()
        {
            // manifestSource is only a label for the header; the layers actually used are listed
            // on the Settings Source line.
            LogConfiguration("STARTUP", "App.config");
        }

        public static void LogConfigurationContent(string manifestSource = "Unknown")
        {
            // Produces the same report headed MANIFEST, with the caller's source label, which
            // defaults to Unknown.
            LogConfiguration("MANIFEST", manifestSource);
        }
    }
}
