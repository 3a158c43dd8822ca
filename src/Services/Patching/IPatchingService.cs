using GameLauncher.Models.App;
using GameLauncher.Models.Downloads;

namespace GameLauncher.Services.Patching
{
    /// <summary>
    /// Service for handling application patching operations
    /// </summary>
    public interface IPatchingService
    {
        /// <summary>Indicates if patching is currently active</summary>
        bool IsPatching { get; }

        /// <summary>Indicates if the launcher itself is being patched</summary>
        bool IsPatchingLauncher { get; }

        /// <summary>
        /// Starts the launcher patching process
        /// </summary>
        /// <returns>True if patching started successfully</returns>
        bool StartLauncherPatch();

        /// <summary>
        /// Starts the main application patching process
        /// </summary>
        /// <param name="checkForUpdates">Whether to check for updates after patching</param>
        /// <param name="operationKind">Download operation kind (FullInstall, Repair, Update)</param>
        /// <returns>True if patching started successfully</returns>
        bool StartMainAppPatch(bool checkForUpdates, DownloadOperationKind? operationKind = null);

        /// <summary>
        /// Cancels the current download and cleans up
        /// </summary>
        /// <returns>Task</returns>
        Task CancelDownloadAndCleanupAsync();

        /// <summary>
        /// Sets whether to launch the game after verification completes.
        /// </summary>
        void SetLaunchAfterVerification(bool launch);

        /// <summary>
        /// Repairs the game.
        /// </summary>
        /// <param name="currentApp">The app to repair</param>
        /// <returns>Task that completes when repair finishes</returns>
        Task RepairGameAsync(AppInfo currentApp);
    }
}
