/*
 * Forwards each download-attempt and mirror-used report to every sink it was built with, in the
 * order given. Each sink call has its own catch, so one failing sink neither stops the others nor
 * reaches the caller. Dispose passes through only to sinks that implement IDisposable.
 */
using System;
using System.Collections.Generic;
using GameLauncherCore.DownloadMonitor.Interfaces;


namespace GameLauncher.Services.Monitor;

public sealed class CompositeMirrorTelemetrySink : IMirrorTelemetrySink, IDisposable
{
    private readonly IReadOnlyList<IMirrorTelemetrySink> _sinks;

    public CompositeMirrorTelemetrySink(params IMirrorTelemetrySink[] sinks)
    {
        // A null array, as from passing null explicitly, becomes empty, so the loops below simply
        // do nothing.
        _sinks = sinks ?? Array.Empty<IMirrorTelemetrySink>();
    }

    public void TrackAttempt(string resourceType, string url, string outcome, long latencyMs)
    {
        foreach (var sink in _sinks)
        {
            try { sink.TrackAttempt(resourceType, url, outcome, latencyMs); }
            catch { /* never let telemetry break the download */ }
        }
    }

    public void TrackUsed(string resourceType, string winningUrl, int attemptsBefore, long totalLatencyMs, long bytesDownloaded)
    {
        foreach (var sink in _sinks)
        {
            try { sink.TrackUsed(resourceType, winningUrl, attemptsBefore, totalLatencyMs, bytesDownloaded); }
            catch { /* never let telemetry break the download */ }
        }
    }

    public void Dispose()
    {
        foreach (var sink in _sinks)
        {
            if (sink is IDisposable d)
            {
                try { d.Dispose(); }
                catch { /* swallow */ }
            }
        }
    }
}
