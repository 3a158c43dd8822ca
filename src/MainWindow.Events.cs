using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using GameLauncher.Localization;
using GameLauncher.Services;
using GameLauncher.Services.CloudSaves;
using GameLauncher.Services.Navigation;
using GameLauncher.Services.Patching;
using GameLauncher.Services.UI;
using GameLauncher.Services.Tiers;
using GameLauncher.Services.Analytics;
using GameLauncher.Views;
using GameLauncher.Views.App;
using GameLauncher.Views.Downloads;
using GameLauncher.Views.News;
using GameLauncher.Views.Navigation;
using GameLauncher.Views.UI;
using GameLauncher.Models;
using GameLauncher.Models.Patcher;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Models.App;
using GameLauncher.Models.Window;
using GameLauncher.Models.News;
using GameLauncher.ViewModels;
using GameLauncher.ViewModels.News;
using Avalonia.Layout;
using Avalonia;
using Microsoft.Extensions.DependencyInjection;
using Sentry;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace GameLauncher
{
    /// <summary>
    /// Main desktop window of the launcher.
    /// Event handling only - delegates business logic to managers.
    /// </summary>
    public partial class MainWindow : Window, ILocalizable
    {
        #region Initialization

        private void InitializeManagers()
        {
            // A failure here is only logged. The window goes on loading without the theme or news
            // managers.
            try
            {
                ThemeManager.Initialize(this);
                NewsManager.Instance.Initialize(this);
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"MainWindow.InitializeManagers(): Failed to initialize managers - {ex.Message}");
            }
        }

        private void InitializeControls()
        {
            LeftPanelContainer?.SetMainWindow(this);
            // The bottom action bar is taken out of the left panel and rehosted in this window's
            // own container. It is added only when both it and the container exist.
            var bottomActionBar = LeftPanelContainer?.DetachBottomActionBar();
            if (bottomActionBar != null && BottomActionBarContainer != null)
            {
                BottomActionBarContainer.Children.Add(bottomActionBar);
            }
        }

        /// <summary>
        /// Applies the saved resolution setting when the window finishes loading.
        /// Also validates the resolution against the system's actual capabilities.
        /// </summary>
        private void ApplySavedResolution()
        {
            try
            {
                // Apply and validate saved resolution against system capabilities
                WindowResolution.ApplySavedResolutionWithValidation();
                App.LogErrorToFile("[MainWindow] Applied and validated saved resolution");
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[MainWindow] ApplySavedResolution error: {ex.Message}");
            }
        }

        private void SetupWindowEventHandlers()
        {
            Opened += OnWindowOpened;
            Closing += OnWindowClosing;
            Closed += OnWindowClosed;

            // Listen for screen configuration changes to revalidate resolution
            SetupScreenChangeDetection();

            SetupTopNavigationEvents();
            SetupRefreshButtonEvents();
        }

        public void RefreshLocalization()
        {
            try
            {
                App.LogErrorToFile("[MainWindow] RefreshLocalization - updating UI elements");

                // Update FlowDirection for RTL support
                FlowDirection = DesktopLocalization.CurrentFlowDirection;
                App.LogErrorToFile($"[MainWindow] FlowDirection set to: {FlowDirection}");

                TopNavigation?.RefreshLocalization();
                SearchBar?.RefreshLocalization();
                LeftPanelContainer?.RefreshLocalization();
                GameLibraryContent?.RefreshLocalization();
                AppFavoritesSection?.RefreshLocalization();
                DownloadsPageContent?.RefreshLocalization();
                if (LeftPanelContainer?.EnvironmentSelectorControl != null)
                {
                    LeftPanelContainer.EnvironmentSelectorControl.RefreshLocalization();
                }

                LibraryControl?.RefreshLocalization();

                // Refresh play button text based on current app status
                if (GameStatusManager != null)
                {
                    GameStatusManager.RefreshPlayButtonLanguage();
                }

                // Refresh update button if visible
                if (TopNavigation?.CompactUpdateButton != null)
                {
                    TopNavigation.CompactUpdateButton.RefreshLocalization();
                }

                // Refresh ViewModel properties if present
                if (ViewModel != null && ViewModel.HasNoAppsAssigned)
                {
                    ViewModel.NoAppsAssignedTitle = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_NoAppsAssignedTitle);
                    ViewModel.NoAppsAssignedMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_NoAppsAssignedMessage);
                }

                // Refresh connection error ViewModel properties if present
                if (ViewModel != null && ViewModel.HasConnectionError)
                {
                    ViewModel.ConnectionErrorTitle = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_ConnectionErrorTitle);
                    ViewModel.ConnectionErrorMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_ConnectionErrorMessage);
                    ViewModel.ConnectionErrorRetryButton = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_ConnectionErrorRetryButton);
                }

                // Refresh AppSettingsDropDown control
                LeftPanelContainer?.AppSettingsDropdownControl?.RefreshLocalization();

                // Top bar settings button
                TopAppSettingsButton?.RefreshLocalization();

                App.LogErrorToFile("[MainWindow] RefreshLocalization completed");
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[MainWindow] Error in RefreshLocalization: {ex.Message}");
            }
        }

        /// <summary>
        /// Subscribes to Screen.Changed to detect display configuration changes.
        /// Revalidates the preferred resolution against the system's capabilities and reapplies
        /// it so the window stays matched to its startup/settings resolution after the user
        /// adds, removes, or reconfigures a monitor.
        /// </summary>
        private void SetupScreenChangeDetection()
        {
            try
            {
                // Screens may be null at this point. In that case screen changes are not tracked
                // for the lifetime of this window.
                if (Screens != null)
                {
                    Screens.Changed += OnScreenConfigurationChanged;
                    App.LogErrorToFile("[MainWindow] Screen change detection enabled");
                }
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[MainWindow] Error setting up screen change detection: {ex.Message}");
            }
        }

        /// <summary>
        /// Handles screen configuration changes by revalidating and reapplying the current
        /// resolution. This keeps the window matched to its preferred resolution even if the
        /// display configuration was reorganized while the launcher is in use.
        /// </summary>
        private void OnScreenConfigurationChanged(object sender, EventArgs e)
        {
            try
            {
                App.LogErrorToFile("[MainWindow] Screen configuration changed - revalidating and reapplying resolution");

                // This reads the index from settings, which is the resolution the window should
                // keep across monitor changes.
                int currentResolutionIndex = SettingsManager.Settings.CurrentResolution;

                // Validate the current resolution against the new screen configuration
                int correctedIndex = WindowResolution.ValidateAndCorrectResolution(currentResolutionIndex, true);

                // Reapply the resolution (this will update size, position, and refresh dropdown)
                WindowResolution.SetResolutionByIndex(correctedIndex, true);

                if (correctedIndex != currentResolutionIndex)
                {
                    App.LogErrorToFile($"[MainWindow] Resolution auto-corrected from index {currentResolutionIndex} to {correctedIndex} due to screen change");
                }
                else
                {
                    App.LogErrorToFile($"[MainWindow] Resolution {correctedIndex} reapplied and window re-centered after screen change");
                }
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[MainWindow] Error handling screen configuration change: {ex.Message}");
            }
        }

        private void SetupTopNavigationEvents()
        {
            if (TopNavigation != null)
            {
                TopNavigation.SetMainWindow(this);
                TopNavigation.MinimizeClicked += OnMinimizeClicked;
                TopNavigation.CloseClicked += OnCloseClicked;
                TopNavigation.WindowStateClicked += OnWindowStateClicked;
                TopNavigation.TopsideMouseDown += OnTopsideMouseDown;
                TopNavigation.DownloadsButtonClicked += OnDownloadsButtonClicked;
                TopNavigation.HomeClicked += OnHomeClicked;
                TopNavigation.MyAccountClicked += OnMyAccountClicked;
            }
        }

        private void SetupRefreshButtonEvents()
        {
            if (RefreshButton != null)
            {
                RefreshButton.RefreshClicked += Button_RefreshAll_Click;
            }

            if (ConnectionErrorRetryButton != null)
            {
                ConnectionErrorRetryButton.Click += (s, args) =>
                {
                    AnalyticsService.TrackUiClick("action-launcher", "retry-connection", "Retry Connection");
                    Button_RefreshAll_Click(s!, args);
                };
            }

            if (OpenDiagnosticsButton != null)
            {
                OpenDiagnosticsButton.Click += (_, _) =>
                {
                    AnalyticsService.TrackUiClick("action-launcher", "run-diagnostics", "Open Diagnostics (Connection Error)");
                    OpenDiagnosticsWindow();
                };
            }
        }

        public void OpenDiagnosticsWindow()
        {
            // The dialog matches this window's size and ViewBox dimensions, so its scaled content
            // lines up with the current resolution.
            var diagnosticsWindow = new DiagnosticsWindow
            {

                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Height = Bounds.Height,
                Width = Bounds.Width,

            };

            if (diagnosticsWindow.ViewBox != null && ViewBox != null)
            {

                diagnosticsWindow.ViewBox.Width = ViewBox.Width;
                diagnosticsWindow.ViewBox.Height = ViewBox.Height;

            }

            diagnosticsWindow.ShowDialog(this);
        }

        private void OnMinimizeClicked(object? sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        public void HideToTray()
        {
            App.LogErrorToFile("[MainWindow] HideToTray called - hiding to tray");

            // Hide the window but don't minimize - this hides it from taskbar
            Hide();

            // Make sure tray icon is visible so user can restore
            if (_trayIcon != null)
            {
                _trayIcon.IsVisible = true;
            }

            ApplyWindowVisibility();
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            // Both WindowState and IsVisible changes go through here. Minimize, maximize, Hide and
            // Show all keep analytics and live status in step.
            if (change.Property == WindowStateProperty || change.Property == IsVisibleProperty)
            {
                ApplyWindowVisibility();
            }
        }

        private void ApplyWindowVisibility()
        {
            // Time attribution only runs while the launcher is on screen. Pausing on
            // minimize/hide stops the credited span from keeping the last app open,
            // resuming restarts dwell tracking on whatever content is actually visible.
            if (IsVisible && WindowState != WindowState.Minimized && !_isInOptimizedMode)
            {
                AnalyticsService.ResumeSelectedTimeTracking();
                LiveStatusService?.Resume();
            }
            else
            {
                AnalyticsService.PauseSelectedTimeTracking();
                LiveStatusService?.Pause();
            }
        }

        private void OnCloseClicked(object? sender, RoutedEventArgs e)
        {
            // If in optimized mode, hide to tray instead of closing
            if (_isInOptimizedMode)
            {
                HideToTray();
                return;
            }

            // Close the launcher normally
            Close();
        }

        private void OnWindowStateClicked(object? sender, RoutedEventArgs e)
        {
            // Only Normal switches to Maximized. Any other state, including Maximized, goes to
            // Normal.
            WindowState = WindowState == WindowState.Normal
                ? WindowState.Maximized
                : WindowState.Normal;
        }

        private void OnTopsideMouseDown(object? sender, PointerPressedEventArgs e)
        {
            // A drag starts only for the left button, so other buttons on the top bar do not move
            // the window.
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                BeginMoveDrag(e);
            }
        }

        private void OnDownloadsButtonClicked(object? sender, RoutedEventArgs e)
        {
            // The downloads button works as a toggle. Pressing it on the Downloads page goes back
            // to PatchAndNews.
            if (NavigationService.Instance.CurrentPage == NavigationPage.Downloads)
            {
                NavigationService.Instance.NavigateTo(NavigationPage.PatchAndNews);
            }
            else
            {
                NavigationService.Instance.NavigateTo(NavigationPage.Downloads);
            }
        }

        private void OnHomeClicked(object? sender, PointerPressedEventArgs e)
        {
            NavigationService.Instance.NavigateTo(NavigationPage.PatchAndNews);
        }

        private void OnMyAccountClicked(object? sender, PointerPressedEventArgs e)
        {
            // The settings window is opened on its "account" section. It is sized to match this
            // window, the same way the diagnostics dialog is.
            var window = new LauncherSettingsWindow("account");
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Height = Bounds.Height;
            window.Width = Bounds.Width;

            if (window.ViewBox != null && ViewBox != null)
            {
                window.ViewBox.Width = ViewBox.Width;
                window.ViewBox.Height = ViewBox.Height;
            }
            window.ShowDialog(this);
        }

        /// <summary>
        /// Handles tray icon click event to restore the window from system tray.
        /// </summary>
        private void TrayIcon_Clicked(object? sender, EventArgs e)
        {
            App.LogErrorToFile("[TRAY_ICON] Tray icon clicked - restoring window");
            RestoreWindowFromTray();
        }

        /// <summary>
        /// Handles tray icon "Show Launcher" menu item click to restore the window.
        /// </summary>
        private void TrayIcon_ShowLauncher(object? sender, EventArgs e)
        {
            App.LogErrorToFile("[TRAY_ICON] Show Launcher menu clicked");
            AnalyticsService.TrackUiClick("action-launcher", "tray-show", "Show Launcher (Tray)");
            RestoreWindowFromTray();
        }

        /// <summary>
        /// Handles tray icon "Exit" menu item click to exit the application.
        /// </summary>
        private void TrayIcon_Exit(object? sender, EventArgs e)
        {
            App.LogErrorToFile("[TRAY_ICON] Exit menu clicked");
            AnalyticsService.TrackUiClick("action-launcher", "tray-exit", "Exit (Tray)");
            // The flag is cleared before Close so that OnWindowClosing does not turn this exit
            // back into a hide-to-tray.
            _isInOptimizedMode = false;
            Close();
        }

        /// <summary>
        /// Restores the launcher window from the system tray.
        /// Shows the window and brings it to focus.
        /// </summary>
        private void RestoreWindowFromTray()
        {
            App.LogErrorToFile($"[TRAY_ICON] RestoreWindowFromTray called - IsInOptimizedMode: {_isInOptimizedMode}");

            Show();

            // If in optimized mode, just show the window without restoring full UI
            if (_isInOptimizedMode)
            {
                App.LogErrorToFile("[TRAY_ICON] In optimized mode - showing window without restoring full UI");
            }
            else
            {
                App.LogErrorToFile("[TRAY_ICON] NOT in optimized mode - restoring normal window state");
                // The saved window state from the optimized-mode service wins when that service
                // exists. Otherwise the locally cached state is used. This undoes the hidden or
                // minimized state left by the tray.
                WindowState = _optimizedModeService?.CachedWindowState ?? _cachedWindowState;
            }

            // Bring window to foreground
            Activate();
            ApplyWindowVisibility();

            App.LogErrorToFile("[TRAY_ICON] Window restored from tray");
        }

        private async void Button_RefreshAll_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                // Check if current game is downloading or patching - prevent refresh
                var currentApp = GameLibraryService?.CurrentApp;
                if (currentApp != null)
                {
                    // These statuses count as idle, so a refresh is allowed in them. Any other
                    // status, such as downloading or patching, blocks the refresh, and an error
                    // banner is shown. A status added to the enum later will block refresh until
                    // it is listed here.
                    var idleStatuses = new[] { AppStatus.requireInstall, AppStatus.play, AppStatus.failed, AppStatus.downloadingPaused, AppStatus.isLinkOnly, AppStatus.readyToUpdate, AppStatus.maintenanceMode, AppStatus.disabled, AppStatus.tierLocked };

                    if (!idleStatuses.Contains(currentApp.CurrentStatus))
                    {
                        App.LogErrorToFile($"MainWindow.Button_RefreshAll_Click(): Cannot refresh - Current game '{currentApp.App.Title}' is in state: {currentApp.CurrentStatus}");
                        if (ViewModel != null)
                        {
                            ViewModel.RefreshAllErrorText = $"Cannot refresh while '{currentApp.App.Title}' is downloading or in progress. Please wait.";
                            ViewModel.RefreshAllContainerVisible = true;
                        }
                        return;
                    }
                }

                // Refresh tier status FIRST — tier-gating overlays depend on it
                var tierService = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetService<IPlayerTierService>(App.ServiceProvider!);
                if (tierService != null)
                {
                    await tierService.RefreshAsync();
                }

                // Capture current selection before refresh
                var previouslySelectedApp = GameLibraryService?.CurrentApp;

                NavigationService.Instance.NavigateTo(NavigationPage.PatchAndNews);

                // Hide the error banner when starting a new refresh attempt
                if (ViewModel != null)
                {
                    ViewModel.RefreshAllContainerVisible = false;
                }

                // Show loading spinners for both panels to indicate refresh is in progress
                if (LauncherUIService != null)
                {
                    await LauncherUIService.ShowRightPanelLoadingAsync();
                    await LauncherUIService.ShowLeftPanelLoadingAsync();
                }

                // Small delay to allow for proper cleanup and to see the loading spinners
                await Task.Delay(500);

                // Load manifest
                var manifestLoaded = await LauncherManifestFunctions.LoadAndApply(LauncherConfigService);

                // Update UI after manifest is ready (navigation, link visibility)
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    if (manifestLoaded)
                    {
                        // Refresh link visibility from the freshly loaded manifest
                        TopNavigation?.RefreshSocialMediaVisibility();
                        TopNavigation?.RefreshLogoDropdownVisibility();
                        TopNavigation?.RefreshMyAccountVisibility();
                        if (LauncherConfigService != null)
                        {
                            TopNavigation?.RefreshNavigationLinks(LauncherConfigService);
                        }
                        LeftPanelContainer?.RefreshAppLinksVisibility();

                        // Also update library controls visibility (news panel visibility may have changed)
                        var manifest = LauncherManifestFunctions.CurrentManifest;
                        if (manifest != null && LauncherUIService != null)
                        {
                            LauncherUIService.UpdateLibraryControlsVisibility(manifest);
                        }
                    }
                });

                // Load new game instances
                if (GameLibraryService != null)
                {
                    await GameLibraryService.LoadGamesInfoAsync();

                    // Try to re-select previously selected game in refreshed environment
                    if (previouslySelectedApp != null)
                    {
                        // The match is by App.Id, not by reference, because the reload creates new
                        // game instances. If the app is gone from the refreshed environment,
                        // auto-select is used instead.
                        var matchingGame = GameLibraryService.AvailableGames?.FirstOrDefault(g => g.App.Id == previouslySelectedApp.App.Id);
                        if (matchingGame != null && GameSelectionManager != null)
                        {
                            await GameSelectionManager.SelectGameAsync(matchingGame);
                        }
                        else
                        {
                            // Previously selected game not found in new environment, fallback to auto-select
                            await AutoSelectGameAsync();
                        }
                    }
                    else
                    {
                        // No previously selected game, use normal auto-select
                        await AutoSelectGameAsync();
                    }

                    // Update view model if present
                    if (ViewModel != null)
                    {
                        bool hasAvailableGames = GameLibraryService.AvailableGames != null &&
                                                 GameLibraryService.AvailableGames.Count > 0;
                        // Each outcome sets both flags so that only one banner shows at a time. No
                        // games plus a failed manifest is treated as a connection or auth error.
                        // No games with a loaded manifest is the empty "no apps assigned" state.
                        if (!hasAvailableGames && !manifestLoaded)
                        {
                            // Manifest failed AND no games: connection/auth issue
                            ViewModel.HasConnectionError = true;
                            ViewModel.HasNoAppsAssigned = false;
                        }
                        else if (!hasAvailableGames)
                        {
                            // Manifest succeeded but no games assigned: genuine empty state
                            ViewModel.HasNoAppsAssigned = true;
                            ViewModel.HasConnectionError = false;
                        }
                        else
                        {
                            // Games loaded successfully
                            ViewModel.HasNoAppsAssigned = false;
                            ViewModel.HasConnectionError = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.LogErrorToFile("MainWindow.Button_RefreshAll_Click(): Error during refresh - " + ex.Message);

                // Show an error banner instead of a modal dialog
                if (ViewModel != null)
                {
                    ViewModel.RefreshAllErrorText = "Failed to refresh. Please try again.";
                    ViewModel.RefreshAllContainerVisible = true;
                }

                // Hide loading spinners on error
                if (LauncherUIService != null)
                {
                    await LauncherUIService.HideRightPanelLoadingAsync(200);
                    await LauncherUIService.HideLeftPanelLoadingAsync(200);
                }
            }
        }

        #endregion

        #region Window Event Handlers

        private async void OnWindowOpened(object? sender, EventArgs e)
        {
            // Apply resolution FIRST before anything else
            try
            {
                Console.WriteLine("[FLOW-1] MainWindow.OnWindowOpened() - Applying and validating resolution");
                ApplySavedResolution();
            }
            catch (Exception resEx)
            {
                App.LogErrorToFile($"MainWindow.OnWindowOpened(): Error applying resolution - {resEx.Message}");
            }

            // Skip re-initialization if content was already initialized manually
            if (_contentInitialized)
            {
                Console.WriteLine("[FLOW-3] MainWindow.OnWindowOpened() - Skipped (content already initialized manually)");
                return;
            }

            try
            {
                Console.WriteLine("[FLOW-3] ========== MainWindow.OnWindowOpened() - Main Window Opened (Fallback Initialization) ==========");

                if (ViewModel != null)
                {
                    Console.WriteLine("[FLOW-3.1] MainWindow.OnWindowOpened(): Calling ViewModel.OnWindowLoadedAsync()");
                    await ViewModel.OnWindowLoadedAsync();
                }
                else
                {
                    var msg = "[ERROR] MainWindow.OnWindowOpened(): ViewModel is NULL";
                    Console.WriteLine(msg);
                    App.LogErrorToFile(msg);
                }

                // Load main window content in proper order
                Console.WriteLine("[FLOW-3.2] MainWindow.OnWindowOpened(): Calling OnMainWindowLoadedAsync()");
                await OnMainWindowLoadedAsync();
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"MainWindow.OnWindowOpened(): Error - {ex.Message}");
            }
        }

        private bool _closeAfterCloudSaveWait;

        /// <summary>
        /// This is an async void handler: the close is cancelled before the first await and issued
        /// again once the view model, the cloud-save wait and the cleanup have finished.
        /// </summary>
        private async void OnWindowClosing(object? sender, WindowClosingEventArgs e)
        {
            // The second pass, after the wait and cleanup below: let the close through.
            if (_closeAfterCloudSaveWait) return;
            try
            {
                // In optimized mode, hide to tray instead of closing
                if (_isInOptimizedMode)
                {
                    // Cancelling the close keeps the process and the tray icon alive while in
                    // optimized mode. HideToTray then takes the window off screen, so closing
                    // never ends the app in this mode.
                    e.Cancel = true; // Cancel the close event
                    HideToTray();
                    return;
                }

                // The close is held (cancelled now, reissued below) until the upload wait and cleanup end.
                e.Cancel = true;
                if (ViewModel != null)
                {
                    // A false result from the view model vetoes the close. In that case the cloud
                    // save wait and the cleanup are both skipped, and the window stays open.
                    if (!await ViewModel.OnWindowClosingAsync())
                    {
                        e.Cancel = true;
                        return;
                    }
                }

                // Wait for any in-flight cloud save upload before closing.
                try
                {
                    var syncService = App.ServiceProvider?.GetService<ICloudSaveSyncService>();
                    if (syncService != null)
                    {
                        if (StatusTextVM != null)
                        {
                            StatusTextVM.StatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_UploadingStatus);
                            StatusTextVM.StatusTextVisible = true;
                        }
                        // Closing waits at most 30 seconds for an in-flight cloud save upload. A
                        // false result means the wait timed out, and closing goes on anyway. The
                        // log line says the pending upload is recovered on the next start. The
                        // status text is shown first so the user sees why the window has not
                        // closed yet.
                        var flushed = await syncService.WaitForInFlightAsync(TimeSpan.FromSeconds(30));
                        if (!flushed)
                        {
                            App.LogErrorToFile("[MAIN_WINDOW] Cloud save upload flush timed out; the pending upload is recovered on next start");
                        }
                    }
                }
                catch (Exception syncFlushEx)
                {
                    App.LogErrorToFile($"[MAIN_WINDOW] Cloud save flush error: {syncFlushEx.Message}");
                }

                // Cleanup resources
                await CleanupAsync();
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"MainWindow.OnWindowClosing(): Error - {ex.Message}");
            }
            _closeAfterCloudSaveWait = true;
            Close();
        }

        private void OnWindowClosed(object? sender, EventArgs e)
        {
            try
            {
                LocalizationManager.Unregister(this);
                // The window is unregistered from localization so that later language changes do
                // not refresh controls on a closed window.
                ViewModel?.OnWindowClosed();
                
                // Dispose Optimized Mode resources
                _disposables?.Dispose();
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"MainWindow.OnWindowClosed(): Error - {ex.Message}");
            }
        }

        private async Task OnMainWindowLoadedAsync()
        {
            try
            {
                // Initialize the slideshow with the correct ViewModel
                if (NewsSlideshow != null && _newsSlideshowViewModel != null)
                {
                    _newsSlideshowViewModel.SetMainWindow(this);
                    NewsSlideshow.ViewModel = _newsSlideshowViewModel;
                }

                // Wire back navigation for the news detail view
                if (NewsDetailView != null && _newsPageViewModel != null)
                {
                    NewsDetailView.BackRequested += (s, e) => NavigationService.Instance.NavigateBackFromNewsDetail();
                }

                // Load main window content in proper order
                await InitializeMainWindowContentAsync();
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"MainWindow.OnMainWindowLoadedAsync(): Error - {ex.Message}");
            }
        }

        /// <summary>
        /// Handles installation of a game that was selected from library.
        /// </summary>
        private async Task HandlePendingGameInstallationAsync()
        {
            try
            {
                // This returns early when no app id is pending. Every later exit clears
                // App.PendingAutoInstallAppId, including an unparsable id, an app missing from
                // AvailableGames, success, or an exception. So a pending install is tried at most
                // once.
                if (string.IsNullOrEmpty(App.PendingAutoInstallAppId))
                    return;

                if (!long.TryParse(App.PendingAutoInstallAppId, out long appId))
                {
                    App.PendingAutoInstallAppId = null;
                    return;
                }

                var gameToInstall = GameLibraryService?.AvailableGames?.FirstOrDefault(g => g.App.Id == appId);

                if (gameToInstall == null)
                {
                    App.PendingAutoInstallAppId = null;
                    return;
                }

                // Select the game first
                if (GameSelectionManager != null)
                {
                    await GameSelectionManager.SelectGameAsync(gameToInstall);
                }

                // A buy-to-play game the account doesn't own is not installed, as the install window refuses it.
                AppStatusManager.ApplyEntitlement(gameToInstall, App.ServiceProvider?.GetService<GameLauncher.Services.Licensing.IEntitlementService>());

                // Start installation using default size (10GB)
                if (GameInstallationService != null && gameToInstall.IsEntitled)
                {
                    // This is a fixed default size: 10 × 1024³ = 10,737,418,240 bytes. The 10L
                    // literal keeps the multiplication in long, so it does not overflow int.
                    long sizeBytes = 10L * 1024 * 1024 * 1024;
                    await GameInstallationService.StartGameInstallationAsync(gameToInstall, sizeBytes);
                }

                App.PendingAutoInstallAppId = null;
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"MainWindow.HandlePendingGameInstallationAsync(): Error - {ex.Message}");
                App.PendingAutoInstallAppId = null;
            }
        }

        #endregion

        /// <summary>
        /// Manually initializes the content for the main window.
        /// Called by SplashWindow after initialization completes.
        /// </summary>
        public async Task InitializeContentManually()
        {
            // This guard makes the method run at most once. The flag is set before the first
            // await, so a second call made while the first is still running also returns here.
            if (_contentInitialized)
                return;

            _contentInitialized = true;

            Console.WriteLine("[FLOW-3] ========== MainWindow.InitializeContentManually() - Manual Content Initialization ==========");

            try
            {
                Console.WriteLine("[FLOW-3.0] MainWindow.InitializeContentManually() - Applying and validating resolution");
                ApplySavedResolution();

                // Yield first to allow UI to be blank
                await Task.Yield();

                if (ViewModel != null)
                {
                    Console.WriteLine("[FLOW-3.1] MainWindow.InitializeContentManually(): Calling ViewModel.OnWindowLoadedAsync()");
                    await ViewModel.OnWindowLoadedAsync();
                }
                else
                {
                    var msg = "[ERROR] MainWindow.InitializeContentManually(): ViewModel is NULL";
                    Console.WriteLine(msg);
                    App.LogErrorToFile(msg);
                }

                // Yield between heavy operations to prevent UI freezing/delays
                await Task.Yield();

                Console.WriteLine("[FLOW-3.2] MainWindow.InitializeContentManually(): Calling OnMainWindowLoadedAsync()");
                await OnMainWindowLoadedAsync();
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"MainWindow.InitializeContentManually(): Error - {ex.Message}");
                // Even if error, signal completion so background startup (updates, tray) continues
                ContentLoaded?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
