/*
 * Integer codes for launcher lifecycle analytics events, numbered from heartbeat (0) to app end
 * (4).
 */
namespace GameLauncher.Models.Analytics;

/// <summary>
/// Analytics event types.
/// </summary>
public static class AnalyticsEventType
{
    public const int Heartbeat = 0;
    public const int LauncherStarted = 1;
    public const int LauncherClosed = 2;
    public const int GameStarted = 3;
    public const int AppEnded = 4;
}
