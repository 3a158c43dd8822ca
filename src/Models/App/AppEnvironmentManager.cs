using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using GameLauncher.Helpers;
using GameLauncher.Models.Patcher;
using GameLauncher.Models.Downloads;
using GameLauncher.Models.App.Interfaces;
using GameLauncher.ViewModels.UI;
using GameLauncher.Localization;
using GameLauncher.ViewModels;

namespace GameLauncher.Models.App
{
    using App = GameLauncher.App;

    /// <summary>
    /// Handles environment management and operations
    /// </summary>
    public class AppEnvironmentManager : IAppEnvironmentManager
    {
        private MainWindow? _mainWindow;
        private MainWindowViewModel? _viewModel;
        private readonly IAppLibraryManager _gameLibraryManager;
        private readonly IAppUtilityManager _appUtilityManager;
        
        // Public environment properties
        public List<AppEnvironmentDto> Environments { get; set; } = new();
        public AppEnvironmentDto? CurrentSelectedEnvironment { get; set; } = new AppEnvironmentDto
        {
            Id = 0,
            Name = "Production",
            CreatedAt = DateTimeOffset.Now,
            AppId = 0,
            AppBuildId = null,
            NewsId = null,
            IsSystem = true,
            IsHidden = false,
            UpdatedDate = DateTimeOffset.Now
        };
        public bool ShowHiddenEnvironments { get; set; } = false;
        public bool IsSecondaryExecutableSelected { get; set; } = false;
        public string CurrentMainAppExecutable { get; set; } = "MyAppTitle.exe";
        public string MainAppDirectory { get; set; } = "";
        public string MainAppVersionInfoUrl { get; set; } = "URL";

        /// <summary>
        /// Mirror candidates for the primary VersionInfo URL.
        /// Entries derive from the manifest's <c>BuildUrls[]</c> by substituting the trailing file name with
        /// <c>VersionInfo.info</c>, keeping the build path but using each alternative origin.
        /// Holds only <see cref="MainAppVersionInfoUrl"/> when no candidates can be derived.
        /// </summary>
        public IReadOnlyList<string> MainAppVersionInfoUrls { get; set; } = Array.Empty<string>();
        public bool IsFirstTimeLoadEnvironment { get; set; } = false;

        // Event for environment loaded - subscribe in MainWindow
        public event EventHandler<AppEnvironmentDto>? EnvironmentLoaded;

        public AppEnvironmentManager(
            MainWindow mainWindow,
            IAppLibraryManager gameLibraryManager,
            IAppUtilityManager appUtilityManager)
        {
            _mainWindow = mainWindow;
            _gameLibraryManager = gameLibraryManager ?? throw new ArgumentNullException(nameof(gameLibraryManager));
            _appUtilityManager = appUtilityManager ?? throw new ArgumentNullException(nameof(appUtilityManager));
        }

        /// <summary>
        /// Updates the MainWindow reference and ViewModel (needed for lazy initialization scenarios)
        /// </summary>
        public void SetMainWindow(MainWindow mainWindow, MainWindowViewModel viewModel)
        {
            _mainWindow = mainWindow ?? throw new ArgumentNullException(nameof(mainWindow));
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        }

