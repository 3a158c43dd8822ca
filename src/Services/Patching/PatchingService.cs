using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Threading;
using GameLauncher.Models;
using GameLauncher.Models.App;
using GameLauncher.Models.Downloads;
using GameLauncher.Models.Patcher;
using GameLauncher.Models.Security;
using GameLauncher.Services.Configuration;
using GameLauncher.Services.Dlc;
using GameLauncher.Services.Patching;
using Microsoft.Extensions.DependencyInjection;

namespace GameLauncher.Services.Patching;
using App = global::GameLauncher.App;

/// <summary>
/// Handles all patching and update operations
/// </summary>
public class PatchingService : IPatchingService
{
    /// <summary>
    /// The constructor rejects null, so this field is always set; every service and view model the
    /// patch flow uses is reached through it.
    /// </summary>
    private readonly MainWindow _mainWindow;
    private bool _isPatchingLauncher;
    private bool _shouldLaunchAfterVerification;

    /// <summary>
    /// Constructor
    /// </summary>
    public PatchingService(MainWindow mainWindow)
    {
        _mainWindow = mainWindow ?? throw new ArgumentNullException(nameof(mainWindow));
        _isPatchingLauncher = false;
        _shouldLaunchAfterVerification = false;
    }

    /// <summary>
    /// Gets whether a patch is currently in progress for the main app
    /// </summary>
    public bool IsPatching
    {
        get
        {
            // This reads the shared download state, so it reports any active download, not only
            // one started by this service.
            return DownloadStateManager.Instance.HasActiveDownload();
        }
    }

    /// <summary>
    /// Gets whether the launcher itself is being patched
    /// </summary>
    public bool IsPatchingLauncher => _isPatchingLauncher;

    /// <summary>
    /// Sets whether to launch the game after verification completes
    /// </summary>
    public void SetLaunchAfterVerification(bool launch)
    {
        _shouldLaunchAfterVerification = launch;
    }

    /// <summary>
    /// Starts patching the launcher
    /// </summary>
    public bool StartLauncherPatch()
    {
        return true;
    }

