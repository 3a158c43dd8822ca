namespace GameLauncher.Models.LauncherPopup;

/// <summary>
/// Represents an individual popup from the manifest.
/// </summary>
public sealed class LauncherPopupManifestItem
{
    /// <summary>
    /// Unique popup identifier.
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// Popup template type.
    /// </summary>
    public PopupType PopupType { get; set; }

    /// <summary>
    /// Popup content configuration.
    /// </summary>
    public LauncherPopupContent Content { get; set; } = new();

    /// <summary>
    /// Frequency mode for showing this popup.
    /// </summary>
    public PopupFrequencyMode FrequencyMode { get; set; }

    /// <summary>
    /// Interval in hours when using Time mode.
    /// </summary>
    public int? FrequencyIntervalHours { get; set; }

    /// <summary>
    /// Publish date (UTC).
    /// </summary>
    public DateTimeOffset? PublishDate { get; set; }

    /// <summary>
    /// Expire date (UTC).
    /// </summary>
    public DateTimeOffset? ExpireDate { get; set; }
}
