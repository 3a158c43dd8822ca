using GameLauncher.Models.LauncherPopup;
using GameLauncher.Models.Patcher;
using GameLauncher.Utilities;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace GameLauncher.Services.LauncherPopup;

/// <summary>
/// Persists per-popup state and decides which popups should be surfaced
/// based on frequency settings.
/// </summary>
public sealed class LauncherPopupSchedulingService : ILauncherPopupSchedulingService
{
    /// <summary>
    /// The file sits under the launcher root directory, so state survives restarts and is shared by
    /// every popup id.
    /// </summary>
    private const string StateFileName = "popups-state.json";

    private readonly ILogger<LauncherPopupSchedulingService> _logger;
    /// <summary>
    /// One entry per popup id. ShouldShowPopup reads it without taking the save lock.
    /// </summary>
    private readonly ConcurrentDictionary<long, PopupShownState> _state = new();
    private readonly string _statePath;
    private readonly SemaphoreSlim _saveLock = new(1, 1);
    private bool _loaded;

    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        WriteIndented = false,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    public LauncherPopupSchedulingService(ILogger<LauncherPopupSchedulingService> logger)
    {
        _logger = logger;
        _statePath = Path.Combine(LauncherDataPaths.GetRootDirectory(), StateFileName);
    }

    /// <summary>
    /// Loads the persisted state from disk. Safe to call multiple times.
    /// </summary>
    public async Task LoadAsync()
    {
        try
        {
            if (!File.Exists(_statePath))
            {
                _loaded = true;
                return;
            }

            var json = await File.ReadAllTextAsync(_statePath).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(json))
            {
                _loaded = true;
                return;
            }

            var states = JsonSerializer.Deserialize<List<PopupShownState>>(json, _jsonOptions);
            if (states != null)
            {
                foreach (var state in states)
                {
                    // If the file holds duplicate ids, the last entry wins.
                    _state[state.PopupId] = state;
                }
            }

            _loaded = true;
            _logger.LogInformation("[LauncherPopupScheduler] Loaded {Count} popup state entries", _state.Count);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[LauncherPopupScheduler] Failed to load popup state from {Path}", _statePath);
            // A failed load still counts as loaded. Entries already in memory stay, and unreadable
            // state means popups are treated as never shown.
            _loaded = true;
        }
    }

    /// <summary>
    /// Persists the current in-memory state to disk.
    /// </summary>
    public async Task SaveAsync()
    {
        // Serialises saves so two fire-and-forget calls from MarkShown or MarkDismissed never
        // write the file at the same time.
        await _saveLock.WaitAsync().ConfigureAwait(false);
        try
        {
            var dir = Path.GetDirectoryName(_statePath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // Copies the values first, so later changes to the dictionary don't affect this write.
            var states = new List<PopupShownState>(_state.Values);
            var json = JsonSerializer.Serialize(states, _jsonOptions);
            await File.WriteAllTextAsync(_statePath, json).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[LauncherPopupScheduler] Failed to save popup state");
        }
        finally
        {
            _saveLock.Release();
        }
    }

    /// <summary>
    /// Returns whether a popup should be shown right now, taking into account:
    /// - Publish / expire date window
    /// - Frequency mode (ONCE / ALWAYS / INTERVAL)
    /// </summary>
    public bool ShouldShowPopup(LauncherPopupManifestItem popup)
    {
        if (popup is null)
            return false;

        var now = DateTimeOffset.UtcNow;

        // Date window check from manifest.
        if (popup.PublishDate is { } publish && publish > now)
            return false;
        // The publish bound is inclusive and the expire bound exclusive. A popup whose ExpireDate
        // equals now is already hidden.
        if (popup.ExpireDate is { } expire && expire <= now)
            return false;

        // Local state check.
        var local = _state.GetValueOrDefault(popup.Id);

        // Any unrecognised frequency mode is never shown.
        return popup.FrequencyMode switch
        {
            PopupFrequencyMode.ONCE => local is null || !local.DismissedOnce,
            PopupFrequencyMode.ALWAYS => true,
            PopupFrequencyMode.INTERVAL => ShouldShowForInterval(popup, local, now),
            _ => false,
        };
    }

    /// <summary>
    /// Records that a popup has been shown to the user. Updates the in-memory
    /// state and persists it to disk.
    /// </summary>
    public void MarkShown(LauncherPopupManifestItem popup)
    {
        if (popup is null) return;

        _state.AddOrUpdate(
            popup.Id,
            _ => new PopupShownState
            {
                PopupId = popup.Id,
                LastShownUtc = DateTimeOffset.UtcNow,
            },
            (_, existing) =>
            {
                // The existing entry is changed in place, keeping its DismissedOnce flag.
                existing.LastShownUtc = DateTimeOffset.UtcNow;
                return existing;
            });

        // Not awaited. The call returns before the file is written, and failures are only logged
        // inside SaveAsync.
        _ = SaveAsync();
    }

    /// <summary>
    /// Records that the user has dismissed the popup (only meaningful for
    /// frequency = ONCE). The popup will not show again in that mode.
    /// </summary>
    public void MarkDismissed(LauncherPopupManifestItem popup)
    {
        if (popup is null) return;

        _state.AddOrUpdate(
            popup.Id,
            _ => new PopupShownState
            {
                PopupId = popup.Id,
                LastShownUtc = DateTimeOffset.UtcNow,
                DismissedOnce = true,
            },
            (_, existing) =>
            {
                existing.LastShownUtc = DateTimeOffset.UtcNow;
                // Dismissing also resets LastShownUtc, so an INTERVAL popup restarts its wait from
                // the dismissal.
                existing.DismissedOnce = true;
                return existing;
            });

        _ = SaveAsync();
    }

    private static bool ShouldShowForInterval(
        LauncherPopupManifestItem popup,
        PopupShownState? local,
        DateTimeOffset now)
    {
        // No entry, or an entry without a timestamp, counts as never shown.
        if (local?.LastShownUtc is not { } lastShown)
            return true; // never shown

        // A missing interval defaults to 24 hours. Example: last shown at 10:00 with 6 hours means
        // it shows again from 16:00.
        var intervalHours = popup.FrequencyIntervalHours ?? 24;
        // Zero or negative intervals behave like ALWAYS.
        if (intervalHours <= 0) return true;

        return (now - lastShown) >= TimeSpan.FromHours(intervalHours);
    }
}