    /// <summary>
    /// Starts patching the main application/game
    /// </summary>
    /// <param name="checkForUpdates">Whether to check for updates or force repair</param>
    /// <param name="operationKind">The type of operation being performed</param>
    /// <returns>True if patch was started successfully, false otherwise</returns>
    public bool StartMainAppPatch(bool checkForUpdates, DownloadOperationKind? operationKind = null)
    {
        // Validate game environment service
        if (_mainWindow.GameEnvironmentService == null)
        {
            App.LogErrorToFile("GamePatchingService.StartMainAppPatch(): GameEnvironmentService is null");
            return false;
        }

        // Skip patching for link-only games
        if (_mainWindow.GameLibraryService?.CurrentApp?.GetPlatformSettings(_mainWindow.GameEnvironmentService.CurrentSelectedEnvironment).IsLinkOnly == true)
        {
            App.LogErrorToFile($"GamePatchingService.StartMainAppPatch(): Skipping - '{_mainWindow.GameLibraryService.CurrentApp.App.Title}' is a link-only app");
            return false;
        }

        // Validate directories
        string mainAppDirectory = _mainWindow.GameEnvironmentService.MainAppDirectory;
        string? baseVersionInfoUrl = _mainWindow.GameEnvironmentService.MainAppVersionInfoUrl;

        // Check if we have a valid URL
        bool hasValidUrl = !string.IsNullOrEmpty(baseVersionInfoUrl) && baseVersionInfoUrl != "URL";

        // A version-info URL that is null, empty or the literal "URL" counts as unset. The URL is
        // checked before the directory, so a missing URL is the failure the player sees.
        if (!hasValidUrl)
        {
            if (_mainWindow?.StatusTextVM is not null)
            {
                _mainWindow.StatusTextVM.StatusText = "Please set a valid URL to MainAppVersionInfoUrl";
            }

            _mainWindow?.GameLibraryService?.CurrentApp?.UpdateGameStatus(AppStatus.failed, 0, "Invalid URL");
            return false;
        }

        // An empty directory marks the game failed with zero progress, and nothing is queued.
        if (string.IsNullOrEmpty(mainAppDirectory))
        {
            if (_mainWindow?.StatusTextVM is not null)
            {
                _mainWindow.StatusTextVM.StatusText = "Please set a valid main app directory";
            }

            _mainWindow?.GameLibraryService?.CurrentApp?.UpdateGameStatus(AppStatus.failed, 0, "Invalid directory");
            return false;
        }

        // This runs after the setup checks, so a bad URL or directory is still reported while
        // another download runs. A busy state returns false without touching the status.
        if (IsPatching)
        {
            return false;
        }

        // Check admin permissions for the game installation directory BEFORE starting any operations
        var currentApp = _mainWindow.GameLibraryService?.CurrentApp;

        // The launcher directory is checked before the game directory because download and cache
        // files are written there too. If the config service is missing, an empty path is checked.
        var configDirPermission = AdminPermissionManager.CheckUpdatePermissions(_mainWindow.LauncherConfigService?.LauncherDirectory ?? "", $"download and cache files for {currentApp?.App?.Title ?? "the game"}");
        if (configDirPermission.RequiresElevation && !configDirPermission.HasPermission)
        {
            // The elevation request carries "--install-game <id>" only when a current app exists.
            // The status is marked failed only when the request is refused or fails.
            if (!AdminPermissionManager.RequestElevationDirectly($"install {currentApp?.App?.Title ?? "the game"}", currentApp != null ? $"--install-game {currentApp.App.Id}" : ""))
            {
                if (_mainWindow?.StatusTextVM is not null)
                {
                    _mainWindow.StatusTextVM.StatusText = "Administrator permissions required";
                }
                _mainWindow?.GameLibraryService?.CurrentApp?.UpdateGameStatus(AppStatus.failed, 0, "Admin required");
            }
            // This returns false in both outcomes, so this instance never queues the download once
            // elevation is needed.
            return false;
        }

        // This is the same elevation flow as above, applied to the game's install directory.
        var permissionCheck = AdminPermissionManager.CheckUpdatePermissions(mainAppDirectory, $"install {currentApp?.App?.Title ?? "the game"}");
        if (permissionCheck.RequiresElevation && !permissionCheck.HasPermission)
        {
            // Request immediate elevation instead of showing warning dialog
            if (!AdminPermissionManager.RequestElevationDirectly($"install {currentApp?.App?.Title ?? "the game"}", currentApp != null ? $"--install-game {currentApp.App.Id}" : ""))
            {
                // User cancelled or elevation failed - abort installation
                if (_mainWindow?.StatusTextVM is not null)
                {
                    _mainWindow.StatusTextVM.StatusText = "Administrator permissions required";
                }
                _mainWindow?.GameLibraryService?.CurrentApp?.UpdateGameStatus(AppStatus.failed, 0, "Admin required");
            }
            return false;
        }

        // Delegate core operations to services - run asynchronously to avoid blocking UI
        _ = Task.Run(async () =>
        {
            // True means only that validation passed. Queueing runs on a thread-pool thread, and
            // its failures are only logged, so the return value never reflects them.
            await StartMainAppPatchInternalAsync(operationKind);
        });

        return true;
    }

    /// <summary>
    /// Starts a repair operation for the main application/game and its DLC.
    /// After starting the main app repair, triggers DLC verification and repair.
    /// </summary>
    /// <param name="appInfo">The game/app to repair (used to trigger DLC repair)</param>
    public async Task RepairGameAsync(AppInfo? appInfo)
    {
        // Start the main app repair
        if (!StartMainAppPatch(false, DownloadOperationKind.Repair))
        {
            // A failed start is only logged, and DLC verification still runs afterwards.
            App.LogErrorToFile("GamePatchingService.RepairGameAsync(): Failed to start repair operation");
        }

        // Also verify and repair DLC for this game
        try
        {
            // If the DLC service is not registered or appInfo is null, the DLC step is skipped
            // without a log entry.
            var dlcService = App.ServiceProvider.GetService<IDlcService>();
            if (dlcService != null && appInfo != null)
            {
                App.LogErrorToFile($"[PatchingService] Starting DLC repair for '{appInfo.App.Title}'");
                // ConfigureAwait(false) lets the rest run off the UI thread; only logging follows.
                await dlcService.AutoVerifyInstalledDlcsAsync(appInfo).ConfigureAwait(false);
                App.LogErrorToFile($"[PatchingService] DLC repair completed for '{appInfo.App.Title}'");
            }
        }
        catch (Exception dlcEx)
        {
            // DLC errors are logged and swallowed, so awaiting this method never throws from the
            // DLC step.
            App.LogErrorToFile($"[PatchingService] DLC repair error: {dlcEx.Message}");
        }
    }

