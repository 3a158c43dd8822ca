/*
 * Persists each app and player's CloudSaveLocalState as indented camelCase JSON, one file per
 * pair, and keeps a machine-wide off switch as a marker file beside them. Get and Save share one
 * lock, so reads and writes through the same instance never overlap, and both log failures instead
 * of throwing. Get always returns a state: a missing, empty or unreadable file yields a fresh one
 * carrying the requested ids. The off switch is tracked only by whether the marker file exists.
 */
using System;
using System.IO;
using System.Text.Json;
using GameLauncher.Utilities;

namespace GameLauncher.Services.CloudSaves;

/// <summary>
/// Keeps CloudSaveLocalState per app and player in {root}/CloudSaves/state/{appId}_{player}.json,
/// and the machine-wide kill switch in {root}/CloudSaves/state/sync_disabled.
/// </summary>
public sealed class CloudSaveLocalStateService : ICloudSaveLocalStateService
{
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, WriteIndented = true };
    /// <summary>
    /// Guards Get and Save only; the off-switch methods run without it.
    /// </summary>
    private readonly object _lock = new();
    private readonly string _directory;

    public CloudSaveLocalStateService() : this(null) { }

    public CloudSaveLocalStateService(string? directory)
    {
        // With no directory given, state goes under the launcher data root in CloudSaves/state; a
        // given directory is used as is.
        _directory = directory ?? Path.Combine(LauncherDataPaths.GetRootDirectory(), "CloudSaves", "state");
    }

    public CloudSaveLocalState Get(long appId, string playerUserId)
    {
        lock (_lock)
        {
            try
            {
                var path = StatePath(appId, playerUserId);
                if (File.Exists(path))
                {
                    var state = JsonSerializer.Deserialize<CloudSaveLocalState>(File.ReadAllText(path), JsonOptions);
                    if (state != null) return state;
                }
            }
            catch (Exception ex)
            {
                // The fresh state returned below replaces the unreadable file the next time it is
                // saved.
                GameLauncher.App.LogErrorToFile($"[CloudSaveState] Unreadable state for app {appId}: {ex.Message}");
            }
            return new CloudSaveLocalState { AppId = appId, PlayerUserId = playerUserId };
        }
    }

    public void Save(CloudSaveLocalState state)
    {
        lock (_lock)
        {
            try
            {
                Directory.CreateDirectory(_directory);
                var path = StatePath(state.AppId, state.PlayerUserId);
                // Writing to a .tmp file and then moving it over the target replaces the old state
                // only once the new JSON is fully written, so an interrupted write leaves the
                // previous file in place.
                File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(state, JsonOptions));
                File.Move(path + ".tmp", path, overwrite: true);
            }
            catch (Exception ex)
            {
                // The caller is not told the save failed; the next Get returns whatever was last
                // written successfully.
                GameLauncher.App.LogErrorToFile($"[CloudSaveState] Save failed for app {state.AppId}: {ex.Message}");
            }
        }
    }

    public bool IsSyncDisabledGlobally() => File.Exists(Path.Combine(_directory, "sync_disabled"));

    public void SetSyncDisabledGlobally(bool disabled)
    {
        var marker = Path.Combine(_directory, "sync_disabled");
        try
        {
            if (disabled)
            {
                Directory.CreateDirectory(_directory);
                // The timestamp is informational; IsSyncDisabledGlobally only checks that the file
                // exists.
                File.WriteAllText(marker, DateTimeOffset.UtcNow.ToString("o"));
            }
            else if (File.Exists(marker))
            {
                File.Delete(marker);
            }
        }
        catch (Exception ex)
        {
            GameLauncher.App.LogErrorToFile($"[CloudSaveState] Kill switch write failed: {ex.Message}");
        }
    }

    private string StatePath(long appId, string playerUserId)
    {
        // Player ids are UUIDs; anything else is reduced to safe file-name characters.
        var safe = string.Concat((playerUserId ?? "unknown").Split(Path.GetInvalidFileNameChars()));
        // Characters invalid in file names are removed, not replaced: app 42 with player a:b
        // becomes 42_ab.json on Windows, where ':' is invalid.
        return Path.Combine(_directory, $"{appId}_{safe}.json");
    }
}
