/*
 * Immutable outcome of an app launch (a success flag, an optional error text and a failure reason)
 * that can be built only through the two factory methods below.
 */
namespace GameLauncher.Models.App;

public sealed class AppLaunchResult
{
    public bool Success { get; }
    public string? ErrorMessage { get; }
    public LaunchFailureReason FailureReason { get; }

    private AppLaunchResult(bool success, string? errorMessage, LaunchFailureReason failureReason)
    {
        Success = success;
        ErrorMessage = errorMessage;
        FailureReason = failureReason;
    }

    /// <summary>
    /// A success always carries LaunchFailureReason.None and no message.
    /// </summary>
    public static AppLaunchResult Succeeded() =>
        new(true, null, LaunchFailureReason.None);

    public static AppLaunchResult Failed(LaunchFailureReason reason, string? errorMessage) =>
        new(false, errorMessage, reason);
}
