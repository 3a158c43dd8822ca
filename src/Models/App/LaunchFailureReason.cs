namespace GameLauncher.Models.App;

/// <summary>
/// Defines the reason why a game failed to launch.
/// </summary>
public enum LaunchFailureReason
{
    /// <summary>
    /// The launch was successful or no failure occurred.
    /// </summary>
    None,

    /// <summary>
    /// The executable file was not found at the expected path.
    /// </summary>
    ExecutableNotFound,

    /// <summary>
    /// Maximum concurrent instances of the game have been reached.
    /// </summary>
    MaxInstancesReached,

    /// <summary>
    /// Simultaneous execution of this game is not allowed while another instance is running.
    /// </summary>
    SimultaneousExecutionNotAllowed,

    /// <summary>
    /// Failed to start the process (generic process start failure).
    /// </summary>
    ProcessStartFailed,

    /// <summary>
    /// User cancelled the elevation prompt (UAC).
    /// </summary>
    UacCancelled,

    /// <summary>
    /// Access denied when trying to launch the process.
    /// </summary>
    AccessDenied,

    /// <summary>
    /// Failed to elevate the process when administrator privileges are required.
    /// </summary>
    ElevationFailed,

    /// <summary>
    /// An unknown or unexpected error occurred.
    /// </summary>
    UnknownError
}
