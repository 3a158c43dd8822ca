using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace GameLauncher.Services.Offline;

/// <summary>
/// Unified offline-mode service consolidating the three-layer connectivity checking
/// (internet + backend reachability + firewall detection) into a single source of truth.
/// </summary>
public interface IOfflineModeService
{
    /// <summary>Whether the launcher is in offline-only mode (combined from firewall + connectivity)</summary>
    bool IsOffline { get; }

    /// <summary>Whether the machine has an internet connection</summary>
    bool IsInternetAvailable { get; }

    /// <summary>Whether the backend server is reachable</summary>
    bool IsBackendReachable { get; }

    /// <summary>Whether a firewall/antivirus is blocking backend access</summary>
    bool IsFirewallBlocked { get; }

    /// <summary>
    /// Whether a forced-online refresh is in progress.
    /// </summary>
    bool IsRefreshing { get; }

    /// <summary>Most recent HTTP status code returned by the backend, if any</summary>
    HttpStatusCode? LastBackendStatusCode { get; }

    /// <summary>Most recent backend error message, if any</summary>
    string? LastBackendErrorMessage { get; }

    /// <summary>Raised when offline status changes</summary>
    event EventHandler<bool> OfflineModeChanged;

    /// <summary>Raised when the forced-online refresh state changes</summary>
    event EventHandler<bool> RefreshingChanged;

    /// <summary>
    /// Performs a unified connectivity check (internet + backend + firewall).
    /// </summary>
    Task<OfflineStatus> RefreshStatusAsync(CancellationToken cancellationToken = default);

    /// <summary>Starts periodic background monitoring of connectivity state</summary>
    void StartMonitoring(TimeSpan? interval = null);
}
