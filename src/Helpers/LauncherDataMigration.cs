using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Globalization;

using GameLauncher.Utilities;

namespace GameLauncher.Helpers
{
    /// <summary>
    /// Claims the data the launcher used to keep in the shared data folder that several
    /// programs used to share, before the launcher moved into its own folder.
    /// 
    /// Only the launcher's own files are claimed, so the other programs can keep their own data.
    /// A marker file stops this running again once it has run.
    /// Everything is moved rather than copied; machines with no data just start fresh.
    /// </summary>
    public static class LauncherDataMigration
    {
        /// <summary>
        /// If this file exists in the launcher's own root, migration is done. It is written even
        /// when nothing was moved, so the scan happens once per machine.
        /// </summary>
        private const string MarkerFileName = ".migrated-from-shared";
        /// <summary>
        /// Only these names are moved out of the shared folder. Anything else there stays for the
        /// other programs.
        /// </summary>
        private static readonly string[] SharedDirectories =
        {
            "Logs",
            "Settings",
            "Data",
            "Cache",
            "News",
            "CloudSaves",
            "DlcState",
            "Entitlements",
            "SentryCache"
        };
        private static readonly string[] SharedFiles =
        {
            "launcher_error_log.txt",
            "download_state.json",
            "popups-state.json",
            "supabase_session.json",
            "customauth_session.json",
            "ImageCache.xml",
            "manifest_cache.json"
        };

        public static void MigrateSharedDataIfNeeded()
        {
            try
            {
                string ownDirectory = LauncherDataPaths.GetRootDirectory();
                string markerPath = Path.Combine(ownDirectory, MarkerFileName);
                if (File.Exists(markerPath))
                {
                    return;
                }

                string sharedDirectory = LauncherDataPaths.SharedRoot;
                int movedItemCount = 0;

                // When the shared folder is missing, only the temp claim runs, and the marker is
                // still written.
                if (Directory.Exists(sharedDirectory))
                {
                    foreach (string directoryName in SharedDirectories)
                    {
                        string sourcePath = Path.Combine(sharedDirectory, directoryName);
                        if (!Directory.Exists(sourcePath))
                        {
                            continue;
                        }

                        // Only moves that report success are counted. A failed move is not retried
                        // on later starts, since the marker is written regardless.
                        if (FileSafety.RecursiveMove(sourcePath, Path.Combine(ownDirectory, directoryName)))
                        {
                            movedItemCount++;
                        }
                    }

                    foreach (string fileName in SharedFiles)
                    {
                        string sourcePath = Path.Combine(sharedDirectory, fileName);
                        if (!File.Exists(sourcePath))
                        {
                            continue;
                        }

                        if (FileSafety.FileMove(sourcePath, Path.Combine(ownDirectory, fileName), true))
                        {
                            movedItemCount++;
                        }
                    }
                }

                // The shared temp updates folder is checked even when there is no shared data
                // folder.
                movedItemCount += ClaimSharedTempDirectory();

                // The marker is written last, so an exception before this point leaves no marker
                // and the whole migration runs again next start. Invariant culture keeps the count
                // and the "u" timestamp identical on every locale.
                File.WriteAllText(markerPath, string.Format(
                    CultureInfo.InvariantCulture,
                    "Claimed {0} item(s) from {1} at {2:u}.{3}",
                    movedItemCount,
                    sharedDirectory,
                    DateTimeOffset.UtcNow,
                    Environment.NewLine));

                Console.WriteLine(movedItemCount > 0
                    ? $"[MIGRATION] Moved {movedItemCount} item(s) from the shared data folder into {ownDirectory}"
                    : $"[MIGRATION] No shared data to claim, using {ownDirectory}");
            }
            catch (Exception ex)
            {
                // Migration must never stop the launcher starting.
                Console.WriteLine($"[MIGRATION] Could not migrate the shared data folder: {ex.Message}");
            }
        }

        /// <summary>
        /// Takes the launcher's own folder out of the shared temp directory if there is one there.
        /// Before the patcher settled on its own temp folder, the launcher shared a common temp
        /// path, so a download can still be sitting there waiting.
        /// </summary>
        private static int ClaimSharedTempDirectory()
        {
            string sharedUpdatesPath = Path.Combine(Path.GetTempPath(), "GameLauncherCache", "Updates");
            if (!Directory.Exists(sharedUpdatesPath))
            {
                return 0;
            }

            return FileSafety.RecursiveMove(sharedUpdatesPath, LauncherDataPaths.GetTempUpdatesDirectory())
                ? 1
                : 0;
        }
    }
}
