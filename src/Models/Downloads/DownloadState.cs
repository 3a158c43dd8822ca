namespace GameLauncher.Models.Downloads;

/// <summary>
/// Lifecycle states describing what is currently happening with a download.
/// </summary>
public enum DownloadState
{
    /// <summary>
    /// Only Completed, Failed and Cancelled are end states; the others are still in progress.
    /// </summary>
    Idle,
    Queued,
    Downloading,
    Paused,
    Verifying,
    Processing,
    Completed,
    Failed,
    Cancelled
}
