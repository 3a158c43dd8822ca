namespace GameLauncher.Models.Patcher.Manifest;

/// <summary>
/// Controls where the launcher-controlled WebView is displayed.
/// </summary>
public enum WebViewPresentation
{
    /// <summary>
    /// The numbers are set by hand, so stored settings keep their meaning.
    /// </summary>
    Tab = 0,
    Window = 1
}
