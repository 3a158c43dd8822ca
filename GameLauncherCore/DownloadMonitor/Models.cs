namespace GameLauncherCore.DownloadMonitor.Models;

/// <summary>Phases of a download session, in the order they can occur.</summary>
public enum DownloadStage
{
    Queued,
    Initialization,
    Analyzing,
    VerifyingFileHash,
    DifferentialSeeking,
    Downloading,
    Processing,
    Installing,
    Verifying
}

/// <summary>How a failed fetch from one source is judged: worth trying the next source, or not.</summary>
public enum MirrorAttemptOutcome
{
    /// <summary>Network, timeout, server-side or missing-file failure: the next source may work.</summary>
    Eligible,
    /// <summary>The caller cancelled.</summary>
    Cancelled,
    /// <summary>Anything else (request refused, local disk error...): another source would fail the same way.</summary>
    NotEligible
}

/// <summary>One download of a build into a folder; handed to DownloadCompleted.</summary>
public class DownloadSession
{
    public string GameId { get; set; } = string.Empty;
    public string GameName { get; set; } = string.Empty;
    public string InstallDirectory { get; set; } = string.Empty;
    public VersionInfo? VersionInfo { get; set; }
    /// <summary>Files fetched because they were missing or differed from the build.</summary>
    public int FilesDownloaded { get; set; }
}

/// <summary>The file a worker is fetching or checking.</summary>
public record FileProgress(string FilePath, long BytesDone, long TotalBytes);

/// <summary>Snapshot of a session's progress. Percentages run 0-100, speed is in bytes per second.</summary>
public class DownloadMonitorProgress
{
    public double OverallProgressPercentage { get; set; }
    public double DownloadProgressPercentage { get; set; }
    public double ProcessingProgressPercentage { get; set; }
    public double DownloadSpeed { get; set; }
    public TimeSpan ElapsedTime { get; set; }
    public TimeSpan EstimatedTimeRemaining { get; set; }
    public long BytesDownloaded { get; set; }
    public long TotalBytesToDownload { get; set; }
    public long BytesProcessed { get; set; }
    public long TotalBytesToProcess { get; set; }
    public int FilesAnalyzed { get; set; }
    public int TotalFilesToAnalyze { get; set; }
    public DownloadStage CurrentStage { get; set; }
    public string StatusMessage { get; set; } = string.Empty;

    internal DownloadMonitorProgress Copy() => (DownloadMonitorProgress)MemberwiseClone();
}