        // Async version for loading environment
        public async Task LoadEnvironmentAsync(AppInfo appInfo)
        {
            Console.WriteLine($"[ENVIRONMENT/LOAD] ========== LoadEnvironmentAsync started ==========");

            if (appInfo == null)
            {
                Console.WriteLine($"[ENVIRONMENT/ERROR] appInfo is null, aborting");
                App.LogErrorToFile("GameEnvironmentManager: Cannot load environment - appInfo is null");
                return;
            }

            Console.WriteLine($"[ENVIRONMENT/INFO] Loading environment for game: {appInfo.App.Title} (ID: {appInfo.App.Id})");
            App.LogErrorToFile($"GameEnvironmentManager: Loading environment for '{appInfo.App.Title}' (App ID: {appInfo.App.Id})");

            // Check if this is the game currently being downloaded
            var isDownloadingThisGame = DownloadStateManager.Instance.CurrentDownloadingGame != null &&
                                       DownloadStateManager.Instance.CurrentDownloadingGame.App.Id == appInfo.App.Id;

            Console.WriteLine($"[ENVIRONMENT/INFO] Is downloading this game: {isDownloadingThisGame}");
            App.LogErrorToFile($"GameEnvironmentManager: isDownloadingThisGame = {isDownloadingThisGame}");

            bool isEnvironmentInstalled = false;
            // While this game is downloading, MainAppDirectory and the installed flag are left
            // unchanged; isEnvironmentInstalled stays false, but it is not written back to the
            // environment in that case.
            if (!isDownloadingThisGame)
            {
                // UpdateMainAppDirectory already uses GetFullInstallPathForEnvironment which checks
                // if the environment has a custom InstallPath (added via "Add Existing")
                UpdateMainAppDirectory(appInfo);
                isEnvironmentInstalled = appInfo.IsValidGameInstallation(MainAppDirectory);

                Console.WriteLine($"[ENVIRONMENT/CHECK] Checking installation at: {MainAppDirectory}");
                Console.WriteLine($"[ENVIRONMENT/CHECK] Installation status: {isEnvironmentInstalled}");

                App.LogErrorToFile($"GameEnvironmentManager: Checking environment '{CurrentSelectedEnvironment?.Name}' at path: {MainAppDirectory}");
                App.LogErrorToFile($"GameEnvironmentManager: Environment installation status: {isEnvironmentInstalled}");

                // If the Production environment has no install path but a previous install is detected, auto-link it
                if (CurrentSelectedEnvironment != null)
                {
                    // Auto-detect previous install for Production when not already linked
                    if (!isEnvironmentInstalled && string.Equals(CurrentSelectedEnvironment.Name, "Production", StringComparison.OrdinalIgnoreCase))
                    {
                        var previous = appInfo.TryFindPreviousInstallation(CurrentSelectedEnvironment);
                        if (!string.IsNullOrEmpty(previous))
                        {
                            App.LogErrorToFile($"GameEnvironmentManager: Auto-detected previous installation at: {previous}");
                            // The order matters: the path is stored first, MainAppDirectory is
                            // then recomputed from it, and the library is saved, so the link
                            // survives a restart.
                            appInfo.SetInstallPathForEnvironment(CurrentSelectedEnvironment, previous);
                            CurrentSelectedEnvironment.IsInstalled = true;
                            CurrentSelectedEnvironment.InstallDate = DateTime.Now;
                            isEnvironmentInstalled = true;
                            UpdateMainAppDirectory(appInfo);
                            _gameLibraryManager.SaveGamesInfo();
                            App.LogErrorToFile($"GameEnvironmentManager: Previous install auto-linked for environment '{CurrentSelectedEnvironment.Name}' at: {previous}");
                        }
                    }

                    // Update ONLY the current environment's IsInstalled property (env-scoped installs)
                    CurrentSelectedEnvironment.IsInstalled = isEnvironmentInstalled;
                    App.LogErrorToFile($"GameEnvironmentManager: Updated environment '{CurrentSelectedEnvironment.Name}' IsInstalled = {isEnvironmentInstalled}");
                }
                App.LogErrorToFile($"GameEnvironmentManager: App overall installation status (any environment): {appInfo.IsInstalledGlobally}");
                // The library's Installed count follows what was just found on disk.
                _gameLibraryManager.UpdateCategoryListsCount();
            }
            else
            {
                App.LogErrorToFile($"GameEnvironmentManager: Skipping mainAppDirectory update - download in progress for this game");
            }

            // The version under PLAY follows the selected game, not only an environment change.
            _mainWindow.VersionDisplayService?.UpdateRegionVersionDisplay(MainAppDirectory);
            
            // Check if currentSelectedEnvironment is null before processing
            if (CurrentSelectedEnvironment == null)
            {
                if (_mainWindow?.StatusTextVM != null)
                {
                    _mainWindow.StatusTextVM.StatusText = "No valid environment selected for this app.";
                }
                App.LogErrorToFile($"GameEnvironmentManager: No valid environment selected for '{appInfo.App.Title}'");
                // Hide left panel loading since we're done loading
                await _mainWindow.LauncherUIService.HideLeftPanelLoadingAsync();
                return;
            }

            // The environment is looked up again in the app's own list by Id, because
            // CurrentSelectedEnvironment may be a separate object from the entry that holds
            // AppBuildId and AppBuild.
            var selectedEnvironment = appInfo.App.Environments.FirstOrDefault(e => e.Id == CurrentSelectedEnvironment.Id);

            // While this game is downloading, the version URLs are left alone so the running
            // download keeps the addresses it started with.
            if (!isDownloadingThisGame && selectedEnvironment != null && selectedEnvironment.AppBuildId.HasValue)
            {
                UpdateVersionInfoUrl(appInfo, selectedEnvironment);
            }

            // Initialize executable selection
            InitializeExecutableSelection(appInfo);
            
            // Hide left panel loading
            await _mainWindow.LauncherUIService.HideLeftPanelLoadingAsync();

            // Refresh UI controls

            Console.WriteLine($"[ENVIRONMENT/UI] Refreshing UI controls");
            _mainWindow.TopNavigation?.RefreshSocialMediaVisibility();
            if (_mainWindow.LauncherConfigService != null)
            {
                _mainWindow.TopNavigation?.RefreshNavigationLinks(_mainWindow.LauncherConfigService);
            }
            _mainWindow.LeftPanelContainer?.RefreshAppLinksVisibility();
            Console.WriteLine($"[ENVIRONMENT/UI] TopNavigation null: {_mainWindow.TopNavigation == null}, LeftPanelContainer null: {_mainWindow.LeftPanelContainer == null}");

            // Show right panel loading (before news fetch)
            Console.WriteLine($"[ENVIRONMENT/UI] Showing right panel loading...");
            await _mainWindow.LauncherUIService.ShowRightPanelLoadingAsync();
            
            // Validate that environment has a valid BuildId
            bool hasBuildAvailable = selectedEnvironment?.AppBuildId.HasValue == true;
            
            if (!hasBuildAvailable)
            {
                App.LogErrorToFile($"GameEnvironmentManager: Invalid environment or missing BuildId for '{appInfo.App.Title}' - Environment: {CurrentSelectedEnvironment.Name}, BuildId: {selectedEnvironment?.AppBuildId}, TierLocked: {selectedEnvironment?.IsTierLocked}");

                // Set error status message — dedicated copy when the env is locked by tier.
                if (_mainWindow?.StatusTextVM != null)
                {
                    // A tier-locked environment gets its own hint that includes the required tier
                    // label; any other missing build gets the generic message.
                    _mainWindow.StatusTextVM.StatusText = selectedEnvironment?.IsTierLocked == true
                        ? string.Format(DesktopLocalization.Get(DesktopLocalizationID.Desktop_PlayButton_TierLockedHint), selectedEnvironment.RequiredTierLabel)
                        : DesktopLocalization.Get(DesktopLocalizationID.Desktop_MainUI_NoValidBuild);
                }
            }
            
            // Fetch news asynchronously with proper loading panel coordination
            Console.WriteLine($"[ENVIRONMENT/NEWS] ========== Starting news fetch ==========");
            App.LogErrorToFile($"GameEnvironmentManager: Starting news fetch for '{appInfo.App.Title}' in environment '{CurrentSelectedEnvironment.Name}'");
            
            // A news failure is logged and swallowed, so the right panel spinner is still hidden
            // and EnvironmentLoaded still fires.
            try
            {
                if (_mainWindow._newsService != null)
                {
                    Console.WriteLine($"[ENVIRONMENT/NEWS] NewsService is available, fetching news...");
                    App.LogErrorToFile($"GameEnvironmentManager: NewsService available, calling FetchNewsAsync");
                    var newsContent = await _mainWindow._newsService.FetchNewsAsync(appInfo, CurrentSelectedEnvironment, DesktopLocalization.CurrentLanguage);
                    Console.WriteLine($"[ENVIRONMENT/NEWS] News fetch completed - Content is null: {newsContent == null}");
                    App.LogErrorToFile($"GameEnvironmentManager: News fetch completed - Content is null: {newsContent == null}");
                    
                    // NewsContent response populates main news and sub news,
                    // which are loaded by the NewsSlideshowViewModel event handler.
                    if (newsContent != null)
                    {
                        Console.WriteLine($"[ENVIRONMENT/NEWS] News content received - Main news count: {newsContent.News?.Count ?? 0}, Sub news count: {newsContent.SubNews?.Count ?? 0}");
                        App.LogErrorToFile($"GameEnvironmentManager: News content received - Main news: {newsContent.News?.Count ?? 0}, Sub news: {newsContent.SubNews?.Count ?? 0}");
                        App.LogErrorToFile($"GameEnvironmentManager: News will be loaded by NewsSlideshowViewModel event handler");
                    }
                    else
                    {
                        Console.WriteLine($"[ENVIRONMENT/NEWS] No news content received - clearing old news");
                        App.LogErrorToFile($"GameEnvironmentManager: No news content received from FetchNewsAsync - clearing old news");
                        
                        // Clear the news since no news is available
                        await Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            _mainWindow.NewsSlideshow?.ViewModel?.ClearNews();
                            _mainWindow.AlertNotification?.ViewModel?.ClearAlerts();
                            _mainWindow.NavBarNewsAlert?.ViewModel?.ClearAlerts();
                            if(_mainWindow.NewsUIService != null)
                            {
                                _mainWindow.NewsUIService.ClearAllSubNews();
                            }
                            else
                            {
                                // Fallback if NewsUIService is not available
                                _mainWindow.Content_Inferior?.Children.Clear();
                                _mainWindow.PinnedSubNewsContent?.Children.Clear();
                            }
                            if (_mainWindow.LeftPanelVM != null)
                            {
                                _mainWindow.LeftPanelVM.RegionVersionTextVisible = false;
                            }
                        });
                    }
                }
                else
                {
                    Console.WriteLine($"[ENVIRONMENT/NEWS] ERROR: NewsService is null!");
                    App.LogErrorToFile($"GameEnvironmentManager: ERROR - NewsService is null, cannot fetch news");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[ENVIRONMENT/NEWS] ERROR during news fetch: {ex.Message}");
                App.LogErrorToFile($"GameEnvironmentManager: ERROR during news fetch: {ex.Message}");
                App.LogErrorToFile($"GameEnvironmentManager: Stack trace: {ex.StackTrace}");
            }
            
