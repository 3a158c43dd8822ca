/*
 * Records each mirror attempt and each chosen mirror as a Sentry breadcrumb, using only the host
 * part of the URL. It keeps no state or buffer of its own; every call goes straight to SentrySdk.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Sentry;
using GameLauncherCore.DownloadMonitor.Interfaces;

namespace GameLauncher.Services.Monitor;

/// <summary>
/// Sink that pushes mirror events to Sentry as breadcrumbs, which are
/// attached to subsequent error events.
/// </summary>
public sealed class SentryMirrorTelemetrySink : IMirrorTelemetrySink
{
    public void TrackAttempt(string resourceType, string url, string outcome, long latencyMs)
    {
        // Numbers are formatted with the invariant culture, so the breadcrumb data does not vary
        // with the user's locale.
        var data = new Dictionary<string, string>
        {
            ["resource"] = resourceType,
            ["host"] = SafeHost(url),
            ["outcome"] = outcome,
            ["latency_ms"] = latencyMs.ToString(CultureInfo.InvariantCulture),
        };

        // Only the exact outcome "success" is logged at Info level. Any other outcome, such as
        // "empty" or a classifier result, is logged as a Warning.
        SentrySdk.AddBreadcrumb(
            message: $"MirrorAttempt {SafeHost(url)} -> {outcome} ({latencyMs} ms)",
            category: "mirror.attempt",
            data: data,
            level: outcome == "success" ? BreadcrumbLevel.Info : BreadcrumbLevel.Warning);
    }

    public void TrackUsed(string resourceType, string winningUrl, int attemptsBefore,
        long totalLatencyMs, long bytesDownloaded)
    {
        var data = new Dictionary<string, string>
        {
            ["resource"] = resourceType,
            ["winning_host"] = SafeHost(winningUrl),
            ["attempts_before"] = attemptsBefore.ToString(CultureInfo.InvariantCulture),
            ["total_latency_ms"] = totalLatencyMs.ToString(CultureInfo.InvariantCulture),
            ["bytes_downloaded"] = bytesDownloaded.ToString(CultureInfo.InvariantCulture),
        };

        // Unlike the HTTP sink, the raw byte count is passed through here, including zero.
        SentrySdk.AddBreadcrumb(
            message: $"MirrorUsed {SafeHost(winningUrl)} after {attemptsBefore} fallback(s) [{bytesDownloaded} bytes]",
            category: "mirror.used",
            data: data,
            level: BreadcrumbLevel.Info);
    }

    private static string SafeHost(string url)
    {
        // Input that does not parse as an absolute URI is returned unchanged as the host.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return url;
        return uri.Host;
    }
}
