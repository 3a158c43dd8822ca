using System;
using System.IO;
using System.Threading.Tasks;
using GameLauncher.Utilities;
using Newtonsoft.Json;

namespace GameLauncher.Services.Resilience
{
    /// <summary>
    /// Counts failed starts in a row across runs (a small JSON file in the launcher root), so the
    /// start-up error path can offer a cache clear after repeated failures.
    /// </summary>
    public static class StartupFailureTracker
    {
        private const string StateFileName = "startup_failures.json";
        private static readonly object _lock = new();

        private class FailureState
        {
            public int ConsecutiveFailures { get; set; }
            public string? LastError { get; set; }
            public DateTime? LastFailureUtc { get; set; }
        }

        private static string StatePath => Path.Combine(LauncherDataPaths.GetRootDirectory(), StateFileName);

        public static void RecordStartupFailure(string error)
        {
            lock (_lock)
            {
                var state = Load();
                state.ConsecutiveFailures++;
                state.LastError = error;
                state.LastFailureUtc = DateTime.UtcNow;
                Save(state);
            }
        }

        public static void RecordSuccessfulStartup()
        {
            lock (_lock)
            {
                try
                {
                    if (File.Exists(StatePath)) File.Delete(StatePath);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[STARTUP-RESILIENCE] Could not reset the failure counter: {ex.Message}");
                }
            }
        }

        public static int GetConsecutiveFailures()
        {
            lock (_lock)
            {
                return Load().ConsecutiveFailures;
            }
        }

        /// <summary>
        /// Deletes the launcher's caches (cache folder, temp folder, manifest cache). Settings,
        /// sessions and game installs are left alone. False when anything could not be deleted.
        /// </summary>
        public static Task<bool> ClearAllCacheAsync()
        {
            return Task.Run(() =>
            {
                bool ok = ClearDirectory(LauncherDataPaths.GetCacheDirectory());
                ok &= ClearDirectory(LauncherDataPaths.GetTempDirectory());
                ok &= FileSafety.FileDelete(Path.Combine(LauncherDataPaths.GetDataDirectory(), "manifest_cache.json"));
                Console.WriteLine($"[STARTUP-RESILIENCE] Cache cleared: {ok}");
                return ok;
            });
        }

        private static bool ClearDirectory(string path)
        {
            bool ok = true;
            foreach (string file in Directory.GetFiles(path)) ok &= FileSafety.FileDelete(file);
            foreach (string dir in Directory.GetDirectories(path)) ok &= FileSafety.DirectoryDelete(dir);
            return ok;
        }

        private static FailureState Load()
        {
            try
            {
                if (File.Exists(StatePath))
                {
                    return JsonConvert.DeserializeObject<FailureState>(File.ReadAllText(StatePath)) ?? new FailureState();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[STARTUP-RESILIENCE] Unreadable failure state, starting over: {ex.Message}");
            }
            return new FailureState();
        }

        private static void Save(FailureState state)
        {
            try
            {
                File.WriteAllText(StatePath, JsonConvert.SerializeObject(state, Formatting.Indented));
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[STARTUP-RESILIENCE] Could not save the failure counter: {ex.Message}");
            }
        }
    }
}
