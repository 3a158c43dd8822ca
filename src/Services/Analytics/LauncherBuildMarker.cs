/*
 * Remembers, per launcher id, the last patcher build id applied, in a small text file in the data
 * directory holding one "launcherId=buildId" line per launcher. Both reading and writing reload
 * the whole file under one lock. Writing rewrites every entry with the updated one. Errors are
 * logged to the error file, never thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GameLauncher.Models;

namespace GameLauncher.Services.Analytics
{
    using App = global::GameLauncher.App;
    /// <summary>
    /// Stores the patcher build id most recently applied to each launcher.
    /// </summary>
    public static class LauncherBuildMarker
    {
        private const string MarkerFileName = ".launcherbuild";
        /// <summary>
        /// The lock only serializes access within this process.
        /// </summary>
        private static readonly object _fileLock = new();

        public static long? ReadBuildId(long launcherId)
        {
            try
            {
                lock (_fileLock)
                {
                    // Returns null when no entry exists or the stored id is 0, for example the
                    // line "7=0" gives null for launcher 7.
                    return LoadMarkers().TryGetValue(launcherId, out var buildId) && buildId > 0
                        ? buildId
                        : null;
                }
            }
            catch (Exception ex)
            {
                App.LogErrorToFile(
                    $"[LauncherBuildMarker] Could not read marker for launcher {launcherId}: {ex.Message}");
                // A read failure looks the same to callers as having no marker.
                return null;
            }
        }

        /// <summary>Persist the build id that was just applied to this launcher.</summary>
        public static void WriteBuildId(long launcherId, long buildId)
        {
            try
            {
                lock (_fileLock)
                {
                    // The read-modify-write stays inside the lock so entries for other launchers
                    // are kept.
                    var markers = LoadMarkers();
                    markers[launcherId] = buildId;

                    var lines = new List<string>();
                    foreach (var kvp in markers)
                        lines.Add(string.Format(CultureInfo.InvariantCulture,
                            "{0}={1}", kvp.Key, kvp.Value));

                    // The file is replaced with the full updated set of lines.
                    File.WriteAllLines(GetMarkerPath(), lines);
                }
            }
            catch (Exception ex)
            {
                App.LogErrorToFile(
                    $"[LauncherBuildMarker] Could not write marker for launcher {launcherId}: {ex.Message}");
            }
        }

        private static string GetMarkerPath()
        {
            var dataDir = Utility.GetDataDirectory();
            return Path.Combine(dataDir, MarkerFileName);
        }

        private static Dictionary<long, long> LoadMarkers()
        {
            var result = new Dictionary<long, long>();
            var path = GetMarkerPath();

            if (!File.Exists(path))
                return result;

            foreach (var line in File.ReadAllLines(path))
            {
                var eq = line.IndexOf('=');
                // Skips lines with no '=' or with '=' as the first character.
                if (eq <= 0)
                    continue;

                var key = line[..eq].Trim();
                var value = line[(eq + 1)..].Trim();
                // NumberStyles.None accepts digits only, so "-5" or "+5" makes the line be
                // skipped; if an id repeats, the later line wins.
                if (long.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out var launcherId) &&
                    long.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out var buildId))
                {
                    result[launcherId] = buildId;
                }
            }

            return result;
        }
    }
}
