using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace GameLauncher.Services.Connectivity;

/// <summary>
/// Three-layer connectivity service: internet check, backend check, and firewall detection
/// </summary>
public interface IConnectivityService
{
    /// <summary>Whether the machine has an internet connection (any reachable host)</summary>
    bool IsInternetAvailable { get; }

    /// <summary>Whether the backend is reachable</summary>
    bool IsBackendReachable { get; }

    /// <summary>Combined online status — true if internet available AND backend reachable</summary>
    bool IsOnline { get; }

    /// <summary>Whether the backend is blocked by a firewall/antivirus (connection forcibly closed, 403 responses, etc.)</summary>
    bool IsFirewallBlocked { get; }

    /// <summary>Raised when any connectivity status changes</summary>
    event EventHandler<ConnectivitySnapshot> ConnectivityChanged;

    /// <summary>Perform a full three-layer connectivity check</summary>
    Task<ConnectivitySnapshot> CheckAsync(CancellationToken cancellationToken = default);

    /// <summary>Start periodic background monitoring</summary>
    void StartMonitoring(TimeSpan? interval = null);

    /// <summary>Stop monitoring and clean up</summary>
    Task StopMonitoringAsync();

    /// <summary>Report that an API response was received (resets backend failure counter and firewall flag)</summary>
    void ReportBackendResponse(HttpStatusCode statusCode);

    /// <summary>Report that the backend was unreachable (closing connection, timeout, etc.)</summary>
    void ReportBackendUnreachable();
}
