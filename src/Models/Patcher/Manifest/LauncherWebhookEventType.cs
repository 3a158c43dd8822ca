/*
 * Launcher webhook event categories as explicit integer codes 1 to 12, with None at 0.
 */
namespace GameLauncher.Models.Patcher.Manifest;

/// <summary>
/// Launcher webhook event categories.
/// </summary>
public enum LauncherWebhookEventType
{
    None = 0,
    BuildCreated = 1,
    BuildUpdated = 2,
    AppCreated = 3,
    AppUpdated = 4,
    UserRegistered = 5,
    UserLoggedIn = 6,
    UserStartedSession = 7,
    UserEndedSession = 8,
    UserDisconnected = 9,
    UserCheated = 10,
    UserReported = 11,
    UserFeedback = 12
}