    /// <summary>
    /// Internal method to start main app patch asynchronously using the centralized download state manager
    /// </summary>
    private async Task StartMainAppPatchInternalAsync(DownloadOperationKind? operationKind = null)
    {
        try
        {
            // Queue the download through the DownloadMonitorService
            if (Application.Current is App app && app.DownloadMonitorService != null)
            {
                // Validate required data before queueing
                var appInfo = _mainWindow.GameLibraryService?.CurrentApp;
                // The current app and environment are read again here, so the queued download uses
                // whatever is selected when this runs, not when validation ran. A missing value
                // returns without logging.
                if (appInfo == null || _mainWindow.GameEnvironmentService?.CurrentSelectedEnvironment == null)
                {
                    return;
                }
                string mainAppDirectory = _mainWindow.GameEnvironmentService.MainAppDirectory;

                // Use the URL directly from GameEnvironmentService
                string versionInfoUrl = _mainWindow.GameEnvironmentService.MainAppVersionInfoUrl;
                // Both the single version-info URL and the URL list are passed on; only the single
                // URL is required to be non-empty.
                var mainAppVersionInfoUrls = _mainWindow.GameEnvironmentService.MainAppVersionInfoUrls;

                if (string.IsNullOrEmpty(mainAppDirectory) || string.IsNullOrEmpty(versionInfoUrl))
                {
                    return;
                }

                // Queue the download using the DownloadMonitorService
                DownloadStateManager.Instance.QueueDownload(
                    appInfo,
                    _mainWindow.GameEnvironmentService.CurrentSelectedEnvironment,
                    mainAppDirectory,
                    versionInfoUrl,
                    mainAppVersionInfoUrls,
                    operationKind
                );
            }
            else
            {
                App.LogErrorToFile("GamePatchingService.StartMainAppPatchInternalAsync(): DownloadMonitorService not available");
            }
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"GamePatchingService.StartMainAppPatchInternalAsync(): Error - {ex.Message}");
        }
    }

    /// <summary>
    /// Executes an action on the main UI thread
    /// </summary>
    private static void RunOnMainThread(Action action)
    {
        if (Application.Current is not null)
        {
            // Post queues the action without waiting. When no Application exists, the action is
            // dropped.
            Dispatcher.UIThread.Post(action);
        }
    }

    /// <summary>
    /// Cancels the current download and cleans up UI state
    /// </summary>
    public async Task CancelDownloadAndCleanupAsync()
    {
        try
        {
            // When no download is active, nothing is cancelled and the UI is left as it is.
            if (DownloadStateManager.Instance.HasActiveDownload())
            {
                await DownloadStateManager.Instance.CancelCurrentDownloadAsync();
                DownloadStateManager.Instance.CurrentDownloadingGame = null;

                // The resets are marshalled to the UI thread because the await above may resume
                // elsewhere. The dispatch is not awaited, so this method can return before the UI
                // has been reset.
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    // Reset UI state after cancellation
                    _mainWindow.TopNavigation.UpdateDownloadBadge(false);
                    if (_mainWindow?.ProgressIndicatorVM is not null)
                    {
                        _mainWindow.ProgressIndicatorVM.OverallProgressBarValue = 0;
                        _mainWindow.ProgressIndicatorVM.OverallProgressBarVisible = false;
                        _mainWindow.ProgressIndicatorVM.OverallProgressText = "";
                        _mainWindow.ProgressIndicatorVM.OverallProgressTextVisible = false;
                        _mainWindow.ProgressIndicatorVM.SingleProcessProgressBarValue = 0;
                        _mainWindow.ProgressIndicatorVM.SingleProcessProgressBarVisible = false;
                    }

                    if (_mainWindow?.StatusTextVM is not null)
                    {
                        _mainWindow.StatusTextVM.ProgressTextDetail = "";
                        _mainWindow.StatusTextVM.ProgressTextDetailVisible = false;
                        _mainWindow.StatusTextVM.StatusText = "";
                        _mainWindow.StatusTextVM.StatusTextVisible = false;
                        _mainWindow.StatusTextVM.FilesDownloadedCountVisible = false;
                        _mainWindow.StatusTextVM.FilesProcessedCountVisible = false;
                    }

                    // Update the horizontal progress bar to hidden state
                    if (_mainWindow?.HorizontalProgressBarVM is not null)
                    {
                        _mainWindow.HorizontalProgressBarVM.IsVisible = false;
                        _mainWindow.HorizontalProgressBarVM.OverallProgressBarVisible = false;
                        _mainWindow.HorizontalProgressBarVM.SingleProcessProgressBarVisible = false;
                        // The horizontal and bottom-panel bars get "0%" as their text, while the
                        // other indicators get an empty string.
                        _mainWindow.HorizontalProgressBarVM.OverallProgressText = "0%";
                        _mainWindow.HorizontalProgressBarVM.OverallProgressValue = 0;
                        _mainWindow.HorizontalProgressBarVM.SingleProcessProgressValue = 0;
                        _mainWindow.HorizontalProgressBarVM.StatusText = "";
                        _mainWindow.HorizontalProgressBarVM.StatusTextVisible = false;
                    }

                    // Reset bottom panel progress bar ViewModel
                    if (_mainWindow?.BottomPanelProgressBarVM is not null)
                    {
                        _mainWindow.BottomPanelProgressBarVM.IsVisible = false;
                        _mainWindow.BottomPanelProgressBarVM.OverallProgressBarVisible = false;
                        _mainWindow.BottomPanelProgressBarVM.SingleProcessProgressBarVisible = false;
                        _mainWindow.BottomPanelProgressBarVM.OverallProgressText = "0%";
                        _mainWindow.BottomPanelProgressBarVM.OverallProgressValue = 0;
                        _mainWindow.BottomPanelProgressBarVM.SingleProcessProgressValue = 0;
                        _mainWindow.BottomPanelProgressBarVM.StatusText = "";
                        _mainWindow.BottomPanelProgressBarVM.StatusTextVisible = false;
                    }

                    // Also reset bottom panel progress indicator ViewModel
                    if (_mainWindow?.BottomPanelProgressIndicatorVM is not null)
                    {
                        _mainWindow.BottomPanelProgressIndicatorVM.OverallProgressBarVisible = false;
                        _mainWindow.BottomPanelProgressIndicatorVM.SingleProcessProgressBarVisible = false;
                        _mainWindow.BottomPanelProgressIndicatorVM.OverallProgressText = "";
                        _mainWindow.BottomPanelProgressIndicatorVM.SingleProcessProgressBarValue = 0;
                        _mainWindow.BottomPanelProgressIndicatorVM.OverallProgressBarValue = 0;
                    }

                    // Reset play button state
                    if (_mainWindow?.PlayButtonVM is not null)
                    {
                        _mainWindow.PlayButtonVM.PlayButtonPlayIconVisible = false;
                        _mainWindow.PlayButtonVM.PlayButtonPauseIconVisible = false;
                        _mainWindow.PlayButtonVM.PlayButtonLoadingIconVisible = false;
                    }
                });
            }
        }
        catch (Exception ex)
        {
            // Cancellation exceptions are expected from cancelling and are not logged. Any other
            // error is logged and swallowed.
            if (ex is not TaskCanceledException && ex is not OperationCanceledException)
            {
                App.LogErrorToFile($"GamePatchingService.CancelDownloadAndCleanupAsync(): Error - {ex.Message}");
            }
        }
    }
}
