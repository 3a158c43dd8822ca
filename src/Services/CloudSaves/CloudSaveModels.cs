namespace GameLauncher.Services.CloudSaves;

/// <summary>
/// Verdict from a Cloud Saves sync attempt.
/// </summary>
public readonly record struct CloudSaveSyncResult(
    CloudSaveSyncOutcome Outcome,
    string? ErrorCode = null)
{
    /// <summary>A local snapshot was uploaded.</summary>
    public static CloudSaveSyncResult Synced => new(CloudSaveSyncOutcome.Synced);

    /// <summary>Local slots already match the cloud head.</summary>
    public static CloudSaveSyncResult UpToDate => new(CloudSaveSyncOutcome.UpToDate);

    /// <summary>Sync intentionally not attempted.</summary>
    public static CloudSaveSyncResult Skipped => new(CloudSaveSyncOutcome.Skipped);

    /// <summary>A sync was started but the player cancelled it.</summary>
    public static CloudSaveSyncResult Cancelled => new(CloudSaveSyncOutcome.CancelledByPlayer);

    /// <summary>The upload failed; see <see cref="ErrorCode"/>.</summary>
    public static CloudSaveSyncResult Failed(string? errorCode = null) =>
        new(CloudSaveSyncOutcome.Failed, errorCode);

    /// <summary>True when the failure carries an error code that counts as a terminal rejection.</summary>
    public bool IsTerminalRejection =>
        Outcome == CloudSaveSyncOutcome.Failed && CloudSaveErrorCodes.IsTerminalRejection(ErrorCode);

    /// <summary>
    /// Only a null code drops the parenthesised suffix. Any other code is appended after the
    /// outcome name.
    /// </summary>
    public override string ToString() =>
        ErrorCode != null ? $"{Outcome} ({ErrorCode})" : Outcome.ToString();
}

/// <summary>
/// What the consent prompt needs to show when a cloud save conflict surfaces.
/// </summary>
public sealed class CloudSaveConflictContext
{
    /// <summary>The app whose cloud head conflicts with this machine's state.</summary>
    public required string AppName { get; init; }

    /// <summary>True for the pre-launch prompt.</summary>
    public bool IsPreLaunch { get; init; }

    /// <summary>Cloud head version.</summary>
    public CloudSaveVersionDto CloudHead { get; init; } = new();

    /// <summary>Last modification time of the local save, if known.</summary>
    public DateTimeOffset? LocalLastModifiedUtc { get; init; }

    /// <summary>Total local save size in bytes.</summary>
    public long LocalSizeBytes { get; init; }
}

/// <summary>
/// The visual state of the per-game Cloud Saves indicator.
/// </summary>
public readonly record struct CloudSaveStatusVisual(string Colour, string Icon, bool ShowCheck)
{
    /// <summary>
    /// These are Font Awesome class names.
    /// </summary>
    private const string CloudPlain = "fa-solid fa-cloud";
    private const string CloudUp = "fa-solid fa-cloud-arrow-up";
    private const string CloudDown = "fa-solid fa-cloud-arrow-down";

    /// <summary>
    /// Priority order: upload direction beats download beats outstanding upload
    /// beats synced beats the idle state.
    /// </summary>
    /// <param name="transfer">Current transfer direction.</param>
    /// <param name="hasOutstandingUpload">Local saves are ahead of the server head.</param>
    /// <param name="syncActive">Sync is active.</param>
    /// <param name="hasSyncedEver">Game has been synced successfully before.</param>
    public static CloudSaveStatusVisual For(
        CloudSaveTransferDirection transfer,
        bool hasOutstandingUpload,
        bool syncActive,
        bool hasSyncedEver)
    {
        // The checks run in priority order, and the first match returns. An in-flight transfer
        // therefore overrides every flag, and reordering them changes which state the player sees.
        if (transfer == CloudSaveTransferDirection.Upload)
        {
            return new CloudSaveStatusVisual("#FFC107", CloudUp, false);
        }

        if (transfer == CloudSaveTransferDirection.Download)
        {
            return new CloudSaveStatusVisual("#00A8FF", CloudDown, false);
        }

        // This is reached only when nothing is transferring. During an upload, pending local
        // changes show the upload colour instead.
        if (hasOutstandingUpload)
        {
            // This reuses the upload icon, so only the colour separates pending changes from an
            // upload in progress.
            return new CloudSaveStatusVisual("#E5484D", CloudUp, false);
        }

        // Only this branch sets ShowCheck. It needs both flags, so an active sync that has never
        // succeeded still falls through to the idle visual.
        if (syncActive && hasSyncedEver)
        {
            return new CloudSaveStatusVisual("#22C55E", CloudPlain, true);
        }

        // This is the fallback for no transfer, nothing outstanding, and sync inactive or never
        // successful.
        return new CloudSaveStatusVisual("#8A93A6", CloudPlain, false);
    }
}
