namespace GameLauncher.API.Models.AppModel;

/// <summary>
/// App webhook event categories (the app-level counterpart of LauncherWebhookEventType).
/// </summary>
public enum AppWebHookType
{
    None = 0,
    BuildCreated = 1,
    BuildUpdated = 2,
    AppCreated = 3,
    AppUpdated = 4,
    UserStartedSession = 7,
    UserEndedSession = 8
}
