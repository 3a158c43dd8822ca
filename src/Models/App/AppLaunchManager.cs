/*
 * Routes the main play button by the selected app's status: it starts install or update, pauses or
 * resumes a download, opens the redeem-key dialog or a link, starts a repair, or continues to a
 * launch. A launch may first wait for a file verification; _shouldLaunchAfterVerification carries
 * that intent until OnVerificationComplete runs. LaunchGameAsync finds the executable, syncs cloud
 * saves down, and builds per-instance arguments, adding an auth token when needed. It then starts
 * the process through the execution service, passing start and exit callbacks. The start callback
 * records which app, environment and directory were launched, and OnGameExited reads them back.
 * Only when none of that app's executables are still running does it leave optimized mode, reset
 * the status, record the session end and sync saves up.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Avalonia.Controls;
using GameLauncher.Services.App;
using System.IO;
using Avalonia.Threading;
using GameLauncher.Localization;
using GameLauncher.Services.CloudSaves;
using GameLauncher.Views;
using GameLauncher.Views.Dialogs;
using GameLauncher.Models.App.Interfaces;
using GameLauncher.Models.Patcher;
using Avalonia;
using System.Collections.Generic;
using System.Globalization;
using GameLauncher.API.Models.AppModel;
using GameLauncher.Models.Downloads;
using GameLauncher.Services.Analytics;
using GameLauncher.Models.Analytics;
using GameLauncher.ViewModels;
using System.Diagnostics;
using Sentry;
using GameLauncher.Helpers;
using GameLauncher.Services.Auth;
using GameLauncher.Services.Session;

namespace GameLauncher.Models.App
{
    /// <summary>
    /// Besides its two injected services, the class keeps per-launch state on its own fields. Many
    /// paths read _mainWindow without a null check, so a window must be supplied, by the
    /// constructor or SetMainWindow, before the first click.
    /// </summary>
    public class AppLaunchManager : IAppLaunchManager
    {
        /// <summary>
        /// Source of truth for running processes: IsGameRunning, instance numbering and the
        /// exit-time process checks all come from it.
        /// </summary>
        private readonly IAppExecutionService _gameExecutionService;
        /// <summary>
        /// Used as dialog owner and as the route to PatchingService, GameEnvironmentService,
        /// StatusTextVM and GameStatusManager; SetMainWindow can replace it after construction.
        /// </summary>
        private MainWindow _mainWindow;
        private MainWindowViewModel _viewModel;
        private readonly IAppLibraryManager _gameLibraryManager;
        /// <summary>
        /// Set when this class starts a verification from Play or Repair, and cleared again if that
        /// start fails. OnVerificationComplete reads and clears it, so a verification started any
        /// other way never triggers a launch.
        /// </summary>
        private bool _shouldLaunchAfterVerification = false;
        /// <summary>
        /// UTC time at which the process-start callback fired; OnGameExited uses it as the session
        /// start and then nulls it.
        /// </summary>
        private DateTime? _gameStartTime;
        /// <summary>
        /// The app, environment and directory are captured when the process starts. OnGameExited
        /// then checks the processes of what was actually launched, even if the user has since
        /// selected another app. They are not reset on exit and keep their values until the next
        /// process start.
        /// </summary>
        private AppInfo _launchedApp;
        private AppEnvironmentDto _launchedEnvironment;
        private string _launchedAppDirectory;

        /// <summary>
        /// Covers any app the execution service tracks, not just the current selection.
        /// </summary>
        public bool IsGameRunning => _gameExecutionService.IsAnyGameRunning();
        /// <summary>
        /// Set in the process-start callback and cleared at the top of OnGameExited, even when
        /// other instances are still running.
        /// </summary>
        public long? CurrentPlayingGameId { get; private set; }

        /// <summary>
        /// The execution service and library manager are mandatory and throw ArgumentNullException;
        /// mainWindow may be null here and be set later through SetMainWindow.
        /// </summary>
        public AppLaunchManager(IAppExecutionService gameExecutionService, MainWindow mainWindow, IAppLibraryManager gameLibraryManager)
        {
            _gameExecutionService = gameExecutionService ?? throw new ArgumentNullException(nameof(gameExecutionService));
            _mainWindow = mainWindow;
            _gameLibraryManager = gameLibraryManager ?? throw new ArgumentNullException(nameof(gameLibraryManager));
        }

        /// <summary>
        /// Both arguments are required; each null throws ArgumentNullException before anything is
        /// assigned past it.
        /// </summary>
        public void SetMainWindow(MainWindow mainWindow, MainWindowViewModel viewModel)
        {
            _mainWindow = mainWindow ?? throw new ArgumentNullException(nameof(mainWindow));
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        }

        /// <summary>
        /// Maps an AppStatus to the name of the play-button action it triggers, for Analytics.
        /// </summary>
        private static string GetPlayButtonActionName(AppStatus status)
        {
            return status switch
            {
                AppStatus.requireInstall => "Install (Play Button)",
                AppStatus.readyToUpdate => "Update (Play Button)",
                AppStatus.play => "Play (Play Button)",
                AppStatus.playing => "Play Button (already running)",
                AppStatus.downloadingUpdate => "Pause Download (Play Button)",
                AppStatus.downloadingPaused => "Resume Download (Play Button)",
                AppStatus.patching => "Pause Patching (Play Button)",
                AppStatus.verifyingFiles => "Play Button (verifying files)",
                AppStatus.checkingForUpdates => "Play Button (checking for updates)",
                AppStatus.isLinkOnly => "Open Link (Play Button)",
                AppStatus.failed => "Repair (Play Button)",
                AppStatus.disabled => "Play Button (disabled)",
                AppStatus.maintenanceMode => "Play Button (maintenance mode)",
                AppStatus.locked => "Redeem Key (Play Button)",
                _ => "Play Button"
            };
        }

        /// <summary>
        /// Entry point for the play button. Only the play status and statuses without a case
        /// continue past the switch to the download check and then to verification or launch. All
        /// exceptions are caught and logged here, so the caller never sees a failure.
        /// </summary>
        public async Task HandlePlayButtonClickAsync()
        {
            GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] ========== HandlePlayButtonClickAsync called ==========");

            try
            {
                // With nothing selected the method returns before any analytics event is sent.
                if (_gameLibraryManager.CurrentApp == null)
                {
                    GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] ERROR: No game selected (CurrentApp is null)");
                    return;
                }

                var currentGame = _gameLibraryManager.CurrentApp;
                GameLauncher.App.LogErrorToFile($"[LAUNCH_MANAGER] Current game: '{currentGame.App.Title}' (ID: {currentGame.App.Id})");
                GameLauncher.App.LogErrorToFile($"[LAUNCH_MANAGER] Current status: {currentGame.CurrentStatus}");

                // Sent for every status, including those the switch ignores. For example,
                // readyToUpdate gives element "play-button-readyToUpdate" with label "Update (Play
                // Button)".
                Services.Analytics.AnalyticsService.TrackUiClick(
                    "action-app",
                    $"play-button-{currentGame.CurrentStatus}",
                    GetPlayButtonActionName(currentGame.CurrentStatus),
                    appId: currentGame.App.Id);

                switch (currentGame.CurrentStatus)
                {
                    // Install and update share the same path; StartInstallOrUpdateAsync only shows
                    // InstallWindow, which works out what to do.
                    case AppStatus.requireInstall:
                        // Game not installed - start installation
                        GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Game requires installation, starting install process");
                        await StartInstallOrUpdateAsync();
                        return;

                    case AppStatus.readyToUpdate:
                        // Update available - start download/update
                        GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Game has update available, starting update process");
                        await StartInstallOrUpdateAsync();
                        return;

                    case AppStatus.play:
                        // Ready to launch - proceed to launch/verify flow
                        GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Game is ready to play, proceeding with launch");
                        break;

                    case AppStatus.playing:
                        // Already running - do nothing
                        GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Game is playing, ignoring click (stop not implemented)");
                        return;

                    case AppStatus.downloadingUpdate:
                        // Currently downloading - pause download
                        GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Game is downloading, pausing download");
                        await PauseDownloadAsync();
                        return;

                    case AppStatus.downloadingPaused:
                        // Download is paused - resume
                        GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Game download is paused, resuming download");
                        await ResumeDownloadAsync();
                        return;

                    // Patching is paused through the same call as downloading, so it also ends in
                    // the downloadingPaused status.
                    case AppStatus.patching:
                        // Currently patching/processing - pause download
                        GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Game is patching/processing, pausing download");
                        await PauseDownloadAsync();
                        return;

                    case AppStatus.verifyingFiles:
                    case AppStatus.checkingForUpdates:
                        // Operations in progress - ignore click
                        GameLauncher.App.LogErrorToFile($"[LAUNCH_MANAGER] Operation in progress ({currentGame.CurrentStatus}), ignoring click");
                        return;

                    case AppStatus.locked:
                        // App is buy-to-play and not owned - open redeem key dialog
                        GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] App is buy-to-play and not owned, opening redeem key dialog");
                        // The dialog is awaited, so the click handler finishes only after it
                        // closes.
                        await RedeemKeyDialog.ShowForAppAsync(_mainWindow, currentGame);
                        return;

                    case AppStatus.isLinkOnly:
                        // Link-only app - open the configured URL
                        var linkUrl = currentGame.GetPlatformSettings(_mainWindow.GameEnvironmentService?.CurrentSelectedEnvironment).LinkUrl;
                        if (!string.IsNullOrWhiteSpace(linkUrl))
                        {
                            GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Game is link-only, opening URL: " + linkUrl);
                            Utility.OpenURL(linkUrl, "link-misc", "link-only-app", currentGame.App?.Title, currentGame.App?.Id);
                        }
                        else
                        {
                            GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Game is link-only but no LinkUrl configured");
                        }
                        return;

                    case AppStatus.failed:
                        // Failed start - repair/verify files
                        GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Game is in failed state, starting repair/verification process");
                        // The status is first set to play so the UI leaves the failed state while
                        // verification runs. The flag is then raised on this class and on
                        // PatchingService so a successful verification ends in LaunchGameAsync.
                        currentGame.UpdateGameStatus(AppStatus.play, 0, "");
                        _shouldLaunchAfterVerification = true;
                        _mainWindow.PatchingService?.SetLaunchAfterVerification(true);
                        // A false return, or a null PatchingService via the ?? false, is treated
                        // as a failed start. The flag is reset and the app goes back to failed
                        // with "Failed to start repair" shown.
                        if (!(_mainWindow.PatchingService?.StartMainAppPatch(false, DownloadOperationKind.Verify) ?? false))
                        {
                            GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Repair/verification failed to start");
                            _shouldLaunchAfterVerification = false;
                            currentGame.UpdateGameStatus(AppStatus.failed, 0, "Failed to start repair");
                            if (_mainWindow?.StatusTextVM != null)
                            {
                                _mainWindow.StatusTextVM.StatusText = "Failed to start repair";
                                _mainWindow.StatusTextVM.StatusTextVisible = true;
                            }
                            _mainWindow?.GameStatusManager?.UpdateGameStatus();
                        }
                        else
                        {
                            GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Repair/verification started, will launch after completion");
                        }
                        return;

                    // Statuses without a case, such as disabled and maintenanceMode, arrive here
                    // and continue to the launch path.
                    default:
                        // Unknown status - allow launch attempt
                        GameLauncher.App.LogErrorToFile($"[LAUNCH_MANAGER] WARNING: Unknown status '{currentGame.CurrentStatus}', attempting launch anyway");
                        break;
                }

                // Check if download is active
                if (Avalonia.Application.Current is GameLauncher.App app && app.DownloadMonitorService != null)
                {
                    var isDownloadActive = app.DownloadMonitorService.IsDownloadActive();
                    GameLauncher.App.LogErrorToFile($"[LAUNCH_MANAGER] DownloadMonitorService.IsDownloadActive() = {isDownloadActive}");

                    if (isDownloadActive)
                    {
                        GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Download is active, aborting launch");
                        return;
                    }
                }

                // Check if files must be verified before launch
                var shouldVerify = LauncherConfig.VerifyFilesAtAppStart;
                GameLauncher.App.LogErrorToFile($"[LAUNCH_MANAGER] VerifyFilesAtAppStart = {shouldVerify}");

                // When true, the launch is deferred: this method returns after starting
                // verification, and OnVerificationComplete performs the launch later.
                if (shouldVerify)
                {
                    GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Starting file verification before launch");
                    // The flag is raised before the patch is started, so it is already in place
                    // whenever OnVerificationComplete is called.
                    _shouldLaunchAfterVerification = true;
                    _mainWindow.PatchingService?.SetLaunchAfterVerification(true);
                    // If the verification cannot start, only the flag is reset. Unlike the repair
                    // branch, the status and status text are left as they were.
                    if (!(_mainWindow.PatchingService?.StartMainAppPatch(false, DownloadOperationKind.Verify) ?? false))
                    {
                        GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Verification failed to start, aborting");
                        _shouldLaunchAfterVerification = false;
                        return;
                    }
                    GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Verification started successfully, waiting for completion...");
                }
                else
                {
                    // No verification needed - launch game directly
                    GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Launching game directly (no verification required)");
                    // Awaited, so LaunchGameAsync's own status updates finish before this handler
                    // returns.
                    await LaunchGameAsync();
                }
            }
            catch (Exception ex)
            {
                // Only logged: exceptions from this handler are neither rethrown nor sent to
                // Sentry, unlike those caught in LaunchGameAsync.
                GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] ERROR: Exception in HandlePlayButtonClickAsync: " + ex.Message);
                GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Stack trace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Prepares and shows InstallWindow as a modal dialog owned by the main window, and returns
        /// once it closes. Any install or download work is left to that window.
        /// </summary>
        private async Task StartInstallOrUpdateAsync()
        {
            GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] StartInstallOrUpdateAsync called");

            try
            {
                // Get current game
                var currentGame = _gameLibraryManager.CurrentApp;
                if (currentGame == null)
                {
                    GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] ERROR: CurrentApp is null");
                    return;
                }

                // Get version info URLs
                var versionInfoUrls = _mainWindow.GameEnvironmentService?.MainAppVersionInfoUrls ?? Array.Empty<string>();
                if (versionInfoUrls.Count == 0)
                {
                    GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] No version info URLs: opening InstallWindow in its no build state");
                }

                // Show InstallGameWindow for user confirmation
                GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Opening InstallGameWindow for user confirmation");

                // The preload is awaited before the window is built; apps without appearance
                // settings skip it.
                var appearance = currentGame?.App?.AppearanceSettings;
                if (appearance != null)
                {
                    await Utility.PreloadAppImagesForInstallAsync(appearance);
                }

                var installWindow = new InstallWindow(currentGame, versionInfoUrls);
                installWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                // Match sizes with MainWindow for visual consistency
                installWindow.Height = _mainWindow.Bounds.Height;
                installWindow.Width = _mainWindow.Bounds.Width;

                // Match ViewBox sizes with MainWindow
                if (installWindow.ViewBox != null && _mainWindow.ViewBox != null)
                {
                    installWindow.ViewBox.Width = _mainWindow.ViewBox.Width;
                    installWindow.ViewBox.Height = _mainWindow.ViewBox.Height;
                }

                // ShowDialog is awaited, so the play-button handler stays suspended until the user
                // closes the window.
                await installWindow.ShowDialog(_mainWindow);

                GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] InstallGameWindow closed");
            }
            catch (Exception ex)
            {
                // Only the message is logged here, without the stack trace the other handlers
                // record.
                GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] ERROR: Exception in StartInstallOrUpdateAsync: " + ex.Message);
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Used by OnGameExited to rebuild the base arguments for both executables, so process
        /// matching uses the same arguments as the launch. LaunchGameAsync calls
        /// LaunchArgumentsHelper directly for the same result.
        /// </summary>
        private static string BuildLaunchArguments(AppInfo appInfo, AppPlatformConfiguration platformSettings, bool useSecondaryExecutable)
        {
            return LaunchArgumentsHelper.BuildBaseLaunchArguments(appInfo, platformSettings, useSecondaryExecutable);
        }

        /// <summary>
        /// Pauses through the DownloadStateManager singleton, then marks the current app as paused.
        /// The status update runs even when the singleton is null.
        /// </summary>
        private async Task PauseDownloadAsync()
        {
            try
            {
                GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Pausing download...");
                GameLauncher.App.LogErrorToFile($"[LAUNCH_MANAGER] DownloadStateManager.Instance is null: {DownloadStateManager.Instance == null}");

                // Use DownloadStateManager to pause current download
                if (DownloadStateManager.Instance != null)
                {
                    GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Calling DownloadStateManager.Instance.PauseCurrentDownloadAsync()");
                    await DownloadStateManager.Instance.PauseCurrentDownloadAsync();
                    GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] PauseCurrentDownloadAsync() completed");
                }
                else
                {
                    GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] ERROR: DownloadStateManager.Instance is null!");
                }

                // Update status
                var currentGame = _gameLibraryManager.CurrentApp;
                if (currentGame != null)
                {
                    GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Updating game status to downloadingPaused");
                    // The progress value is kept: an app at 42 percent stays at 42 with text
                    // "Paused", so resuming shows the same progress.
                    currentGame.UpdateGameStatus(AppStatus.downloadingPaused, currentGame.OverallProgress, "Paused");
                    _mainWindow.GameStatusManager?.UpdateGameStatus();
                }

                GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Download paused successfully");
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] ERROR pausing download: " + ex.Message);
                GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Stack trace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Mirror of PauseDownloadAsync: it resumes through the DownloadStateManager singleton and
        /// then marks the app as downloading, even when the singleton is null.
        /// </summary>
        private async Task ResumeDownloadAsync()
        {
            try
            {
                GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Resuming download...");
                GameLauncher.App.LogErrorToFile($"[LAUNCH_MANAGER] DownloadStateManager.Instance is null: {DownloadStateManager.Instance == null}");

                // Use DownloadStateManager to resume current download
                if (DownloadStateManager.Instance != null)
                {
                    GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Calling DownloadStateManager.Instance.ResumeCurrentDownloadAsync()");
                    await DownloadStateManager.Instance.ResumeCurrentDownloadAsync();
                    GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] ResumeCurrentDownloadAsync() completed");
                }
                else
                {
                    GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] ERROR: DownloadStateManager.Instance is null!");
                }

                // Update status
                var currentGame = _gameLibraryManager.CurrentApp;
                if (currentGame != null)
                {
                    GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Updating game status to downloadingUpdate");
                    // A pause taken while patching also ends in downloadingPaused, so resuming it
                    // sets downloadingUpdate here as well.
                    currentGame.UpdateGameStatus(AppStatus.downloadingUpdate, currentGame.OverallProgress, "Downloading");
                    _mainWindow.GameStatusManager?.UpdateGameStatus();
                }

                GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Download resumed successfully");
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] ERROR resuming download: " + ex.Message);
                GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Stack trace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Called when a verification finishes. The check-and-clear of the flag makes it one-shot:
        /// a second call, or a verification this class did not start, does nothing.
        /// </summary>
        public void OnVerificationComplete()
        {
            GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] ========== OnVerificationComplete called ==========");
            GameLauncher.App.LogErrorToFile($"[LAUNCH_MANAGER] _shouldLaunchAfterVerification = {_shouldLaunchAfterVerification}");

            if (_shouldLaunchAfterVerification)
            {
                _shouldLaunchAfterVerification = false;
                GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Launching game after verification...");

                // Use Dispatcher to launch game on UI thread
                Avalonia.Threading.Dispatcher.UIThread.Post(async () =>
                {
                    await LaunchGameAsync();
                });
            }
        }

        /// <summary>
        /// Launch steps, in order: resolve and check the executable, sync cloud saves down, build
        /// per-instance arguments with an optional auth token, then start the process. Success sets
        /// Playing and enters optimized mode. Failures set the failed status, which sends the next
        /// click down the repair branch.
        /// </summary>
        private async Task LaunchGameAsync()
        {
            GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] ========== LaunchGameAsync called ==========");

            try
            {
                // Get current game
                var currentGame = _gameLibraryManager.CurrentApp;
                if (currentGame == null)
                {
                    GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] ERROR: CurrentApp is null");
                    return;
                }

                // Use the selected main actual executable
                var isSecondary = _mainWindow.GameEnvironmentService.IsSecondaryExecutableSelected;
                var platformSettings = currentGame.GetPlatformSettings(_mainWindow.GameEnvironmentService.CurrentSelectedEnvironment);
                var executableExtension = ExecutableExtensionHelper.Resolve(isSecondary ? platformSettings.SecondaryExecutableExtension : platformSettings.ExecutableExtension);
                string executablePath = Path.Combine(
                    _mainWindow.GameEnvironmentService.MainAppDirectory,
                    _mainWindow.GameEnvironmentService.CurrentMainAppExecutable + executableExtension
                );

                GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Executable path: " + executablePath);

                // A missing file stops the launch before cloud sync and is not sent to Sentry. The
                // status text shows only the file name, for example "Executable not found:
                // Game.exe".
                if (!File.Exists(executablePath))
                {
                    GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] ERROR: Executable not found: " + executablePath);

                    string statusText = $"Executable not found: {System.IO.Path.GetFileName(executablePath)}";
                    currentGame.UpdateGameStatus(AppStatus.failed, 0, statusText);
                    if (_mainWindow?.StatusTextVM != null)
                    {
                        _mainWindow.StatusTextVM.StatusText = statusText;
                        _mainWindow.StatusTextVM.StatusTextVisible = true;
                    }
                    _mainWindow?.GameStatusManager?.UpdateGameStatus();
                    return;
                }

                // On-launch cloud save sync for cloud-saves-enabled apps. Blocking — the app is not
                // spawned until this completes or the user is done with the conflict dialog.
                var cloudSaveSync = GameLauncher.App.ServiceProvider?.GetService<ICloudSaveSyncService>();
                var installDirForSaves = _mainWindow.GameEnvironmentService.MainAppDirectory;
                if (cloudSaveSync != null && cloudSaveSync.IsEligible(currentGame.App, installDirForSaves))
                {
                    GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Cloud Saves: syncing down before launch...");
                    if (_mainWindow?.StatusTextVM != null)
                    {
                        _mainWindow.StatusTextVM.StatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_SyncingStatus);
                        _mainWindow.StatusTextVM.StatusTextVisible = true;
                    }

                    // The sync runs on a worker thread via Task.Run so the UI stays responsive.
                    // Any conflict prompt goes through ShowCloudSaveConflictDialogAsync, which
                    // moves back to the UI thread itself.
                    var syncDownResult = await Task.Run(() => cloudSaveSync.SyncDownBeforeLaunchAsync(
                        currentGame.App,
                        installDirForSaves,
                        ShowCloudSaveConflictDialogAsync));

                    // The syncing text is cleared whatever the outcome, before the outcome is
                    // checked.
                    if (_mainWindow?.StatusTextVM != null)
                    {
                        _mainWindow.StatusTextVM.StatusText = "";
                        _mainWindow.StatusTextVM.StatusTextVisible = false;
                    }

                    GameLauncher.App.LogErrorToFile($"[LAUNCH_MANAGER] Cloud Saves: sync down outcome = {syncDownResult}");

                    // Fire-and-forget sync-down event (never blocks launch).
                    if (syncDownResult.Outcome == CloudSaveSyncOutcome.Synced)
                    {
                        AnalyticsService.TrackAppEvent(currentGame.App.Id, AppEventType.CloudSaveDownloadCompleted, currentGame.App.Title);
                    }
                    else if (syncDownResult.Outcome == CloudSaveSyncOutcome.Failed)
                    {
                        AnalyticsService.TrackAppEvent(currentGame.App.Id, AppEventType.CloudSaveDownloadFailed, currentGame.App.Title);
                    }

                    // Only cancel the launch if the player cancelled; every other outcome
                    // falls through to normal launch.
                    if (syncDownResult.Outcome == CloudSaveSyncOutcome.CancelledByPlayer)
                    {
                        // Revert UI to the idle/Play state — the user chose not to continue this
                        // launch attempt, so leaving it spinning as "Launching..." would be wrong.
                        currentGame.UpdateGameStatus(AppStatus.play, 0, "");
                        _mainWindow?.GameStatusManager?.UpdateGameStatus();
                        return;
                    }
                }

                // Launch with instance-aware arguments. An app launch token is only requested
                // when the resolved arguments contain auth placeholders.
                var instanceNumber = _gameExecutionService.GetRunningInstanceCount(currentGame.App.Id, isSecondary) + 1;
                AppLaunchTokenContext authTokenContext = null;

                // These raw arguments are used only to look for auth placeholders; the arguments
                // actually passed come from ResolveInstanceLaunchArguments below.
                var rawLaunchArguments = LaunchArgumentsHelper.BuildBaseLaunchArguments(currentGame, platformSettings, isSecondary);
                if (LaunchArgumentsHelper.ContainsAuthPlaceholders(rawLaunchArguments))
                {
                    GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Auth placeholders detected, requesting app launch token...");
                    var sessionService = GameLauncher.App.ServiceProvider?.GetService<IUserSessionService>();
                    // With no session service, or when RequestTokenAsync returns null, the launch
                    // still goes ahead with a null token context.
                    if (sessionService != null)
                    {
                        authTokenContext = await AppLaunchTokenService.RequestTokenAsync(sessionService);

                        if (authTokenContext != null)
                        {
                            GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] App launch token obtained for user " + authTokenContext.UserId);
                        }
                        else
                        {
                            GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] WARNING: Failed to obtain app launch token, auth placeholders will be empty");
                        }
                    }
                }

                var launchArguments = LaunchArgumentsHelper.ResolveInstanceLaunchArguments(
                    currentGame, platformSettings, isSecondary, instanceNumber, authTokenContext);

                // Whenever a token was obtained the arguments are logged as "<redacted>", so a
                // resolved token never reaches the log file.
                var loggedLaunchArguments = authTokenContext != null ? "<redacted>" : launchArguments;
                GameLauncher.App.LogErrorToFile($"[LAUNCH_MANAGER] Launch arguments (instance {instanceNumber}): '{loggedLaunchArguments}'");

                // Update status to launching
                GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Setting game status to 'playing' (launching)");
                // The status is set on the app model only; GameStatusManager is refreshed after
                // the launch result is known.
                currentGame.UpdateGameStatus(AppStatus.playing, 0, "Launching...");

                // Launch the game via the execution service
                GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Calling GameExecutionService.LaunchGameAsync...");

                // Callback for when process starts successfully - set start time for session tracking
                System.Action<Process> onProcessStarted = (Process process) =>
                {
                    GameLauncher.App.LogErrorToFile($"[LAUNCH_MANAGER] Game started callback - PID: {process.Id}");
                    CurrentPlayingGameId = currentGame.App.Id;
                    _launchedApp = currentGame;
                    // The environment and directory are read when the callback fires, not when the
                    // click happened.
                    _launchedEnvironment = _mainWindow.GameEnvironmentService?.CurrentSelectedEnvironment;
                    _launchedAppDirectory = _mainWindow.GameEnvironmentService?.MainAppDirectory;
                    _gameStartTime = DateTime.UtcNow;

                    // Fire-and-forget game-session-start event (never blocks launch).
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            var analytics = GameLauncher.App.AnalyticsService;
                            if (analytics != null)
                            {
                                var env = _mainWindow.GameEnvironmentService?.CurrentSelectedEnvironment;
                                // The build and branch read from the installed files take
                                // priority; the environment's AppBuildId and CustomVersion are
                                // used only when those are null.
                                var installed = InstalledVersionReader.GetInstalledBuild(env?.InstallPath);
                                await analytics.StartAppSessionAsync(
                                    currentGame.App.Id.ToString(CultureInfo.InvariantCulture),
                                    currentGame.App.Title ?? string.Empty,
                                    installed.BuildId ?? env?.AppBuildId,
                                    installed.BranchVersion ?? env?.CustomVersion);
                            }
                        }
                        catch (Exception ex)
                        {
                            GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Error tracking app session start: " + ex.Message);
                        }
                    });

                    // Track raw additional launch args (truncated to 300 chars).
                    if (currentGame.UseAdditionalLaunchArgs && !string.IsNullOrWhiteSpace(currentGame.AdditionalLaunchArgs))
                    {
                        var rawArgs = currentGame.AdditionalLaunchArgs.Trim();
                        // For example, a 450-character argument string is sent as its first 300
                        // characters.
                        if (rawArgs.Length > 300) rawArgs = rawArgs.Substring(0, 300);
                        AnalyticsService.TrackAppEvent(
                            currentGame.App.Id,
                            AppEventType.AppParamsUsed,
                            currentGame.App.Title ?? string.Empty,
                            detail: rawArgs);
                    }
                };

                // OnGameProcessExited is handed over as the exit callback, and leads to
                // OnGameExited when the process ends.
                var launchResult = await _gameExecutionService.LaunchGameAsync(
                    currentGame,
                    _mainWindow.GameEnvironmentService?.CurrentSelectedEnvironment,
                    executablePath,
                    launchArguments,
                    isSecondary,
                    onProcessStarted,
                    OnGameProcessExited);  // Callback when process finishes

                if (launchResult.Success)
                {
                    GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Game launched successfully");
                    currentGame.UpdateGameStatus(AppStatus.playing, 0, "Playing");
                    _mainWindow?.GameStatusManager?.UpdateGameStatus();
                    GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Entering optimized mode");
                    // Optimized mode is left only in OnGameExited, and only once no primary or
                    // secondary process of the app is still running.
                    _mainWindow?.EnterOptimizedMode();
                }
                else
                {
                    GameLauncher.App.LogErrorToFile($"[LAUNCH_MANAGER] ERROR: Game launch failed - Reason: {launchResult.FailureReason}, Message: {launchResult.ErrorMessage}");

                    // Report every launch failure except a declined UAC prompt.
                    if (launchResult.FailureReason != LaunchFailureReason.UacCancelled)
                    {
                        SentrySdk.CaptureMessage(
                            $"Game launch failed: {launchResult.ErrorMessage} " +
                            $"(Reason: {launchResult.FailureReason}, App: {currentGame.App.Title}, Executable: {executablePath})",
                            SentryLevel.Error);
                    }

                    // Both branches set the failed status; only the text differs, "Launch
                    // cancelled" for a declined UAC prompt and "Launch failed: <message>"
                    // otherwise.
                    string failureMessage = launchResult.FailureReason == LaunchFailureReason.UacCancelled
                        ? "Launch cancelled"
                        : $"Launch failed: {launchResult.ErrorMessage}";

                    currentGame.UpdateGameStatus(AppStatus.failed, 0, failureMessage);
                    if (_mainWindow?.StatusTextVM != null)
                    {
                        _mainWindow.StatusTextVM.StatusText = failureMessage;
                        _mainWindow.StatusTextVM.StatusTextVisible = true;
                    }
                    _mainWindow?.GameStatusManager?.UpdateGameStatus();
                }
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] ERROR: Exception in LaunchGameAsync: " + ex.Message);
                GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Stack trace: " + ex.StackTrace);

                // Unexpected exceptions go to Sentry and leave the current app failed with "Error:
                // <message>".
                SentrySdk.CaptureException(ex);

                // Reset game status to failed on error
                var currentGame = _gameLibraryManager.CurrentApp;
                if (currentGame != null)
                {
                    string statusText = $"Error: {ex.Message}";
                    currentGame.UpdateGameStatus(AppStatus.failed, 0, statusText);
                    if (_mainWindow?.StatusTextVM != null)
                    {
                        _mainWindow.StatusTextVM.StatusText = statusText;
                        _mainWindow.StatusTextVM.StatusTextVisible = true;
                    }
                    _mainWindow?.GameStatusManager?.UpdateGameStatus();
                }
            }
        }

        /// <summary>
        /// Conflict callback passed to the cloud save service during sync down and sync up. It can
        /// be called from a worker thread, so the dialog and its shown event run on the UI thread
        /// through InvokeAsync.
        /// </summary>
        private async Task<CloudSaveConflictChoice> ShowCloudSaveConflictDialogAsync(CloudSaveConflictContext context)
        {
            try
            {
                // Falls back to id 0 for analytics when nothing is selected.
                var appId = _gameLibraryManager.CurrentApp?.App.Id ?? 0;
                var choice = await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    AnalyticsService.TrackAppEvent(appId, AppEventType.CloudSaveConflictShown, context.AppName);
                    return await CloudSaveConflictDialog.ShowAsync(_mainWindow, context);
                });

                // Choices other than UseLocal and UseCloud record no resolution event.
                if (choice == CloudSaveConflictChoice.UseLocal)
                {
                    AnalyticsService.TrackAppEvent(appId, AppEventType.CloudSaveConflictResolvedLocal, context.AppName);
                }
                else if (choice == CloudSaveConflictChoice.UseCloud)
                {
                    AnalyticsService.TrackAppEvent(appId, AppEventType.CloudSaveConflictResolvedCloud, context.AppName);
                }

                return choice;
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Cloud Saves: conflict dialog error: " + ex.Message);
                // Any exception inside the dialog is turned into UseLocal instead of being passed
                // on to the sync service.
                return CloudSaveConflictChoice.UseLocal;
            }
        }

        /// <summary>
        /// Exit callback handed to the execution service; it only logs and forwards to
        /// OnGameExited.
        /// </summary>
        private void OnGameProcessExited()
        {
            GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Game exited callback");
            OnGameExited();
        }

        /// <summary>
        /// Handles the end of a launched process. It prefers the launch snapshot over the current
        /// selection, rebuilds both executables' paths and matching arguments, and asks the
        /// execution service whether either is still running. Cleanup, analytics and sync up run
        /// only when neither is.
        /// </summary>
        private void OnGameExited()
        {
            GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] ========== OnGameExited called ==========");

            try
            {
                var currentGame = _launchedApp ?? _gameLibraryManager.CurrentApp;
                CurrentPlayingGameId = null;

                if (currentGame != null)
                {
                    // Check if any process is still running before exiting
                    var platformSettings = currentGame.GetPlatformSettings(_launchedEnvironment ?? _mainWindow.GameEnvironmentService?.CurrentSelectedEnvironment);
                    // Falls back to the current environment's directory when no process-start
                    // callback has recorded one.
                    var appDirectory = _launchedAppDirectory ?? _mainWindow.GameEnvironmentService.MainAppDirectory;

                    // Respect extension setting: if resolved extension is empty, there's no real separate executable.
                    var primaryExtension = ExecutableExtensionHelper.Resolve(platformSettings.ExecutableExtension);
                    var secondaryExtension = ExecutableExtensionHelper.Resolve(platformSettings.SecondaryExecutableExtension);
                    string mainExecutablePath = Path.Combine(
                        appDirectory,
                        platformSettings.ExecutableName + primaryExtension
                    );

                    // Without a secondary executable name the path is empty, and the secondary is
                    // then always treated as not running.
                    string secondaryExecutablePath = !string.IsNullOrEmpty(platformSettings.SecondaryExecutableName)
                        ? Path.Combine(appDirectory, platformSettings.SecondaryExecutableName + secondaryExtension)
                        : "";

                    var primaryFullArgs = BuildLaunchArguments(currentGame, platformSettings, false);
                    var secondaryFullArgs = BuildLaunchArguments(currentGame, platformSettings, true);

                    // Matching arguments are derived from the full arguments together with each
                    // executable's instance overrides, so that running processes can be matched
                    // against them.
                    var primaryMatchArgs = LaunchArgumentsHelper.GetArgsForProcessMatching(primaryFullArgs, platformSettings.InstanceArgumentOverrides);
                    var secondaryMatchArgs = LaunchArgumentsHelper.GetArgsForProcessMatching(secondaryFullArgs, platformSettings.SecondaryInstanceArgumentOverrides);

                    // When both executables share a path (ignoring case) and the same arguments,
                    // path and argument matching cannot tell them apart. The service's own
                    // primary/secondary tracking is asked instead, for example when both are
                    // Game.exe with identical arguments.
                    var selfReferential = string.Equals(mainExecutablePath, secondaryExecutablePath, StringComparison.OrdinalIgnoreCase)
                                          && string.Equals(primaryFullArgs, secondaryFullArgs, StringComparison.OrdinalIgnoreCase);

                    bool isPrimaryRunning = selfReferential
                        ? _gameExecutionService.IsExecutableRunning(currentGame.App.Id, false)
                        : _gameExecutionService.IsExecutableRunning(currentGame.App.Id, mainExecutablePath, primaryMatchArgs);
                    bool isSecondaryRunning = !string.IsNullOrEmpty(secondaryExecutablePath)
                        && (selfReferential
                            ? _gameExecutionService.IsExecutableRunning(currentGame.App.Id, true)
                            : _gameExecutionService.IsExecutableRunning(currentGame.App.Id, secondaryExecutablePath, secondaryMatchArgs));

                    // Instance counts are logged next to the booleans to help diagnose mismatches
                    // between matching and tracking.
                    GameLauncher.App.LogErrorToFile($"[LAUNCH_MANAGER] Process check - isPrimaryRunning: {isPrimaryRunning} ({_gameExecutionService.GetRunningInstanceCount(currentGame.App.Id, false)}), isSecondaryRunning: {isSecondaryRunning} ({_gameExecutionService.GetRunningInstanceCount(currentGame.App.Id, true)})");

                    // Only exit optimized mode if NO processes are running
                    if (!isPrimaryRunning && !isSecondaryRunning)
                    {
                        GameLauncher.App.LogErrorToFile($"[LAUNCH_MANAGER] All processes closed - exiting optimized mode");
                        _mainWindow?.ExitOptimizedMode();

                        // Reset status so "playing" doesn't persist after the game closes
                        GameLauncher.App.LogErrorToFile($"[LAUNCH_MANAGER] Resetting game status to 'play' state");
                        currentGame.UpdateGameStatus(AppStatus.play, 0, "");

                        // Track app session end (fire-and-forget, never blocks cleanup)
                        var sessionStartedAt = _gameStartTime ?? DateTime.UtcNow;
                        _gameStartTime = null;
                        // Id and title are captured as locals before Task.Run, so the background
                        // work does not read currentGame later.
                        var endedAppId = currentGame.App.Id.ToString(CultureInfo.InvariantCulture);
                        var endedAppTitle = currentGame.App.Title ?? string.Empty;
                        _ = Task.Run(async () =>
                        {
                            try
                            {
                                var analytics = GameLauncher.App.AnalyticsService;
                                if (analytics != null)
                                {
                                    await analytics.TrackGameSessionEndAsync(endedAppId, endedAppTitle, sessionStartedAt);
                                }
                            }
                            catch (Exception ex)
                            {
                                GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Error tracking app session end: " + ex.Message);
                            }
                        });

                        // Post-launch cloud save sync up — fire-and-forget, registered as in flight.
                        var cloudSaveSyncUp = GameLauncher.App.ServiceProvider?.GetService<ICloudSaveSyncService>();
                        var exitedApp = currentGame.App;
                        var exitedInstallDir = appDirectory;
                        if (cloudSaveSyncUp != null && cloudSaveSyncUp.IsEligible(exitedApp, exitedInstallDir))
                        {
                            // The whole task is handed to RegisterInFlight, three-second delay
                            // included. Its own catch keeps any failure inside the task.
                            var syncUpTask = Task.Run(async () =>
                            {
                                try
                                {
                                    await Task.Delay(TimeSpan.FromSeconds(3));
                                    var result = await cloudSaveSyncUp.SyncUpAsync(
                                        exitedApp,
                                        exitedInstallDir,
                                        ShowCloudSaveConflictDialogAsync);
                                    GameLauncher.App.LogErrorToFile($"[LAUNCH_MANAGER] Cloud Saves: sync up outcome = {result}");

                                    // Fire-and-forget sync-up event (never blocks cleanup).
                                    if (result.Outcome == CloudSaveSyncOutcome.Synced)
                                    {
                                        AnalyticsService.TrackAppEvent(exitedApp.Id, AppEventType.CloudSaveUploadCompleted, exitedApp.Title);
                                    }
                                    else if (result.Outcome == CloudSaveSyncOutcome.Failed)
                                    {
                                        AnalyticsService.TrackAppEvent(exitedApp.Id, AppEventType.CloudSaveUploadFailed, exitedApp.Title);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Cloud Saves: sync up error: " + ex.Message);
                                }
                            });

                            cloudSaveSyncUp.RegisterInFlight(syncUpTask);
                        }
                    }
                    else
                    {
                        GameLauncher.App.LogErrorToFile($"[LAUNCH_MANAGER] Some processes still running - staying in optimized mode");

                        // Still playing - ensure IsPlaying is true
                        currentGame.IsPlaying = true;
                    }
                }

                // Runs in every non-exception path, including when neither a snapshot nor a
                // selection exists.
                _mainWindow?.GameStatusManager?.UpdateGameStatus();

                GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] Game session ended");
            }
            catch (Exception ex)
            {
                // Only logged, so an error here can leave optimized mode or the playing status in
                // place until the next exit callback.
                GameLauncher.App.LogErrorToFile("[LAUNCH_MANAGER] ERROR in OnGameExited: " + ex.Message);
            }
        }
    }
}
