namespace GameLauncher.Models.Downloads;

/// <summary>
/// The kind of operation a download represents.
/// </summary>
public enum DownloadOperationKind
{
    /// <summary>
    /// Says what a download is for, separate from its progress state.
    /// </summary>
    Install,
    Update,
    Repair,
    Verify
}