            Console.WriteLine($"[ENVIRONMENT/NEWS] ========== News fetch completed ==========");

            // Hide right panel loading after news is loaded
            Console.WriteLine($"[ENVIRONMENT/UI] Hiding right panel loading...");
            await _mainWindow.LauncherUIService.HideRightPanelLoadingAsync();
            
            // Environment loaded successfully - fire event for deferred operations
            Console.WriteLine($"[ENVIRONMENT/EVENT] Firing EnvironmentLoaded event");
            // This fires whether or not a build is available, and after both loading panels have
            // been handled.
            EnvironmentLoaded?.Invoke(this, CurrentSelectedEnvironment);
            
            if (hasBuildAvailable)
            {
                Console.WriteLine($"[ENVIRONMENT/SUCCESS] ========== Environment loaded successfully for '{appInfo.App.Title}' with build available ==========");
                App.LogErrorToFile($"GameEnvironmentManager: Environment loaded successfully for '{appInfo.App.Title}' with build available");
            }
            else
            {
                Console.WriteLine($"[ENVIRONMENT/SUCCESS] ========== Environment loaded for '{appInfo.App.Title}' but no build available ==========");
                App.LogErrorToFile($"GameEnvironmentManager: Environment loaded for '{appInfo.App.Title}' but no build available");
            }
        }


