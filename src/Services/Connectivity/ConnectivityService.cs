/*
 * Tracks whether the internet and the launcher backend are reachable, through one-off checks, an
 * optional background loop and reports from other API callers. CheckAsync probes the backend
 * health endpoint and runs a general internet probe only when needed. It stores the result through
 * Publish, which raises ConnectivityChanged only when reachability or the status code changes.
 * ReportBackendResponse marks the service online at once, while ReportBackendUnreachable counts
 * failures and triggers a fresh check once enough pile up. One lock guards the failure counter,
 * the firewall flag and the starting and stopping of the monitor.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using GameLauncher.Models;
using GameLauncher.Models.Patcher;

namespace GameLauncher.Services.Connectivity;

/// <summary>
/// Internet layer: the backend answering proves it; otherwise the probes of
/// Utility.IsConnectedToInternet (skipped for a loopback backend, which needs no internet).
/// Backend layer: GET {BackendUrl}/health. Firewall layer: a reset connection or a 403 there.
/// Reports from API callers update the state between checks.
/// </summary>
public class ConnectivityService : IConnectivityService
{
    private static readonly TimeSpan DefaultInterval = TimeSpan.FromSeconds(60);
    /// <summary>
    /// ReportBackendUnreachable starts a recheck at the second failure counted since the last
    /// success.
    /// </summary>
    private const int FailuresBeforeUnreachable = 2;

    /// <summary>
    /// Bounds each health probe; when the timeout expires HttpClient throws TaskCanceledException,
    /// handled as a timeout below.
    /// </summary>
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(5) };
    private readonly object _lock = new();
    private CancellationTokenSource? _monitorCts;
    private Task? _monitorTask;
    private int _backendFailures;
    /// <summary>
    /// The service starts out assuming everything is reachable, so the first ConnectivityChanged
    /// fires only when a check finds otherwise.
    /// </summary>
    private ConnectivitySnapshot _last = new(true, true, DateTimeOffset.UtcNow);

    public bool IsInternetAvailable => _last.IsInternetAvailable;
    public bool IsBackendReachable => _last.IsBackendReachable;
    public bool IsOnline => _last.IsOnline;
    public bool IsFirewallBlocked { get; private set; }

    public event EventHandler<ConnectivitySnapshot>? ConnectivityChanged;

    public async Task<ConnectivitySnapshot> CheckAsync(CancellationToken cancellationToken = default)
    {
        var backendUrl = LauncherConfig.BACKEND_URL?.TrimEnd('/');
        HttpStatusCode? status = null;
        string? error = null;
        var backendOk = false;
        var firewall = false;

        if (string.IsNullOrWhiteSpace(backendUrl))
        {
            error = "Backend URL is not configured";
        }
        else
        {
            try
            {
                using var response = await _http.GetAsync(backendUrl + "/health", HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                status = response.StatusCode;
                // A 404 still counts as reachable, since the server answered even without a health
                // route; any other non-success status is a failure.
                backendOk = response.IsSuccessStatusCode || (int)response.StatusCode == 404;
                firewall = response.StatusCode == HttpStatusCode.Forbidden;
                if (!backendOk) error = response.ReasonPhrase;
            }
            catch (HttpRequestException ex)
            {
                error = ex.Message;
                // A connection reset or aborted at socket level is read as a firewall blocking the
                // backend, like a 403 above.
                firewall = ex.InnerException is SocketException { SocketErrorCode: SocketError.ConnectionReset or SocketError.ConnectionAborted };
            }
            catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                error = "Timeout";
            }
        }

        // Evaluated left to right: a reachable backend proves internet, a loopback backend skips
        // the check, and only otherwise is the slower internet probe run.
        var internet = backendOk || IsLoopback(backendUrl) || await Utility.IsConnectedToInternet(cancellationToken);
        var snapshot = new ConnectivitySnapshot(internet, backendOk, DateTimeOffset.UtcNow, backendOk ? null : status, backendOk ? null : error);
        lock (_lock)
        {
            // A success clears the failure count; a failed check leaves it unchanged, since only
            // ReportBackendUnreachable increments it.
            _backendFailures = backendOk ? 0 : _backendFailures;
            IsFirewallBlocked = !backendOk && firewall;
        }
        Publish(snapshot);
        return snapshot;
    }

    public void StartMonitoring(TimeSpan? interval = null)
    {
        lock (_lock)
        {
            // A second call while the loop runs does nothing, so the interval from the first call
            // stays in effect.
            if (_monitorTask != null) return;
            _monitorCts = new CancellationTokenSource();
            var token = _monitorCts.Token;
            var period = interval ?? DefaultInterval;
            _monitorTask = Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // Each pass checks first and then waits, so the first check runs
                        // immediately; cancellation during either step ends the loop, and any
                        // other error is logged and the loop goes on.
                        await CheckAsync(token);
                        await Task.Delay(period, token);
                    }
                    catch (OperationCanceledException) { break; }
                    catch (Exception ex)
                    {
                        GameLauncher.App.LogErrorToFile($"[Connectivity] Monitor error: {ex.Message}");
                    }
                }
            });
        }
    }

    public async Task StopMonitoringAsync()
    {
        Task? task;
        lock (_lock)
        {
            // Cancelling and clearing the task under the lock lets StartMonitoring begin a new
            // loop afterwards; the old loop is awaited outside the lock.
            _monitorCts?.Cancel();
            task = _monitorTask;
            _monitorTask = null;
        }
        if (task != null)
        {
            try { await task; } catch (OperationCanceledException) { }
        }
        // The token source is disposed only after the loop has finished with its token.
        _monitorCts?.Dispose();
        _monitorCts = null;
    }

    public void ReportBackendResponse(HttpStatusCode statusCode)
    {
        lock (_lock)
        {
            _backendFailures = 0;
            // Any response resets the failure count; the firewall flag survives only if it was
            // already set and this response is again a 403.
            IsFirewallBlocked = statusCode == HttpStatusCode.Forbidden && IsFirewallBlocked;
        }
        // An answered request proves both layers, so a service that thought itself offline
        // publishes an online snapshot at once instead of waiting for the next check.
        if (!_last.IsBackendReachable || !_last.IsInternetAvailable)
            Publish(new ConnectivitySnapshot(true, true, DateTimeOffset.UtcNow));
    }

    public void ReportBackendUnreachable()
    {
        int failures;
        // The count is taken under the lock and compared outside it: with a limit of 2, the second
        // report in a row, made while the backend still looks reachable, starts a background
        // CheckAsync.
        lock (_lock) failures = ++_backendFailures;
        // One lost request is not an outage; after repeated ones, recheck all layers.
        if (failures >= FailuresBeforeUnreachable && _last.IsBackendReachable)
            _ = Task.Run(() => CheckAsync());
    }

    private void Publish(ConnectivitySnapshot snapshot)
    {
        // Only internet, backend and status code decide a change; a new timestamp or error text
        // alone raises no event, though _last is still replaced.
        var changed = snapshot.IsInternetAvailable != _last.IsInternetAvailable
            || snapshot.IsBackendReachable != _last.IsBackendReachable
            || snapshot.BackendStatusCode != _last.BackendStatusCode;
        _last = snapshot;
        if (changed) ConnectivityChanged?.Invoke(this, snapshot);
    }

    private static bool IsLoopback(string? url)
        => Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsLoopback;
}
