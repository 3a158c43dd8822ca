namespace GameLauncher.Models.Analytics;

/// <summary>
/// Launcher-level event types.
/// </summary>
public static class LauncherEventType
{
    /// <summary>
    /// Launcher-level codes are numbered apart from app-level ones, so UpdateCompleted here is 1
    /// while the app-level UpdateCompleted is 6.
    /// </summary>
    public const int UpdateCompleted = 1;
}