        /// <summary>
        /// Restores the last selected environment for an app
        /// </summary>
        public async Task<long?> RestoreLastEnvironmentAsync(AppInfo appInfo)
        {
            if (appInfo == null)
            {
                return null;
            }

            long? environmentIdToRestore = null;

            // A saved id is used only if it still exists in Environments; otherwise selection
            // falls back to Production.
            if (SettingsManager.Settings.LastSelectedEnvironmentPerApp.TryGetValue(appInfo.App.Id, out var savedEnvironmentId))
            {
                if (Environments.Any(e => e.Id == savedEnvironmentId))
                {
                    environmentIdToRestore = savedEnvironmentId;
                    App.LogErrorToFile($"GameEnvironmentManager: Restoring saved environment ID {environmentIdToRestore} for app '{appInfo.App.Title}'");
                }
                else
                {
                    App.LogErrorToFile($"GameEnvironmentManager: Saved environment ID {savedEnvironmentId} not found in app '{appInfo.App.Title}', will default to Production");
                }
            }

            if (environmentIdToRestore.HasValue)
            {
                var selectedEnv = Environments.FirstOrDefault(e => e.Id == environmentIdToRestore.Value);
                if (selectedEnv != null)
                {
                    CurrentSelectedEnvironment = selectedEnv;
                    Console.WriteLine($"[ENVIRONMENT/RESTORE] Restored environment: {selectedEnv.DisplayName} (ID: {selectedEnv.Id})");
                    App.LogErrorToFile($"GameEnvironmentManager: Set CurrentSelectedEnvironment to '{selectedEnv.DisplayName}' (ID: {selectedEnv.Id})");
                }
                else
                {
                    CurrentSelectedEnvironment = null;
                    Console.WriteLine($"[ENVIRONMENT/ERROR] Environment ID exists but environment not found");
                }
            }
            else
            {
                // Default to Production
                var selectedEnv = Environments.FirstOrDefault(e => e.Name.Equals("Production", StringComparison.OrdinalIgnoreCase))
                                  ?? Environments.FirstOrDefault();
                CurrentSelectedEnvironment = selectedEnv;

                Console.WriteLine($"[ENVIRONMENT/DEFAULT] No saved environment, defaulting to: {selectedEnv?.DisplayName ?? "NULL"}");
                App.LogErrorToFile($"GameEnvironmentManager: No saved environment for app '{appInfo.App.Title}', defaulting to {selectedEnv?.DisplayName ?? "NULL"}");
            }

            // Returns the restored id, or null when the default was chosen, so callers can tell
            // the two cases apart.
            return await Task.FromResult(environmentIdToRestore);
        }

        /// <summary>
        /// Updates the MainAppDirectory based on environment AND game installation status
        /// </summary>
        public void UpdateMainAppDirectory(AppInfo appInfo)
        {
            // With no app or no selection, MainAppDirectory keeps its previous value.
            if (appInfo == null || CurrentSelectedEnvironment == null) return;

            // Get the game's installation path for this environment
            // This already checks if environment has custom InstallPath (for "Add Existing" installations)
            var newPath = appInfo.GetFullInstallPathForEnvironment(CurrentSelectedEnvironment);

            MainAppDirectory = newPath;

            App.LogErrorToFile($"[AppEnvironmentManager] Updated mainAppDirectory to: {MainAppDirectory}");
            App.LogErrorToFile($"[AppEnvironmentManager] - Environment: {CurrentSelectedEnvironment.Name}");
            App.LogErrorToFile($"[AppEnvironmentManager] - Environment has custom path: {!string.IsNullOrEmpty(CurrentSelectedEnvironment.InstallPath)}");
        }

