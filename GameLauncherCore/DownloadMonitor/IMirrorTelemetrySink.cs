namespace GameLauncherCore.DownloadMonitor.Interfaces;

/// <summary>Receives every fetch attempt per source and the source that finally served a resource.</summary>
public interface IMirrorTelemetrySink
{
    void TrackAttempt(string resourceType, string url, string outcome, long latencyMs);

    void TrackUsed(string resourceType, string winningUrl, int attemptsBefore, long totalLatencyMs, long bytesDownloaded);
}
