/*
 * Tracks which game is selected in the launcher and drives the main window through loading it.
 * SelectGameAsync records the current and previous game, then runs a fixed chain of awaited setup
 * steps: environments, manifest and build refresh, environment restore, visuals, install path,
 * logo and environment load. After each await it checks that the same game is still selected, so a
 * newer selection takes over. Once the chain completes it restores the play status, saves the
 * choice to settings, may start an update or a verify pass, raises GameSelected and replays any
 * pending cloud-save upload. AutoSelectGameAsync picks the saved game or the first available one.
 * CurrentEnvironment is fed only by the environment service's EnvironmentLoaded event.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using GameLauncher.Models;
using GameLauncher.Models.App.Interfaces;
using GameLauncher.Services.Discord;
using GameLauncher.Models.Window;
using GameLauncher.Models.App;

namespace GameLauncher.Services.App
{
    using App = GameLauncher.App;

    public class AppSelectionService : IAppSelectionService
    {
        private GameLauncher.Models.App.AppInfo? _currentGame;
        /// <summary>
        /// Shifted from _currentGame at the start of every non-null selection, before any await, so
        /// it changes even when that selection later fails or is superseded.
        /// </summary>
        private GameLauncher.Models.App.AppInfo? _previousGame;
        /// <summary>
        /// Written only by the EnvironmentLoaded handler in WireUpServiceEvents, never by
        /// SelectGameAsync directly.
        /// </summary>
        private GameLauncher.Models.App.AppEnvironmentDto? _currentEnvironment;
        /// <summary>
        /// Cleared on each selection that reaches SaveGameSelection, and set true only when the
        /// verify patch below actually starts.
        /// </summary>
        private bool _hasAutoVerifiedCurrentGame;

        public GameLauncher.Models.App.AppInfo? CurrentGame => _currentGame;
        public GameLauncher.Models.App.AppInfo? PreviousGame => _previousGame;
        public GameLauncher.Models.App.AppEnvironmentDto? CurrentEnvironment => _currentEnvironment;

        /// <summary>
        /// Whether automatic verification has been run for the current game session.
        /// </summary>
        public bool HasAutoVerifiedCurrentGame
        {
            get => _hasAutoVerifiedCurrentGame;
            set => _hasAutoVerifiedCurrentGame = value;
        }

        private readonly MainWindow _mainWindow;
        private readonly IAppEnvironmentManager _environmentService;
        private readonly IAppVisualsService _visualsService;
        private readonly IAppStatusManager _statusService;
        private readonly IAppUtilityManager _utilityService;
        /// <summary>
        /// Optional: resolved from the service provider rather than injected, so it is null when
        /// nothing is registered, and every use goes through ?.
        /// </summary>
        private readonly IDiscordPresenceManager? _presenceManager;

        public event EventHandler<GameLauncher.Models.App.AppInfo>? GameSelected;
        public event EventHandler<GameLauncher.Models.App.AppInfo>? GameStatusRestored;

        public AppSelectionService(
            MainWindow mainWindow, 
            IAppEnvironmentManager environmentService,
            IAppVisualsService visualsService,
            IAppStatusManager statusService,
            IAppUtilityManager utilityService)
        {
            _mainWindow = mainWindow ?? throw new ArgumentNullException(nameof(mainWindow));
            _environmentService = environmentService ?? throw new ArgumentNullException(nameof(environmentService));
            _visualsService = visualsService ?? throw new ArgumentNullException(nameof(visualsService));
            _statusService = statusService ?? throw new ArgumentNullException(nameof(statusService));
            _utilityService = utilityService ?? throw new ArgumentNullException(nameof(utilityService));
            _presenceManager = App.ServiceProvider.GetService<IDiscordPresenceManager>();

            // After this, CurrentEnvironment follows whatever environment the environment service
            // reports as loaded.
            WireUpServiceEvents();

            // Sign-in recovery: replay any outstanding cloud-save upload the
            // moment the user flips from guest to signed-in.
            WireUpCloudSaveRetryOnSignIn();
        }

        /// <summary>
        /// Subscribe to UserSessionService.SessionChanged once, then on every
        /// guest→signed-in transition replay the outstanding-upload retry for
        /// the currently selected game. No-op if there's no session service
        /// registered.
        /// </summary>
        private void WireUpCloudSaveRetryOnSignIn()
        {
            try
            {
                var session = App.ServiceProvider?.GetService(typeof(GameLauncher.Services.Session.IUserSessionService))
                    as GameLauncher.Services.Session.IUserSessionService;
                if (session == null) return;

                // The handler reads _currentGame when the event fires, so the retry targets
                // whatever game is selected at sign-in time, not the one selected when this was
                // wired.
                session.SessionChanged += (_, args) =>
                {
                    // Only a switch into an authenticated, non-guest session triggers a retry;
                    // sign-outs and guest sessions are ignored.
                    if (!args.IsAuthenticated || args.IsGuest) return;
                    var selected = _currentGame;
                    if (selected == null) return;
                    RetryOutstandingCloudSaveUpload(selected);
                };
            }
            catch (Exception ex)
            {
                // Failures while resolving or subscribing are logged and swallowed, so the
                // constructor still completes without the sign-in retry.
                App.LogErrorToFile($"GameSelectionService.WireUpCloudSaveRetryOnSignIn(): {ex.Message}");
            }
        }

        public async Task SelectGameAsync(GameLauncher.Models.App.AppInfo appInfo)
        {
            // A null game is logged and ignored, whereas failures later in the selection are
            // logged and rethrown.
            if (appInfo == null)
            {
                App.LogErrorToFile("GameSelectionService.SelectGameAsync(): Attempted to select null game");
                return;
            }

            try
            {
                _previousGame = _currentGame;
                _currentGame = appInfo;

                GameLauncher.Services.Analytics.AnalyticsService.OnSelectedAppChanged(appInfo.App?.Id, appInfo.App?.Title);

                if (_mainWindow.GameLibraryService != null)
                {
                    _mainWindow.GameLibraryService.CurrentApp = appInfo;
                }

                if (_mainWindow.GameEnvironmentService != null)
                {
                    _mainWindow.GameEnvironmentService.IsFirstTimeLoadEnvironment = false;
                }

                // The play button shows its checking state while data refreshes; RestoreGameStatus
                // replaces it once loading finishes.
                _statusService.ResetPlayButtonToChecking();

                // Preload all game images in parallel while UI setup continues
                var preloadTask = PreloadAppImagesAsync(appInfo.App.AppearanceSettings);

                // Image preloading started just above is deliberately not awaited yet, so
                // downloads overlap the sequential setup below and are awaited only near the end.
                HandleUICleanup();

                // Fills the environment list that SetupEnvironmentAsync later hands to the
                // selector, so it must run first; it throws when the game has no environments,
                // which ends the selection through the catch below.
                await SetupEnvironmentsAsync(appInfo);
                // A game selected while this one awaited owns the UI and the saved choice from then
                // on, so this older selection stops at each of its awaits.
                if (_currentGame != appInfo) return;
                await _utilityService.RefreshAppDataFromManifestAsync(appInfo);
                if (_currentGame != appInfo) return;
                await _utilityService.RefreshAppBuildsFromServerAsync(appInfo);
                if (_currentGame != appInfo) return;
                await SetupEnvironmentAsync(appInfo);
                if (_currentGame != appInfo) return;
                await _visualsService.ApplyGameVisualsAsync(appInfo);
                if (_currentGame != appInfo) return;
                await _utilityService.AutoRefreshInstallationPathAsync(appInfo);
                if (_currentGame != appInfo) return;
                await _visualsService.LoadGameLogoAsync(appInfo);
                if (_currentGame != appInfo) return;
                await _environmentService.LoadEnvironmentAsync(appInfo);
                if (_currentGame != appInfo) return;
                // The live status badge follows the selected game and environment.
                Avalonia.Threading.Dispatcher.UIThread.Post(() => _mainWindow.RefreshLiveStatus());
                // Runs only after the whole load chain for this game has finished, so the restored
                // status reflects refreshed data.
                _statusService.RestoreGameStatus(appInfo);
                
                // Persisted only after every step succeeded for this game, so a failed or
                // superseded selection never becomes the remembered last app.
                SaveGameSelection(appInfo);
                // Flag is cleared, then set true only when no newer build started an update,
                // verify-at-start is on, the status is not readyToUpdate, the selected environment
                // is installed, and StartMainAppPatch returns true.
                _hasAutoVerifiedCurrentGame = false;
                // A newer build named by the manifest starts the update; otherwise, with verify-at-launcher-start
                // on, the installed game is verified once for this selection. A newer build left to the user
                // (automatic updates off) is not verified, since verifying against it installs it.
                if (!_statusService.TryStartUpdateForNewerBuild(appInfo) && Models.Patcher.LauncherConfig.VerifyFilesAtLauncherStart
                    && appInfo.CurrentStatus != Models.Patcher.AppStatus.readyToUpdate
                    && _mainWindow.GameEnvironmentService?.CurrentSelectedEnvironment?.IsInstalled == true)
                    _hasAutoVerifiedCurrentGame = _mainWindow.PatchingService?.StartMainAppPatch(false, Models.Downloads.DownloadOperationKind.Verify) == true;

                // Wait for preloading to complete
                await preloadTask;
                // A faulted preload rethrows at the await above and is logged and rethrown by the
                // catch; this check repeats the staleness test because another selection may have
                // begun during the wait.
                if (_currentGame != appInfo) return;

                // Final notifications run last, so favorites, presence and GameSelected
                // subscribers all see a fully loaded selection.
                _mainWindow.AppFavoritesSection?.SetSelectedGame(appInfo);

                _presenceManager?.SetViewingGamePresence(appInfo.App.Id, appInfo.App.Title);

                GameSelected?.Invoke(this, appInfo);

                RetryOutstandingCloudSaveUpload(appInfo);
            }
            catch (Exception ex)
            {
                // The exception is rethrown after logging; AutoSelectGameAsync catches and logs it
                // again, while other callers must handle it themselves.
                App.LogErrorToFile($"GameSelectionService.SelectGameAsync(): Error selecting game '{appInfo.App.Title}' - {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Replay any failed cloud-save upload from a previous close-time
        /// window. No-op when no service is registered or the game isn't
        /// eligible. Fire-and-forget — the app selection shouldn't block on a
        /// cloud round-trip — but registered as in-flight with the service.
        /// </summary>
        private void RetryOutstandingCloudSaveUpload(GameLauncher.Models.App.AppInfo appInfo)
        {
            // Any failure here is logged and swallowed so it never disturbs the selection that
            // called it.
            try
            {
                var cloudSave = App.ServiceProvider?.GetService(typeof(GameLauncher.Services.CloudSaves.ICloudSaveSyncService))
                    as GameLauncher.Services.CloudSaves.ICloudSaveSyncService;
                var app = appInfo?.App;
                if (cloudSave == null || app == null) return;

                // The install path may be null when no environment service exists; IsEligible
                // decides whether that still qualifies.
                var installPath = _mainWindow?.GameEnvironmentService?.MainAppDirectory;
                if (!cloudSave.IsEligible(app, installPath)) return;

                // The task is not awaited here; it is handed to RegisterInFlight instead, so
                // selection continues without waiting on the upload.
                var task = cloudSave.RetryOutstandingUploadAsync(app, installPath);
                cloudSave.RegisterInFlight(task);
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"GameSelectionService.RetryOutstandingCloudSaveUpload(): {ex.Message}");
            }
        }

        public void UpdateSelectedGameStatus()
        {
        }

        private void WireUpServiceEvents()
        {
            _environmentService.EnvironmentLoaded += (sender, environment) => _currentEnvironment = environment;
        }

        /// <summary>
        /// Starts UI resets without waiting for any of them: download progress is hidden, the
        /// downloads page refresh is queued on the UI thread, and the left-panel loading overlay is
        /// hidden from a pool thread with the value 200.
        /// </summary>
        private void HandleUICleanup()
        {
            var isOnNewsDetailView = _mainWindow.RightPanelContainer?.ViewModel?.NewsDetailViewVisible == true;

            _statusService.HideDownloadProgressUI();

            Dispatcher.UIThread.InvokeAsync(() =>
            {
                if (_mainWindow.DownloadsPageContent != null)
                    _mainWindow.DownloadsPageContent.RefreshData();
            });

            Task.Run(async () => await _mainWindow.LauncherUIService.HideLeftPanelLoadingAsync(200));
        }

        private async Task SetupEnvironmentsAsync(GameLauncher.Models.App.AppInfo appInfo)
        {
            // Cleared and refilled so entries from the previously selected game never remain in
            // the shared list.
            _environmentService.Environments.Clear();

            foreach (var environment in appInfo.App.Environments)
            {
                _environmentService.Environments.Add(environment);
            }

            // The loading overlay is hidden before throwing because the exception ends this
            // selection before the later setup steps run.
            if (_environmentService.Environments.Count == 0)
            {
                App.LogErrorToFile($"GameSelectionService: No environments found for game '{appInfo.App.Title}'");
                await _mainWindow.LauncherUIService.HideLeftPanelLoadingAsync(200);
                throw new InvalidOperationException($"No environments found for game '{appInfo.App.Title}'");
            }

            App.LogErrorToFile($"GameSelectionService: Setup {_environmentService.Environments.Count} environments for '{appInfo.App.Title}'");
        }


        private async Task SetupEnvironmentAsync(GameLauncher.Models.App.AppInfo appInfo)
        {
            App.LogErrorToFile($"[AppSelectionService/SETUP_ENV] SetupEnvironmentAsync started for '{appInfo.App.Title}'");
            
            // A non-null Id means an earlier environment choice for this game exists and should be
            // restored.
            var environmentIdToRestore = await _environmentService.RestoreLastEnvironmentAsync(appInfo);

            App.LogErrorToFile($"[AppSelectionService/SETUP_ENV] EnvironmentIdToRestore: {environmentIdToRestore}, Environments count: {_environmentService.Environments.Count}");
            // Attempted-cache-restore signal: true only when
            // RestoreLastEnvironmentAsync returned an Id.
            var userHadCachedSelection = environmentIdToRestore.HasValue;

                App.LogErrorToFile($"[AppSelectionService/SETUP_ENV] LeftPanelContainer null: {_mainWindow.LeftPanelContainer == null}, EnvironmentSelectorControl null: {_mainWindow.LeftPanelContainer?.EnvironmentSelectorControl == null}");
            
            // If the selector control does not exist yet, the environments are not shown for this
            // selection; the condition is only logged and setup continues.
            if (_mainWindow.LeftPanelContainer?.EnvironmentSelectorControl != null)
            {
                App.LogErrorToFile($"[AppSelectionService/SETUP_ENV] Calling PopulateEnvironments with {_environmentService.Environments.Count} environments");
                _mainWindow.LeftPanelContainer.EnvironmentSelectorControl.PopulateEnvironments(
                    _environmentService.Environments,
                    _mainWindow,
                    userHadCachedSelection,
                    appInfo);
                App.LogErrorToFile($"[AppSelectionService/SETUP_ENV] PopulateEnvironments completed");
            }
            else
            {
                App.LogErrorToFile($"GameSelectionService: LeftPanelContainer or EnvironmentSelectorControl not initialized yet for '{appInfo.App.Title}'");
            }
        }

        private void SaveGameSelection(GameLauncher.Models.App.AppInfo appInfo)
        {
            // A game without App data is silently skipped; otherwise the Id is written and the
            // settings are saved immediately.
            if (appInfo?.App == null) return;

            Models.SettingsManager.Settings.LastSelectedAppId = appInfo.App.Id;
            Models.SettingsManager.SaveSettings();
        }


        /// <summary>
        /// Chooses the game to open: the saved LastSelectedAppId if it is still in the library,
        /// otherwise the first game. For example, a saved Id of 42 that is no longer present falls
        /// back to the first entry, and an Id of 0 or less counts as none saved. Errors are logged
        /// and not rethrown.
        /// </summary>
        public async Task AutoSelectGameAsync(GameLauncher.Models.App.Interfaces.IAppLibraryManager gameLibrary)
        {
            try
            {
                if (gameLibrary?.AvailableGames == null || gameLibrary.AvailableGames.Count == 0)
                {
                    App.LogErrorToFile("GameSelectionService.AutoSelectGameAsync(): No games available for auto-selection");
                    return;
                }

                GameLauncher.Models.App.AppInfo? gameToSelect = null;
                long lastSelectedAppId = Models.SettingsManager.Settings.LastSelectedAppId;
                if (lastSelectedAppId > 0)
                {
                    gameToSelect = gameLibrary.AvailableGames.FirstOrDefault(g => g.App.Id == lastSelectedAppId);
                }

                if (gameToSelect == null)
                {
                    gameToSelect = gameLibrary.AvailableGames.FirstOrDefault();
                }

                if (gameToSelect != null)
                {
                    await SelectGameAsync(gameToSelect);
                }
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"GameSelectionService.AutoSelectGameAsync(): Error - {ex.Message}");
            }
        }

        /// <summary>
        /// Preload all game appearance images in parallel with high priority.
        /// </summary>
        private static async Task PreloadAppImagesAsync(GameLauncher.API.Models.AppModel.AppAppearanceSettings settings)
        {
            // Null settings leave the preload as an already completed task.
            if (settings == null) return;

            var tasks = new System.Collections.Generic.List<Task>();

            // Each of the five URLs is preloaded only when it is non-blank; with just a cover and
            // a logo set, WhenAll waits on two tasks, and with none it is skipped entirely.
            if (!string.IsNullOrWhiteSpace(settings.CoverUrl))
                tasks.Add(Models.Utility.PreloadImageHighPriorityAsync(settings.CoverUrl));

            if (!string.IsNullOrWhiteSpace(settings.LogoUrl))
                tasks.Add(Models.Utility.PreloadImageHighPriorityAsync(settings.LogoUrl));

            if (!string.IsNullOrWhiteSpace(settings.IconUrl))
                tasks.Add(Models.Utility.PreloadImageHighPriorityAsync(settings.IconUrl));

            if (!string.IsNullOrWhiteSpace(settings.BannerUrl))
                tasks.Add(Models.Utility.PreloadImageHighPriorityAsync(settings.BannerUrl));

            if (!string.IsNullOrWhiteSpace(settings.BackgroundUrl))
                tasks.Add(Models.Utility.PreloadImageHighPriorityAsync(settings.BackgroundUrl));

            if (tasks.Count > 0)
                await Task.WhenAll(tasks);
        }
    }
}
