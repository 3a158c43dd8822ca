using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GameLauncher.Models;

namespace GameLauncher.Services.Analytics
{
    using App = global::GameLauncher.App;
    /// <summary>
    /// Per-device "already sent" marker for the hardware survey beacon.
    /// Stores one line per scope: SCOPE=HASH|UNIX_SECONDS
    /// Scopes: L{launcherId} for the parent launcher, A{appId} for tracked child apps/games.
    /// Re-send when the hash changes OR after 30 days elapsed.
    /// </summary>
    public static class HardwareSurveyMarker
    {
        /// <summary>
        /// A single file holds every scope. MarkSent rewrites the whole file each time.
        /// </summary>
        private const string MarkerFileName = ".hardwaresurvey";

        /// <summary>Re-send even if the hash is unchanged after this many days.</summary>
        private static readonly TimeSpan ForcedRefreshInterval = TimeSpan.FromDays(30);

        /// <summary>
        /// The lock orders read-modify-write within this process only. It does not coordinate with
        /// other processes using the same file.
        /// </summary>
        private static readonly object _fileLock = new();

        /// <summary>
        /// Launcher 42 gives "L42" and app 42 gives "A42", so the two id spaces never collide.
        /// </summary>
        public static string LauncherScope(long launcherId) =>
            string.Format(CultureInfo.InvariantCulture, "L{0}", launcherId);

        public static string AppScope(long appId) =>
            string.Format(CultureInfo.InvariantCulture, "A{0}", appId);

        /// <summary>
        /// Returns true if the hardware snapshot in this scope needs to be (re-)sent:
        /// hash differs from the saved one, or the saved entry is older than 30 days.
        /// </summary>
        public static bool ShouldSend(string scope, string hash)
        {
            try
            {
                lock (_fileLock)
                {
                    // The file is read again on every call, so nothing is cached between calls.
                    var markers = LoadMarkers();
                    if (!markers.TryGetValue(scope, out var saved))
                        return true;

                    if (!string.Equals(saved.Hash, hash, StringComparison.Ordinal))
                        return true;

                    var age = DateTimeOffset.UtcNow - saved.SentAtUnix;
                    // A saved time in the future, for example after the clock moved back, also
                    // forces a send.
                    return age >= ForcedRefreshInterval || age < TimeSpan.Zero;
                }
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[HardwareSurveyMarker] Could not read marker for scope {scope}: {ex.Message}");
                // A marker that cannot be read means every scope sends.
                return true;
            }
        }

        /// <summary>Persist the fact that this scope's hardware snapshot was sent.</summary>
        public static void MarkSent(string scope, string hash)
        {
            try
            {
                lock (_fileLock)
                {
                    var markers = LoadMarkers();
                    // The time is stored in whole Unix seconds, so sub-second precision is lost.
                    markers[scope] = (hash, DateTimeOffset.UtcNow);

                    var lines = new List<string>();
                    foreach (var kvp in markers)
                        lines.Add(string.Format(CultureInfo.InvariantCulture,
                            "{0}={1}|{2}",
                            kvp.Key,
                            kvp.Value.Hash,
                            kvp.Value.SentAtUnix.ToUnixTimeSeconds()));

                    File.WriteAllLines(GetMarkerPath(), lines);
                }
            }
            catch (Exception ex)
            {
                // A failed write is only logged, so the next ShouldSend for this scope returns
                // true again.
                App.LogErrorToFile($"[HardwareSurveyMarker] Could not write marker for scope {scope}: {ex.Message}");
            }
        }

        private static string GetMarkerPath()
        {
            var dataDir = Utility.GetDataDirectory();
            return Path.Combine(dataDir, MarkerFileName);
        }

        private static Dictionary<string, (string Hash, DateTimeOffset SentAtUnix)> LoadMarkers()
        {
            var result = new Dictionary<string, (string, DateTimeOffset)>(StringComparer.Ordinal);
            var path = GetMarkerPath();

            if (!File.Exists(path))
                return result;

            foreach (var line in File.ReadAllLines(path))
            {
                var eq = line.IndexOf('=');
                // This skips lines with no '=' or an empty key. Only the first '=' splits, so a
                // hash may contain '='.
                if (eq <= 0)
                    continue;

                var key = line[..eq].Trim();
                var value = line[(eq + 1)..].Trim();
                // The hash itself may contain '|', so the timestamp follows the last one.
                var pipe = value.LastIndexOf('|');
                if (key.Length == 0 || pipe <= 0)
                    continue;

                var hash = value[..pipe];
                var seconds = value[(pipe + 1)..];
                // NumberStyles.None accepts digits only, so a signed or malformed timestamp drops
                // the line. When a scope appears twice, the later line wins.
                if (long.TryParse(seconds, NumberStyles.None, CultureInfo.InvariantCulture, out var unix))
                    result[key] = (hash, DateTimeOffset.FromUnixTimeSeconds(unix));
            }

            return result;
        }
    }
}
