/*
 * Turns connectivity snapshots into the launcher's offline state. Snapshots arrive from an
 * explicit RefreshStatusAsync call or from the connectivity service's ConnectivityChanged event,
 * and both paths go through ApplySnapshot. ApplySnapshot records the offline flag and backend
 * details, copies the flag into the launcher configuration, raises OfflineModeChanged and logs to
 * file. OfflineStatus is the value a refresh returns.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using GameLauncher.Services.Configuration;
using GameLauncher.Services.Connectivity;

namespace GameLauncher.Services.Offline;
using App = global::GameLauncher.App;

/// <summary>
/// Central launcher-facing offline-mode contract.
/// </summary>
public readonly record struct OfflineStatus(
    bool IsOffline,
    bool IsInternetAvailable,
    bool IsBackendReachable,
    DateTimeOffset CheckedAt,
    HttpStatusCode? BackendStatusCode = null,
    string? BackendErrorMessage = null)
{
    /// <summary>
    /// True only when the local network works but the backend failed with an HTTP status. For
    /// example, internet up, backend unreachable and code 503 gives true; with no status code it
    /// stays false.
    /// </summary>
    public bool HasBackendError => IsInternetAvailable && !IsBackendReachable && BackendStatusCode.HasValue;

    public bool IsLocalNetworkDown => !IsInternetAvailable;
}

/// <summary>
/// Updates <see cref="ILauncherConfigurationService.OfflineMode"/> from the
/// connectivity checks performed by <see cref="IConnectivityService"/>.
/// </summary>
public class OfflineModeService : IOfflineModeService
{
    private readonly IConnectivityService _connectivityService;
    private readonly ILauncherConfigurationService _launcherConfigurationService;
    /// <summary>
    /// Last offline state applied from a snapshot. It starts false, so a first snapshot that
    /// reports offline counts as a change.
    /// </summary>
    private bool _isOffline;
    private bool _isRefreshing;
    /// <summary>
    /// Kept together with the message below only to detect when backend details change between
    /// snapshots.
    /// </summary>
    private HttpStatusCode? _lastBackendStatusCode;
    private string? _lastBackendErrorMessage;

    public bool IsOffline => _isOffline;

    public bool IsInternetAvailable => _connectivityService.IsInternetAvailable;

    public bool IsBackendReachable => _connectivityService.IsBackendReachable;

    public bool IsFirewallBlocked => _connectivityService.IsFirewallBlocked;

    public bool IsRefreshing => _isRefreshing;

    public HttpStatusCode? LastBackendStatusCode => _lastBackendStatusCode;

    public string? LastBackendErrorMessage => _lastBackendErrorMessage;

    public event EventHandler<bool>? OfflineModeChanged;

    public event EventHandler<bool>? RefreshingChanged;

    public OfflineModeService(
        IConnectivityService connectivityService,
        ILauncherConfigurationService launcherConfigurationService)
    {
        _connectivityService = connectivityService ?? throw new ArgumentNullException(nameof(connectivityService));
        _launcherConfigurationService = launcherConfigurationService ?? throw new ArgumentNullException(nameof(launcherConfigurationService));
        // From here on, monitoring results reach ApplySnapshot without any refresh call.
        _connectivityService.ConnectivityChanged += OnConnectivityChanged;
    }

    public async Task<OfflineStatus> RefreshStatusAsync(CancellationToken cancellationToken = default)
    {
        // RefreshingChanged fires true before the check. The finally block clears the flag and
        // fires false even if the check throws or is cancelled.
        _isRefreshing = true;
        RefreshingChanged?.Invoke(this, true);

        try
        {
            var snapshot = await _connectivityService.CheckAsync(cancellationToken);
            ApplySnapshot(snapshot);
            // IsOffline is read after ApplySnapshot, so it already reflects this snapshot.
            return new OfflineStatus(
                IsOffline,
                IsInternetAvailable,
                IsBackendReachable,
                snapshot.CheckedAt,
                snapshot.BackendStatusCode,
                snapshot.BackendErrorMessage);
        }
        finally
        {
            _isRefreshing = false;
            RefreshingChanged?.Invoke(this, false);
        }
    }

    public void StartMonitoring(TimeSpan? interval = null)
    {
        _connectivityService.StartMonitoring(interval);
    }

    private void OnConnectivityChanged(object? sender, ConnectivitySnapshot snapshot)
    {
        ApplySnapshot(snapshot);
    }

    private void ApplySnapshot(ConnectivitySnapshot snapshot)
    {
        // Despite its name, this holds the new offline state reported by the snapshot.
        var wasOffline = snapshot.IsOffline;
        var backendStatusChanged = _lastBackendStatusCode != snapshot.BackendStatusCode
            || _lastBackendErrorMessage != snapshot.BackendErrorMessage;
        _lastBackendStatusCode = snapshot.BackendStatusCode;
        _lastBackendErrorMessage = snapshot.BackendErrorMessage;

        var offlineChanged = _isOffline != wasOffline;
        // Nothing is written, raised or logged unless the offline flag or the backend details
        // changed. The backend fields above are updated either way.
        if (!offlineChanged && !backendStatusChanged)
        {
            return;
        }

        _isOffline = wasOffline;
        _launcherConfigurationService.OfflineMode = wasOffline;

        // The event also fires again while staying offline if only backend details changed:
        // offline with 503, then offline with 502, raises true twice. Moving from one online error
        // to another raises nothing but still logs.
        if (offlineChanged || wasOffline)
        {
            OfflineModeChanged?.Invoke(this, wasOffline);
        }

        // With a code this reads like "Status: 503, Message: …". Without a code it shows the bare
        // message or a fallback text.
        var backendStatus = snapshot.BackendStatusCode.HasValue
            ? $"Status: {(int)snapshot.BackendStatusCode.Value}, Message: {snapshot.BackendErrorMessage}"
            : snapshot.BackendErrorMessage ?? "No error details";

        App.LogErrorToFile($"[OFFLINE] Offline mode {(wasOffline ? "enabled" : "disabled")} - Internet: {snapshot.IsInternetAvailable}, Backend: {snapshot.IsBackendReachable}, Error: {backendStatus}");
    }
}
