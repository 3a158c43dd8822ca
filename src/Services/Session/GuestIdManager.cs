using System;
using System.IO;
using GameLauncher.Utilities;

namespace GameLauncher.Services.Session
{
    /// <summary>
    /// One anonymous id per machine, kept in {root}/guest_id so analytics and news likes stay
    /// stable across runs.
    /// </summary>
    public sealed class GuestIdManager
    {
        private static readonly Lazy<GuestIdManager> _instance = new(() => new GuestIdManager());
        public static GuestIdManager Instance => _instance.Value;

        public string GuestId { get; }

        private GuestIdManager()
        {
            var path = Path.Combine(LauncherDataPaths.GetRootDirectory(), "guest_id");
            try
            {
                if (File.Exists(path))
                {
                    var stored = File.ReadAllText(path).Trim();
                    if (Guid.TryParse(stored, out _))
                    {
                        GuestId = stored;
                        return;
                    }
                }
                GuestId = Guid.NewGuid().ToString();
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                File.WriteAllText(path, GuestId);
            }
            catch (Exception ex)
            {
                // An unwritable data folder still gets an id for this run.
                GuestId ??= Guid.NewGuid().ToString();
                GameLauncher.App.LogErrorToFile($"[GuestIdManager] Could not persist guest id: {ex.Message}");
            }
        }
    }
}
