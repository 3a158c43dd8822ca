using System.Text.Json.Serialization;

namespace GameLauncher.Services.CloudSaves;

/// <summary>How a conflict prompt was resolved.</summary>
public enum CloudSaveConflictChoice
{
    /// <summary>
    /// CancelLaunch stops the game starting and leaves both local and cloud saves as they are.
    /// </summary>
    UseCloud,
    UseLocal,
    CancelLaunch
}
