using System;
using System.Net;

namespace GameLauncher.Services.Connectivity;

/// <summary>
/// Per-check result of <see cref="IConnectivityService"/>.
///
/// Captured at <see cref="CheckedAt"/>.
/// </summary>
public readonly record struct ConnectivitySnapshot(
    bool IsInternetAvailable,
    bool IsBackendReachable,
    DateTimeOffset CheckedAt,
    HttpStatusCode? BackendStatusCode = null,
    string? BackendErrorMessage = null)
{
    /// <summary>True iff the user has internet AND our backend is reachable.</summary>
    public bool IsOnline => IsInternetAvailable && IsBackendReachable;

    /// <summary>The complement of <see cref="IsOnline"/>, named for symmetry.</summary>
    public bool IsOffline => !IsOnline;

    /// <summary>
    /// True when the internet is up but the backend is unreachable and
    /// answered with a status code.
    /// </summary>
    public bool HasBackendError => IsInternetAvailable && !IsBackendReachable && BackendStatusCode is not null;

    /// <summary>True when the user's local network has no internet route at all.</summary>
    public bool IsLocalNetworkDown => !IsInternetAvailable;
}
