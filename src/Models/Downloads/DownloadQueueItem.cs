using GameLauncher.Models.App;
using GameLauncherCore.DownloadMonitor.Models;

namespace GameLauncher.Models.Downloads;

/// <summary>
/// Represents a download item that can be in queue, actively downloading, paused, completed, or failed
/// </summary>
public class DownloadQueueItem
{
    /// <summary>
    /// A fresh ID is generated per instance, so re-queuing the same game gets a new ID;
    /// GetUniqueKey identifies the game/environment pair instead.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Reference to the app info containing channel/category/game data
    /// </summary>
    public AppInfo GameInfo { get; set; } = null!;
    
    /// <summary>
    /// Currently selected environment for this download
    /// </summary>
    public AppEnvironmentDto Environment { get; set; } = null!;
    
    /// <summary>
    /// Target installation directory for this game
    /// </summary>
    public string InstallDirectory { get; set; }
    
    /// <summary>
    /// URL to fetch version info
    /// </summary>
    public string VersionInfoUrl { get; set; }
    
    /// <summary>
    /// Ordered version info URLs to fetch
    /// </summary>
    public IReadOnlyList<string> VersionInfoUrls { get; set; }
    
    /// <summary>
    /// Whether this is a fresh installation or an update
    /// </summary>
    public bool IsFreshInstall { get; set; } = false;

    /// <summary>
    /// Whether this is a normal update or a customized repair operation.
    /// </summary>
    public DownloadOperationKind OperationKind { get; set; }

    /// <summary>
    /// Base build for differential download. Null for full downloads and repairs.
    /// </summary>
    public long? FromAppBuildId { get; set; }

    /// <summary>
    /// Base App token for differential download. Null for full downloads and repairs.
    /// </summary>
    public string? FromAppVersion { get; set; }
    
    /// <summary>
    /// Current download state
    /// </summary>
    public DownloadState State { get; set; } = DownloadState.Queued;
    
    /// <summary>
    /// Current progress percentage (0-100)
    /// </summary>
    public double Progress { get; set; } = 0;
    
    /// <summary>
    /// Current download speed in bytes per second
    /// </summary>
    public double DownloadSpeed { get; set; } = 0;
    
    /// <summary>
    /// Peak download speed during this download session
    /// </summary>
    public double PeakSpeed { get; set; } = 0;
    
    /// <summary>
    /// Total bytes to download
    /// </summary>
    public long TotalBytes { get; set; } = 0;
    
    /// <summary>
    /// Bytes downloaded so far
    /// </summary>
    public long DownloadedBytes { get; set; } = 0;
    
    /// <summary>
    /// Total number of chunks/files to process
    /// </summary>
    public int TotalFilesCount { get; set; } = 0;
    
    /// <summary>
    /// Number of files downloaded/processed
    /// </summary>
    public int DownloadedFilesCount { get; set; } = 0;
    
    /// <summary>
    /// Number of files that have been fully processed (downloaded and moved)
    /// </summary>
    public int ProcessedFilesCount { get; set; } = 0;
    
    /// <summary>
    /// When the download was queued
    /// </summary>
    public DateTime QueuedAt { get; set; } = DateTime.Now;
    
    /// <summary>
    /// When the download started
    /// </summary>
    public DateTime? StartedAt { get; set; }
    
    /// <summary>
    /// When the download completed
    /// </summary>
    public DateTime? CompletedAt { get; set; }
    
    /// <summary>
    /// Current download stage
    /// </summary>
    public DownloadStage? CurrentStage { get; set; }
    
    /// <summary>
    /// Status message from the downloader
    /// </summary>
    public string StatusMessage { get; set; } = "";
    
    /// <summary>
    /// Error message if download failed
    /// </summary>
    public string ErrorMessage { get; set; } = "";
    
    // Enhanced tracking properties
    
    /// <summary>
    /// Total elapsed time since download started
    /// </summary>
    public TimeSpan? ElapsedTime => StartedAt.HasValue ? 
        (CompletedAt ?? DateTime.Now) - StartedAt.Value : null;
    
    /// <summary>
    /// Estimated remaining time based on current speed and progress
    /// </summary>
    public TimeSpan? EstimatedTimeRemaining
    {
        get
        {
            // Returns null while there is no measured speed or known size, and once done. That
            // includes DownloadedBytes exceeding TotalBytes, which would otherwise produce a
            // negative span.
            if (DownloadSpeed <= 0 || TotalBytes <= 0 || DownloadedBytes >= TotalBytes)
                return null;
                
            var remainingBytes = TotalBytes - DownloadedBytes;
            // Bytes divided by bytes per second gives seconds. For example, 500,000,000 remaining
            // at 10,000,000 B/s gives 50 s. Because it uses the instantaneous speed, the estimate
            // swings as the speed changes.
            var remainingSeconds = remainingBytes / DownloadSpeed;
            return TimeSpan.FromSeconds(remainingSeconds);
        }
    }
    
    /// <summary>
    /// Gets a unique key for this game download combination (for full-game queueing only)
    /// Note: Component downloads should track their own progress separately
    /// </summary>
    public string GetUniqueKey()
    {
        // This throws if GameInfo, GameInfo.App or Environment is still unset. The key ignores
        // OperationKind and build, so an update and a repair of the same game and environment
        // collide.
        return $"{GameInfo.App.Id}_{Environment.Id}";
    }
}
