using System;
using GameLauncher.Models.App;

namespace GameLauncher.Services.LiveStatus;

/// <summary>
/// Provides live server status for a single app/environment pair.
/// </summary>
public interface ILiveStatusService
{
    /// <summary>Raised when the live status is updated.</summary>
    event EventHandler<LiveStatusSnapshot> StatusUpdated;

    /// <summary>
    /// Holds the latest snapshot, and StatusUpdated fires when it changes.
    /// </summary>
    LiveStatusSnapshot Current { get; }

    /// <summary>
    /// Tracks one app and environment pair at a time. Pause and Resume suspend tracking without
    /// replacing the pair.
    /// </summary>
    void Start(AppInfo app, AppEnvironmentDto environment);
    void Stop();
    void Pause();
    void Resume();
}
