namespace GameLauncher.Models.Patcher.Manifest;

/// <summary>
/// Controls how launcher policy and legal documents are presented.
/// </summary>
public enum PolicyDisplayMode
{
    /// <summary>
    /// Open the configured URL in the user's external browser.
    /// </summary>
    External = 0,

    /// <summary>
    /// Show the configured URL inside a launcher-controlled WebView.
    /// </summary>
    Integrated = 1
}