        /// <summary>
        /// Updates version info URL based on environment
        /// </summary>
        public void UpdateVersionInfoUrl(AppInfo appInfo, AppEnvironmentDto selectedEnvironment)
        {
            if (appInfo == null || selectedEnvironment == null)
                return;

            var appId = appInfo.App.Id;
            var userId = appInfo.App.UserId;
            var buildId = selectedEnvironment.AppBuildId;

            // The primary URL is built from the user, app and build ids. buildId is nullable, so a
            // null value would leave an empty segment; LoadEnvironmentAsync only calls this when
            // AppBuildId has a value.
            MainAppVersionInfoUrl = $"{LauncherConfig.USERS_HOST_URL}{userId}/Apps/{appId}/Builds/{buildId}/VersionInfo.info";

            // Treat VersionInfo.info as another CDN file and generate mirror candidates by swapping
            // the BuildUrls host. They must be regenerated whenever the selected environment changes.
            var buildUrls = selectedEnvironment.AppBuild?.BuildUrls;

            Console.WriteLine($"[UpdateVersionInfoUrl] BuildUrls from manifest: {(buildUrls == null ? "NULL" : $"Count={buildUrls.Count}")}");

            // This must run after MainAppVersionInfoUrl is set above, because it is the fallback
            // when no mirror candidate can be built.
            MainAppVersionInfoUrls = BuildVersionInfoUrls(MainAppVersionInfoUrl, buildUrls);

            // Warm up the shared mirror cache from the same manifest BuildUrls.
            CdnMirrorHelper.UpdateFromBuildUrls(buildUrls);

            App.LogErrorToFile($"GameEnvironmentManager: Updated MAINAPP_VERSIONINFO_URL to: {MainAppVersionInfoUrl} ({MainAppVersionInfoUrls.Count} candidate(s))");
        }

        /// <summary>
        /// Builds a candidate list of VersionInfo URLs by replacing the trailing file name of each
        /// manifest <c>BuildUrls[]</c> entry with <c>VersionInfo.info</c>. Preserves the original build
        /// path (e.g. <c>/Users/35/Apps/17/Builds/23/</c>) while swapping the CDN origin.
        /// Falls back to the single primary URL when no BuildUrls are available.
        /// </summary>
        private static IReadOnlyList<string> BuildVersionInfoUrls(string primaryVersionInfoUrl, List<string>? buildUrls)
        {
            // A null or empty BuildUrls list gives a one-element list holding the primary URL
            // rather than an empty list.
            if (buildUrls == null || buildUrls.Count == 0)
            {
                Console.WriteLine($"[BuildVersionInfoUrls] No BuildUrls in manifest — falling back to single primary URL: {primaryVersionInfoUrl}");
                return new[] { primaryVersionInfoUrl };
            }

            Console.WriteLine($"[BuildVersionInfoUrls] Received {buildUrls.Count} BuildUrls from manifest:");
            for (int i = 0; i < buildUrls.Count; i++)
                Console.WriteLine($"[BuildVersionInfoUrls]   BuildUrl[{i}]: {buildUrls[i]}");

            var candidates = new List<string>(buildUrls.Count);
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var buildUrl in buildUrls)
            {
                if (string.IsNullOrEmpty(buildUrl)) continue;

                // The slash search works on the full URL, so a build URL with no path still yields
                // a candidate at its origin root; a string whose only slash is at index 0, or with
                // no slash at all, is skipped because there is no origin to keep.
                var lastSlash = buildUrl.LastIndexOf('/');
                if (lastSlash <= 0) continue;

                // Keeps everything up to and including the last slash. For example
                // ".../Builds/23/game.zip" becomes ".../Builds/23/VersionInfo.info", so each
                // mirror keeps its own origin and build path.
                var candidate = buildUrl.Substring(0, lastSlash + 1) + "VersionInfo.info";

                // Several build files in the same folder on the same origin map to one candidate;
                // the set ignores case, so URLs that differ only in letter case are treated as one
                // entry, and the first one seen keeps its position.
                if (seen.Add(candidate))
                    candidates.Add(candidate);
            }

            Console.WriteLine($"[BuildVersionInfoUrls] Generated {candidates.Count} VersionInfo candidate URL(s):");
            for (int i = 0; i < candidates.Count; i++)
                Console.WriteLine($"[BuildVersionInfoUrls]   Candidate[{i}]: {candidates[i]}");

