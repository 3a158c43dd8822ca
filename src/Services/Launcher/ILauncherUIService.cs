using System.Threading.Tasks;

namespace GameLauncher.Services.Launcher;

/// <summary>
/// Service for managing launcher UI behaviors and animations
/// </summary>
public interface ILauncherUIService
{
    /// <summary>
    /// Shows the left panel loading overlay
    /// </summary>
    Task ShowLeftPanelLoadingAsync();

    /// <summary>
    /// Hides the left panel loading overlay
    /// </summary>
    Task HideLeftPanelLoadingAsync(int delayMs = 200);

    /// <summary>
    /// Shows the right panel loading overlay
    /// </summary>
    Task ShowRightPanelLoadingAsync();

    /// <summary>
    /// Hides the right panel loading overlay
    /// </summary>
    Task HideRightPanelLoadingAsync(int delayMs = 200);

    /// <summary>
    /// Calculates and applies dynamic right margin for news slideshow based on media section visibility
    /// </summary>
    void UpdateNewsSlideshowMargin(bool singleApp);

    /// <summary>
    /// Updates the visibility of library controls based on library settings
    /// </summary>
    /// <param name="manifest">The launcher manifest containing library settings</param>
    void UpdateLibraryControlsVisibility(Models.Patcher.Manifest.LauncherManifestJSON manifest);

    /// <summary>
    /// Adjusts the margin of sub news container for single app layout
    /// </summary>
    void UpdateSubNewsMarginForSingleApp();
}
