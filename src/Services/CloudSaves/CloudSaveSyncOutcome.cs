namespace GameLauncher.Services.CloudSaves;

public enum CloudSaveSyncOutcome
{
    /// <summary>Upload uploaded, or download downloaded, a new version.</summary>
    Synced,

    /// <summary>Local hash == current version. Nothing to do.</summary>
    UpToDate,

    /// <summary>Eligible=false, sync disabled, or GetStatus offline with no metadata to act on.</summary>
    Skipped,

    /// <summary>Unexpected failure during the sync.</summary>
    Failed,

    /// <summary>The player chose to cancel the launch while a conflict was pending.</summary>
    CancelledByPlayer
}
