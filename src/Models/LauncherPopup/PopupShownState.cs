namespace GameLauncher.Models.LauncherPopup;

/// <summary>
/// Persisted local state for per-popup frequency handling.
/// </summary>
public sealed class PopupShownState
{
    /// <summary>
    /// Popup identifier.
    /// </summary>
    public long PopupId { get; set; }

    /// <summary>
    /// Last shown timestamp in UTC.
    /// </summary>
    public DateTimeOffset? LastShownUtc { get; set; }

    /// <summary>
    /// Whether popup has been dismissed once.
    /// </summary>
    public bool DismissedOnce { get; set; }
}