            // If every entry was empty or had no usable slash, the list would be empty; the
            // primary URL is returned instead, so callers always get at least one URL.
            return candidates.Count > 0 ? (IReadOnlyList<string>)candidates : new[] { primaryVersionInfoUrl };
        }

        /// <summary>
        /// Initializes executable selection and game name buttons
        /// </summary>
        public void InitializeExecutableSelection(AppInfo appInfo, bool isInitialSetup = true)
        {
            if (appInfo == null)
                return;

            // Get platform settings from the CURRENT selected environment, not from app.json
            var platformSettings = appInfo.GetPlatformSettings(CurrentSelectedEnvironment);

            // Respect pre-toggled state if user picked Secondary before environment load finished
            if (IsSecondaryExecutableSelected && platformSettings.EnableSecondaryExecutable)
            {
                CurrentMainAppExecutable = platformSettings.SecondaryExecutableName;
            }
            else
            {
                // Set default values from environment platform settings
                CurrentMainAppExecutable = platformSettings.ExecutableName;
                IsSecondaryExecutableSelected = false;
            }

            // Update UI controls on UI thread
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                var playButton = _mainWindow?.PlayButtonVM;
                if (playButton != null)
                {
                    // Set the display mode based on app settings only once to avoid resetting it
                    if (isInitialSetup)
                    {
                        playButton.DisplayMode = platformSettings.EnableSecondaryExecutable
                            ? (PlayButtonDisplayMode)platformSettings.SecondaryExecutableDisplayMode
                            : PlayButtonDisplayMode.SinglePlayButton;
                    }

                    // Update executable abbreviations in PlayButton and TopNavigation
                    playButton.PrimaryExecutableAbbreviation = platformSettings.AbbreviatedName;
                    playButton.SecondaryExecutableAbbreviation = platformSettings.SecondaryAbbreviatedName;

                    // Update executable display names from environment settings (with fallback to abbreviated names if not set)
                    playButton.PrimaryExecutableDisplayName = platformSettings.DisplayName;
                    playButton.SecondaryExecutableDisplayName = platformSettings.SecondaryDisplayName;
                    playButton.IsSecondaryExecutableSelected = IsSecondaryExecutableSelected;

                    // Update game name button texts from environment settings
                    var primaryDisplayName = !string.IsNullOrWhiteSpace(platformSettings.DisplayName) ? platformSettings.DisplayName : platformSettings.AbbreviatedName;
                    var secondaryDisplayName = !string.IsNullOrWhiteSpace(platformSettings.SecondaryDisplayName) ? platformSettings.SecondaryDisplayName : platformSettings.SecondaryAbbreviatedName;
                    playButton.PlayPrimaryButtonText = primaryDisplayName;
                    playButton.PlaySecondaryButtonText = secondaryDisplayName;

                    // Update selected executable
                    if (IsSecondaryExecutableSelected)
                    {
                        playButton.SelectedExecutableAbbreviation = platformSettings.SecondaryAbbreviatedName;
                    }
                    else
                    {
                        playButton.SelectedExecutableAbbreviation = platformSettings.AbbreviatedName;
                    }
                }
            });

            App.LogErrorToFile($"GameEnvironmentManager: Initialized executable selection for '{appInfo.App.Title}'");
        }




        public async Task ChangeEnvironmentAsync(int index)
        {
            // Ensure index is valid
            if (index < 0 || index >= Environments.Count)
            {
                index = 0; // Default to first environment if index is invalid
            }

            // Store the selected environment
            var newEnvironment = Environments[index];

            App.LogErrorToFile($"GameEnvironmentManager: ChangeEnvironmentAsync called - Index: {index}, Environment: '{newEnvironment.DisplayName}' (ID: {newEnvironment.Id}), IsFirstTime: {IsFirstTimeLoadEnvironment}");

            // If initial env loading flag not enabled yet, then it's the first time setup environment automatically
            if (!IsFirstTimeLoadEnvironment)
            {
                // Check if this is actually the same environment that was already loaded
                if (CurrentSelectedEnvironment != null && CurrentSelectedEnvironment.Id == newEnvironment.Id)
                {
                    App.LogErrorToFile($"GameEnvironmentManager: Skipping initial automatic environment setup for '{newEnvironment.DisplayName}'");
                    IsFirstTimeLoadEnvironment = true;
                    return;
                }
                
                // Mark that this is no longer the first load since user is manually changing environment
                App.LogErrorToFile($"GameEnvironmentManager: User manually changing environment on first load from '{CurrentSelectedEnvironment?.DisplayName}' to '{newEnvironment.DisplayName}'");
                IsFirstTimeLoadEnvironment = true;
            }
            else
            {
                // Check if user is trying to select the same environment
                if (CurrentSelectedEnvironment != null && CurrentSelectedEnvironment.Id == newEnvironment.Id)
                {
                    App.LogErrorToFile($"GameEnvironmentManager: Environment '{newEnvironment.DisplayName}' already selected, no change needed");
                    return;
                }
                
                App.LogErrorToFile($"GameEnvironmentManager: User changing environment from '{CurrentSelectedEnvironment?.DisplayName}' to '{newEnvironment.DisplayName}'");
            }

            // Cancel any ongoing download before switching environments
            if (_gameLibraryManager.CurrentApp != null)
            {
                // Check for an active download in DownloadStateManager
                if (DownloadStateManager.Instance?.HasActiveDownload() == true)
                {
                    // Use the game having a download
                    var downloadingGame = DownloadStateManager.Instance.CurrentDownloadingGame;

                    App.LogErrorToFile($"[EnvironmentChange/DOWNLOAD] Has active download: TRUE");
                    App.LogErrorToFile($"[EnvironmentChange/DOWNLOAD] CurrentDownloadingGame is null: {downloadingGame == null}");
                    if (downloadingGame != null)
                    {
                        App.LogErrorToFile($"[EnvironmentChange/DOWNLOAD] Downloading game: '{downloadingGame.App.Title}' (ID: {downloadingGame.App.Id})");
                        App.LogErrorToFile($"[EnvironmentChange/DOWNLOAD] Current game: '{_gameLibraryManager.CurrentApp.App.Title}' (ID: {_gameLibraryManager.CurrentApp.App.Id})");
                        App.LogErrorToFile($"[EnvironmentChange/DOWNLOAD] IDs match: {downloadingGame.App.Id == _gameLibraryManager.CurrentApp.App.Id}");
                    }

                    // Cancel download regardless of game mismatch - we're switching environments
                    App.LogErrorToFile($"[EnvironmentChange/DOWNLOAD] Cancelling active download before environment change");

                    try
                    {
                        await DownloadStateManager.Instance.CancelCurrentDownloadAsync();
                        App.LogErrorToFile($"GameEnvironmentManager: Download cancelled successfully");

                        // Clear the downloading game state
                        DownloadStateManager.Instance.CurrentDownloadingGame = null;

                        // Update UI to reflect cancelled download
                        await Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            // Clear download indicators in top navigation
                            if (_mainWindow?.TopNavigation != null)
                            {
                                _mainWindow.TopNavigation.UpdateDownloadBadge(false);
                            }

                            // Clear progress bar
                            if (_mainWindow?.ProgressIndicatorVM != null)
                            {
                                _mainWindow.ProgressIndicatorVM.OverallProgressBarValue = 0;
                                _mainWindow.ProgressIndicatorVM.OverallProgressBarVisible = false;
                            }

                            App.LogErrorToFile($"GameEnvironmentManager: Download UI cleaned up");
                        });
                    }
                    catch (Exception cancelEx)
                    {
                        App.LogErrorToFile($"GameEnvironmentManager: Error cancelling download: {cancelEx.Message}");
                    }
                }
                else
                {
                    App.LogErrorToFile($"GameEnvironmentManager: No active download to cancel");
                }
            }

            // Set new environment
            CurrentSelectedEnvironment = newEnvironment;

            // Immediately set play button to "checking" state to prevent showing "play-"
            if (_mainWindow?.GameStatusManager != null)
            {
                _mainWindow.GameStatusManager.ResetPlayButtonToChecking();
            }

            // Save the selected environment for this app
            if (_gameLibraryManager.CurrentApp != null)
            {
                // The choice is saved per app id, and RestoreLastEnvironmentAsync reads it back
                // from there.
                SettingsManager.Settings.LastSelectedEnvironmentPerApp[_gameLibraryManager.CurrentApp.App.Id] = newEnvironment.Id;

                App.LogErrorToFile($"GameEnvironmentManager: Saving environment '{newEnvironment.DisplayName}' (ID: {newEnvironment.Id}) for app '{_gameLibraryManager.CurrentApp.App.Title}' (ID: {_gameLibraryManager.CurrentApp.App.Id})");
                SettingsManager.SaveSettings();
            }
            else
            {
                App.LogErrorToFile($"GameEnvironmentManager: Cannot save environment - CurrentApp is null");
            }

            // Refresh manifests with GET ?environmentId={id}.
            // Bypass throttling: user explicitly changed environment, always fetch fresh builds.
            if (_gameLibraryManager.CurrentApp != null)
            {
                // Builds are refreshed before the executable settings and the load, so that
                // AppBuildId and the platform settings come from the new environment.
                await _appUtilityManager.RefreshAppBuildsFromServerAsync(_gameLibraryManager.CurrentApp);

                // Update executable selection
                InitializeExecutableSelection(_gameLibraryManager.CurrentApp, false);
            }

            // Update mainAppDirectory based on new environment
            if (_gameLibraryManager.CurrentApp != null)
            {
                var newPath = _gameLibraryManager.CurrentApp.GetFullInstallPathForEnvironment(CurrentSelectedEnvironment);
                MainAppDirectory = newPath;
                
                // Update region version display based on new environment
                if (_mainWindow.VersionDisplayService != null)
                {
                    _mainWindow.VersionDisplayService.UpdateRegionVersionDisplay(MainAppDirectory);
                }
                
                // Check if ONLY this specific environment is installed (not any environment)
                var isEnvironmentInstalled = _gameLibraryManager.CurrentApp.IsValidGameInstallation(MainAppDirectory);
                
                App.LogErrorToFile($"GameEnvironmentManager: Checking environment '{CurrentSelectedEnvironment.Name}' at path: {MainAppDirectory}");
                App.LogErrorToFile($"GameEnvironmentManager: Environment installation status: {isEnvironmentInstalled}");
                
                // Show loading panels immediately
                App.LogErrorToFile($"GameEnvironmentManager: Starting environment change - Showing loading panels");
                
                // Show loading panels on UI thread
                await Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    if(_mainWindow.LauncherUIService != null)
                    {
                        await _mainWindow.LauncherUIService.ShowRightPanelLoadingAsync();
                    }
                });
                
                // Load the environment and update UI
                await LoadEnvironmentAsync(_gameLibraryManager.CurrentApp);
                
                // After environment is loaded, force a game status update to ensure play button is correctly displayed
                try
                {
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        App.LogErrorToFile($"GameEnvironmentManager: Forcing game status update after environment change");

                        // Clear 'failed' state when switching environments (corrupted install from previous env shouldn't persist)
                        if (_gameLibraryManager.CurrentApp != null &&
                            _gameLibraryManager.CurrentApp.CurrentStatus == AppStatus.failed)
                        {
                            App.LogErrorToFile($"GameEnvironmentManager: Clearing failed state before checking new environment");
                            _gameLibraryManager.CurrentApp.StatusText = "";
                            _gameLibraryManager.CurrentApp.CurrentStatus = AppStatus.play;
                        }

                        // Clear transient flags from old environment state (download/verify/update from old env)
                        if (_gameLibraryManager.CurrentApp != null)
                        {
                            // These flags are cleared after the load so that download, verify or
                            // update state from the old environment does not hold the play button.
                            _gameLibraryManager.CurrentApp.IsDownloading = false;
                            _gameLibraryManager.CurrentApp.IsVerifying = false;
                            _gameLibraryManager.CurrentApp.HasUpdateAvailable = false;
                            App.LogErrorToFile($"GameEnvironmentManager: Cleared IsDownloading/IsVerifying/HasUpdateAvailable flags for fresh evaluation");
                        }

                        if (_mainWindow.GameStatusManager != null)
                        {
                            _mainWindow.GameStatusManager.UpdateGameStatus();
                            App.LogErrorToFile($"GameEnvironmentManager: GameStatusManager.UpdateGameStatus() called - IsInstalledGlobally: {_gameLibraryManager.CurrentApp.IsInstalledGlobally}");
                            _mainWindow.GameStatusManager.TryStartUpdateForNewerBuild(_gameLibraryManager.CurrentApp);
                        }
                        else
                        {
                            App.LogErrorToFile($"GameEnvironmentManager: WARNING - GameStatusManager is NULL, cannot update status");
                        }

                        App.LogErrorToFile($"GameEnvironmentManager: Environment change completed successfully");
                    });
                }
                catch (Exception ex)
                {
            
                    App.LogErrorToFile($"GameEnvironmentManager: Error updating status after environment change: {ex.Message}");
                }
            }
        }



        /// <summary>
        /// Updates selected executable based on toggle state
        /// </summary>
        public void UpdateSelectedExecutable(bool useSecondary)
        {
            if (_gameLibraryManager.CurrentApp == null)
                return;

            // Get platform settings from the CURRENT selected environment, not from app.json
            var platformSettings = _gameLibraryManager.CurrentApp.GetPlatformSettings(CurrentSelectedEnvironment!);
            IsSecondaryExecutableSelected = useSecondary;

            // Set executable based on toggle state
            if (useSecondary && platformSettings.EnableSecondaryExecutable)
            {
                CurrentMainAppExecutable = platformSettings.SecondaryExecutableName;
            }
            else
            {
                CurrentMainAppExecutable = platformSettings.ExecutableName;
                IsSecondaryExecutableSelected = false;
            }

            // Update UI
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                if (_mainWindow?.PlayButtonVM != null)
                {
                    _mainWindow.PlayButtonVM.IsSecondaryExecutableSelected = IsSecondaryExecutableSelected;
                    
                    // Update the selected executable abbreviation based on toggle state
                    if (IsSecondaryExecutableSelected)
                    {
                        _mainWindow.PlayButtonVM.SelectedExecutableAbbreviation = platformSettings.SecondaryAbbreviatedName;
                    }
                    else
                    {
                        _mainWindow.PlayButtonVM.SelectedExecutableAbbreviation = platformSettings.AbbreviatedName;
                    }
                }
            });

            App.LogErrorToFile($"GameEnvironmentManager: Updated executable selection - Using {(useSecondary ? "Secondary" : "Primary")}: {CurrentMainAppExecutable}");
        }
    }

}
