/*
 * Runs the window's post-startup content load, its shutdown cleanup, the switch into and out of
 * optimized mode, and the reactions to download, offline, language and popup events. The content
 * load goes in a fixed order: localization, launcher configuration and navigation bar, library
 * controls, game list, Discord presence, pending installation, game selection, image preload and
 * empty-state flags. It then raises ContentLoaded whether or not a step failed. Event handlers
 * here may run off the UI thread, so they post their UI work to the dispatcher. Optimized mode
 * keeps its state in _isInOptimizedMode, _optimizedModeService and the tray icon, which enter and
 * exit both change.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using GameLauncher.Localization;
using GameLauncher.Models;
using GameLauncher.Models.App;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Converters;
using GameLauncher.Services.Session;
using System;
using GameLauncher.Services;
using System.Runtime.Versioning;
using System.IO;
using GameLauncher.Services.Configuration;
using System.Drawing;
using GameLauncher.Services.UI;
using GameLauncher.Services.Offline;
using GameLauncher.Services.App;
using GameLauncher.Controls;
using GameLauncher.ViewModels.News;
using GameLauncher.Models.News;
using GameLauncher.Services.News;
using GameLauncher.Services.Download;
using GameLauncher.Services.Dialog;
using GameLauncher.Services.LauncherPopup;
using GameLauncher.Services.Discord;
using GameLauncher.Services.Analytics;
using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using ReactiveUI;
using System.Reactive.Concurrency;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace GameLauncher;

public partial class MainWindow : Window, ILocalizable
{
    /// <summary>
    /// Each stage depends on the one before it: navigation reads LauncherConfigService after its
    /// InitializeAsync, and selection, preloading and the empty-state check all read the game list
    /// that LoadGamesInfoAsync fills. The Task.Yield calls between stages give the dispatcher a
    /// turn to render before the next stage starts.
    /// </summary>
    private async Task InitializeMainWindowContentAsync()
    {
        // Any exception lands in the outer catch, which logs it and still raises ContentLoaded, so
        // listeners are never left waiting. Stages that already ran are not undone.
        try
        {
            Console.WriteLine($"[FLOW-5] ========== MainWindow.InitializeMainWindowContentAsync() - Game Library Loading ==========");
            
            // Texts are localized before any content is built, so controls created later pick up
            // the current language.
            RefreshLocalization();
            App.LogErrorToFile($"[MainWindow] RefreshLocalization called during InitializeMainWindowContentAsync");
            
            // Yield to allow UI to process
            await Task.Yield();
            
            // When LauncherConfigService is null, every navigation, alert and library-control
            // update below is skipped, but the game library still loads.
            if (LauncherConfigService != null)
            {
                Console.WriteLine($"[FLOW-5.0] MainWindow.InitializeMainWindowContentAsync(): Initializing LauncherConfigService");
                await LauncherConfigService.InitializeAsync();
                
                // Update TopNavigation visibility for logo dropdown
                TopNavigation?.RefreshLogoDropdownVisibility(LauncherConfigService);
                TopNavigation?.RefreshMyAccountVisibility();
                TopNavigation?.RefreshNavigationLinks(LauncherConfigService);
                // The nav-bar alert bell shows when the manifest puts alerts in the NavBar (or Both).
                TopNavigation?.ApplyAlertDisplaySettings(LauncherConfigService.AlertDisplayLocation, LauncherConfigService.AlertNavBarPosition,
                    LauncherConfigService.AlertNavBarBackground, LauncherConfigService.AlertNavBarAnimation);
                
                // Update library controls visibility for the current manifest
                var manifest = GameLauncher.Models.Patcher.Manifest.LauncherManifestFunctions.CurrentManifest;
                // A null manifest also skips the SubNews margin subscription, because that
                // subscription sits inside this block.
                if (manifest != null && LauncherUIService != null)
                {
                    Console.WriteLine($"[FLOW-5.0.1] MainWindow.InitializeMainWindowContentAsync(): Updating library controls visibility (LauncherType: {manifest.Type})");
                    LauncherUIService.UpdateLibraryControlsVisibility(manifest);

                    // Subscribe to news state changes to update the SubNews margin
                    if (AlertNotification?.ViewModel != null)
                    {
                        // WhenAnyValue emits the current IsVisible value as soon as it is
                        // subscribed, so the margin is set once right away and then again on each
                        // visibility change.
                        AlertNotification.ViewModel
                            .WhenAnyValue(x => x.IsVisible)
                            .Subscribe(isNewsLoaded =>
                            {
                                // The emitted bool is not used; the UI service works out the
                                // margin from its own state each time.
                                LauncherUIService.UpdateSubNewsMarginForSingleApp();
                            });
                    }
                }
            }
            await Task.Yield();

            // With no library service, the library stages and the empty-state flags are skipped
            // entirely; the error is logged and ContentLoaded still fires below.
            if (GameLibraryService != null)
            {
                // Load games info
                Console.WriteLine("[FLOW-5.1] MainWindow.InitializeMainWindowContentAsync(): Loading games info from manifest/cache");
                await GameLibraryService.LoadGamesInfoAsync();

                // Yield to allow UI to update after library load
                await Task.Yield();

                // Initialize Discord Rich Presence for launcher
                Console.WriteLine("[FLOW-5.1.5] MainWindow.InitializeMainWindowContentAsync(): Initializing Discord RPC");
                // A Discord failure is caught here rather than by the outer catch, so the
                // pending-installation, selection and empty-state steps still run.
                try
                {
                    // If the running Application is not an App instance, no RPC is initialized and
                    // no idle presence is set.
                    if (Avalonia.Application.Current is App app)
                    {
                        await app.InitializeDiscordRpcAsync();

                        // Start launcher idle presence immediately (library loaded, no game clicked yet)
                        if (App.ServiceProvider?.GetService(typeof(IDiscordPresenceManager)) is IDiscordPresenceManager launcherRpcManager)
                        {
                            // Idle presence is set only after InitializeDiscordRpcAsync completes,
                            // and only if the manager is registered in App.ServiceProvider.
                            launcherRpcManager.SetLauncherIdlePresence();
                        }
                    }
                }
                catch (Exception discordEx)
                {
                    App.LogErrorToFile($"[FLOW-5.1.5] Discord RPC initialization error (non-fatal): {discordEx.Message}");
                }

                // Yield to allow UI to update after Discord presence is set
                await Task.Yield();
                
                // Check for pending installation FIRST (before auto-selecting first game)
                Console.WriteLine("[FLOW-5.2] MainWindow.InitializeMainWindowContentAsync(): Checking for pending installation or auto-selecting game");
                await HandlePendingGameInstallationAsync();

                // Selection does nothing unless both GameSelectionManager and GameLibraryService
                // are set.
                await AutoSelectGameAsync();
                // Startup images are preloaded after a game has been chosen.
                await PreloadStartupImagesHighPriorityAsync();

                // A null list and an empty list both count as having no games.
                if (GameLibraryService.AvailableGames == null || GameLibraryService.AvailableGames.Count == 0)
                {
                    Console.WriteLine($"[FLOW-5.2.1] MainWindow.InitializeMainWindowContentAsync(): No games available - hiding loading skeletons");
                    
                    // Hide loading skeletons
                    if (LauncherUIService != null)
                    {
                        // The two skeletons are hidden one after the other, each awaited, both
                        // with the same argument.
                        await LauncherUIService.HideLeftPanelLoadingAsync(200);
                        await LauncherUIService.HideRightPanelLoadingAsync(200);
                    }
                    
                    // Show appropriate fallback message
                    if (ViewModel != null)
                    {
                        // Offline mode leads to the connection-error message and anything else
                        // leads to the no-apps message. Each branch clears the other flag, so at
                        // most one fallback message shows.
                        if (LauncherConfigService?.OfflineMode == true)
                        {
                            ViewModel.HasConnectionError = true;
                            ViewModel.HasNoAppsAssigned = false;
                            Console.WriteLine($"[FLOW-5.2.2] MainWindow.InitializeMainWindowContentAsync(): Connection error - showing troubleshoot steps");
                        }
                        else
                        {
                            ViewModel.HasNoAppsAssigned = true;
                            ViewModel.HasConnectionError = false;
                            Console.WriteLine($"[FLOW-5.2.2] MainWindow.InitializeMainWindowContentAsync(): No apps assigned - showing empty state message");
                        }
                    }
                }
                else if (ViewModel != null)
                {
                    // Hide both fallback messages if apps are available
                    ViewModel.HasNoAppsAssigned = false;
                    // When games exist, both flags are cleared so that a fallback message left
                    // over from an earlier run is removed.
                    ViewModel.HasConnectionError = false;
                }
            }
            else
            {
                var errorMsg = $"[ERROR] MainWindow.InitializeMainWindowContentAsync(): GameLibraryService is NULL";
                Console.WriteLine(errorMsg);
                App.LogErrorToFile(errorMsg);
            }
            
            // Yield before firing ContentLoaded to ensure UI is ready
            await Task.Yield();
            
            // Fire ContentLoaded event AFTER all content is loaded
            Console.WriteLine($"[FLOW-5.3] MainWindow.InitializeMainWindowContentAsync(): Content loaded, firing ContentLoaded event");
            // ContentLoaded carries EventArgs.Empty, so listeners learn only that loading
            // finished, not whether it succeeded.
            ContentLoaded?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"MainWindow.InitializeMainWindowContentAsync(): Error - {ex.Message}");
            // Fire ContentLoaded even on error
            ContentLoaded?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Each teardown step has its own try/catch, so one failure is logged and the remaining steps
    /// still run. The outer catch means this method never throws to its caller. The order is: stop
    /// process monitoring, kill launched processes, drop the optimized-mode service, end the
    /// analytics session, then remove the tray icon.
    /// </summary>
    private async Task CleanupAsync()
    {
        try
        {
            App.LogErrorToFile("[MainWindow] CleanupAsync - Starting cleanup process");

            // Cleanup process monitoring for optimized mode
            if (OptimizedModeVM != null)
            {
                try
                {
                    App.LogErrorToFile("[MainWindow] CleanupAsync - Stopping OptimizedModeVM process monitoring");
                    OptimizedModeVM.StopProcessMonitoring();
                }
                catch (Exception ex)
                {
                    App.LogErrorToFile($"[MainWindow] CleanupAsync - Error stopping OptimizedModeVM: {ex.Message}");
                }
            }

            // Kill all launched app processes if launcher is dying
            if (ServiceProvider != null)
            {
                try
                {
                    // The service is resolved by type and cast with as, so an unregistered service
                    // gives null and the kill step is skipped.
                    var appExecutionService = ServiceProvider.GetService(typeof(IAppExecutionService)) as IAppExecutionService;
                    if (appExecutionService != null)
                    {
                        App.LogErrorToFile($"[MainWindow] CleanupAsync - Killing all launched app processes");
                        appExecutionService.KillAllMonitoredProcesses();
                    }
                }
                catch (Exception ex)
                {
                    App.LogErrorToFile($"[MainWindow] CleanupAsync - Error killing app processes: {ex.Message}");
                }
            }

            // Cleanup optimized mode service
            if (_optimizedModeService != null)
            {
                try
                {
                    App.LogErrorToFile($"[MainWindow] CleanupAsync - Disposing OptimizedModeService");
                    // Only the reference is cleared here; this step makes no Dispose call.
                    _optimizedModeService = null;
                }
                catch (Exception ex)
                {
                    App.LogErrorToFile($"[MainWindow] CleanupAsync - Error disposing OptimizedModeService: {ex.Message}");
                }
            }

            // Track user session end
            if (_analyticsService != null)
            {
                try
                {
                    App.LogErrorToFile($"[MainWindow] CleanupAsync - Ending analytics session");
                    // This is the only awaited step, so the tray icon is torn down only after the
                    // analytics session end completes or fails.
                    await _analyticsService.EndUserSessionAsync();
                }
                catch (Exception ex)
                {
                    App.LogErrorToFile($"[MainWindow] CleanupAsync - Error ending analytics session: {ex.Message}");
                }
            }

            // Cleanup TrayIcon
            if (_trayIcon != null)
            {
                try
                {
                    App.LogErrorToFile($"[MainWindow] CleanupAsync - Cleaning up TrayIcon");
                    _trayIcon.IsVisible = false;
                    // The icon is hidden and its click handler removed before it is disposed.
                    _trayIcon.Clicked -= TrayIcon_Clicked;
                    
                    // Unsubscribe from menu item events
                    if (_trayIcon.Menu != null)
                    {
                        foreach (var item in _trayIcon.Menu.Items)
                        {
                            if (item is NativeMenuItem menuItem)
                            {
                                // Removing a handler that was never attached has no effect, so
                                // both menu handlers are removed from every item whichever one it
                                // carried.
                                menuItem.Click -= TrayIcon_ShowLauncher;
                                menuItem.Click -= TrayIcon_Exit;
                            }
                        }
                    }
                    
                    _trayIcon.Dispose();
                    _trayIcon = null;
                    App.LogErrorToFile($"[MainWindow] CleanupAsync - TrayIcon cleaned up successfully");
                }
                catch (Exception ex)
                {
                    App.LogErrorToFile($"[MainWindow] CleanupAsync - Error cleaning up TrayIcon: {ex.Message}");
                }
            }

            // Cleanup services
            if (ServiceProvider != null)
            {
                try
                {
                    App.LogErrorToFile($"[MainWindow] CleanupAsync - Disposing services from ServiceProvider");
                }
                catch (Exception ex)
                {
                    App.LogErrorToFile($"[MainWindow] CleanupAsync - Error with ServiceProvider: {ex.Message}");
                }
            }

            App.LogErrorToFile($"[MainWindow] CleanupAsync - Cleanup completed successfully");
        }
        catch (Exception ex)
        {
            // Log cleanup errors but don't throw
            App.LogErrorToFile($"MainWindow.CleanupAsync(): Critical error - {ex.Message}");
        }
    }

    private async Task AutoSelectGameAsync()
    {
        if (GameSelectionManager != null && GameLibraryService != null)
        {
            await GameSelectionManager.AutoSelectGameAsync(GameLibraryService);
        }
    }
    
    /// <summary>
    /// Tracks when user leaves a game (switches to different game)
    /// </summary>
    public async Task TrackGameSessionEndAsync(string? appId, string? appTitle, DateTime startTime)
    {
        // With no analytics service the call returns at once; any error from tracking is logged
        // and not rethrown.
        if (_analyticsService == null)
            return;
        
        try
        {
            var duration = DateTime.Now - startTime;
            var durationSeconds = duration.TotalSeconds;
            
            // Track game exit (game_session_end event)
            await _analyticsService.TrackGameSessionEndAsync(appId, appTitle, DateTime.Now);
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"MainWindow.TrackGameSessionEndAsync(): Error - {ex.Message}");
        }
    }

    /// <summary>
    /// Enter optimized mode: app-only on top, setup section below
    /// </summary>
    public async void EnterOptimizedMode()
    {
        // The flag is set before ApplyWindowVisibility so that the visibility logic sees the new
        // mode.
        _isInOptimizedMode = true;

        ApplyWindowVisibility();

        // Always show tray icon in optimized mode
        if (_trayIcon != null)
        {
            _trayIcon.IsVisible = true;
        }

        // Create optimized mode service instance
        _optimizedModeService = new OptimizedModeService();

        // Delegate to OptimizedModeService with all required UI elements
        await _optimizedModeService.EnterOptimizedModeAsync(
            this,
            _newsSlideshowViewModel,
            RefreshButton,
            LibraryControl,
            AppFavoritesSection,
            GameLibraryContent,
            DownloadsPageContent,
            RightPanelContainer,
            LeftPanelContainer,
            OptimizedModeControl);
        
        // Start monitoring process state when entering optimized mode
        OptimizedModeVM?.StartProcessMonitoring();
    }

    /// <summary>
    /// Exit optimized mode: restore all elements
    /// </summary>
    public void ExitOptimizedMode()
    {
        // The flag's value is logged before it is cleared, which records whether exit was called
        // while already in normal mode.
        App.LogErrorToFile($"[MainWindow] ExitOptimizedMode called - _isInOptimizedMode: {_isInOptimizedMode}");
        
        // Clear _isInOptimizedMode first
        _isInOptimizedMode = false;
        
        ApplyWindowVisibility();

        // Hide tray icon when not in optimized mode
        if (_trayIcon != null)
        {
            _trayIcon.IsVisible = false;
        }

        // Stop monitoring process state when exiting optimized mode
        OptimizedModeVM?.StopProcessMonitoring();
        App.LogErrorToFile($"[MainWindow] Process monitoring stopped");

        // Delegate to OptimizedModeService to restore UI visibility
        _optimizedModeService?.ExitOptimizedMode(
            this,
            _newsSlideshowViewModel,
            RefreshButton,
            LibraryControl,
            AppFavoritesSection,
            RightPanelContainer,
            LeftPanelContainer,
            OptimizedModeControl);

        // Show window after OptimizedModeService has set visibility
        if (!IsVisible)
        {
            // Show is called only when the window is hidden. Activate then brings it to the front
            // in either case.
            Show();
        }
        Activate();

        App.LogErrorToFile($"[MainWindow] ExitOptimizedMode completed");
    }

    /// <summary>
    /// The file count falls back to 0 when VersionInfo or Files is null. The orchestrator call is
    /// posted to the UI thread, so it runs after this handler returns.
    /// </summary>
    private void OnDownloadCompleted(object? sender, GameLauncherCore.DownloadMonitor.Models.DownloadSession session)
    {
        App.LogErrorToFile($"[MainWindow] OnDownloadCompleted: Session completed - TotalFiles: {session.VersionInfo?.Files?.Count ?? 0}");
        
        if (GameLaunchOrchestrator != null)
        {
            Dispatcher.UIThread.Post(() =>
            {
                GameLaunchOrchestrator.OnVerificationComplete();
                App.LogErrorToFile($"[MainWindow] Called GameLaunchOrchestrator.OnVerificationComplete()");
            });
        }
    }

    /// <summary>
    /// The event can arrive on any thread, so the status update is posted to the UI thread.
    /// </summary>
    private void OnOfflineModeChanged(object? sender, bool isOffline)
    {
        Dispatcher.UIThread.Post(() =>
        {
            ApplyOfflineStatus(isOffline);
        });
    }

    /// <summary>
    /// Only the refreshing flag is updated; the offline message text is left as it is.
    /// </summary>
    private void OnOfflineRefreshingChanged(object? sender, bool isRefreshing)
    {
        Dispatcher.UIThread.Post(() =>
        {
            if (ViewModel != null)
            {
                ViewModel.IsRefreshingOfflineStatus = isRefreshing;
            }
        });
    }

    /// <summary>
    /// The subtitle follows a fixed order of precedence: no internet, then firewall block, then the
    /// last backend status code, then a generic offline subtitle. The generic subtitle is also used
    /// when IOfflineModeService is not registered.
    /// </summary>
    private void ApplyOfflineStatus(bool isOffline)
    {
        if (ViewModel == null)
            return;

        ViewModel.IsOfflineStatusVisible = isOffline;

        // Going back online clears both texts, so no stale reason is left behind.
        if (!isOffline)
        {
            ViewModel.OfflineStatusMessage = string.Empty;
            ViewModel.OfflineStatusSubtitle = string.Empty;
            return;
        }

        ViewModel.OfflineStatusMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Offline);

        var offlineModeService = App.ServiceProvider?.GetService<IOfflineModeService>();
        if (offlineModeService != null)
        {
            if (!offlineModeService.IsInternetAvailable)
            {
                ViewModel.OfflineStatusSubtitle = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_NoInternetConnection);
                return;
            }

            if (offlineModeService.IsFirewallBlocked)
            {
                ViewModel.OfflineStatusSubtitle = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Firewall_BlockDetected);
                return;
            }

            if (offlineModeService.LastBackendStatusCode.HasValue)
            {
                // The code is written as its number followed by its enum name; a member numbered
                // 503 and named ServiceUnavailable would read "503 ServiceUnavailable" inside the
                // localized template.
                var statusCode = offlineModeService.LastBackendStatusCode.Value;
                var statusCodeText = $"{((int)statusCode)} {statusCode}";
                ViewModel.OfflineStatusSubtitle = string.Format(
                    DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_ServerError_Format),
                    statusCodeText
                );
                return;
            }
        }

        ViewModel.OfflineStatusSubtitle = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_OfflineSubtitle);
    }

    /// <summary>
    /// The localization refresh is posted, but the news refresh starts right away on the calling
    /// thread and is not awaited. Its errors are caught inside RefreshNewsForCurrentLanguageAsync.
    /// </summary>
    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            RefreshLocalization();

            var offlineModeService = App.ServiceProvider?.GetService<IOfflineModeService>();
            if (offlineModeService != null)
            {
                // The offline texts are rebuilt so that a visible offline message switches to the
                // new language.
                ApplyOfflineStatus(offlineModeService.IsOffline);
            }
        });

        _ = RefreshNewsForCurrentLanguageAsync();
    }

    private async Task RefreshNewsForCurrentLanguageAsync()
    {
        try
        {
            var app = GameLibraryService?.CurrentApp;
            var environment = GameEnvironmentService?.CurrentSelectedEnvironment;

            // Without a news service, a current app or a selected environment, the method returns
            // quietly and fetches nothing.
            if (_newsService == null || app == null || environment == null)
            {
                return;
            }

            App.LogErrorToFile($"[MainWindow] Refreshing news after language change to '{DesktopLocalization.CurrentLanguage}'");
            await _newsService.FetchNewsAsync(app, environment, DesktopLocalization.CurrentLanguage);
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"[MainWindow] Failed to refresh news after language change: {ex.Message}");
        }
    }

    /// <summary>
    /// The primary screen is used, or the first listed screen when there is no primary. Errors are
    /// written to the console only and do not stop startup.
    /// </summary>
    private void TrackHardwareSurvey()
    {
        try
        {
            var screen = Screens?.Primary ?? Screens?.All?.FirstOrDefault();
            if (screen != null)
            {
                var bounds = screen.Bounds;
                // A scaling of 0 or less is treated as 1.0. The value is sent as a whole
                // percentage: 1.25 becomes 125, and 1.5 becomes 150.
                var scale = screen.Scaling > 0 ? screen.Scaling : 1.0;
                HardwareSurveyCollector.SetDisplayInfo(
                    bounds.Width,
                    bounds.Height,
                    Screens?.All?.Count,
                    (int)Math.Round(scale * 100));
            }

            AnalyticsService.TrackHardwareSurvey();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[FLOW-4.2] MainWindow.TrackHardwareSurvey(): Failed - {ex.Message}");
        }
    }

    /// <summary>
    /// Hooks the launcher popup orchestrator to the news service's NewsFetched event.
    /// Popup flow runs AFTER the news content is loaded.
    /// </summary>
    private void TryHookLauncherPopupOrchestrator(IServiceProvider serviceProvider)
    {
        try
        {
            var orchestrator = serviceProvider.GetService<ILauncherPopupOrchestrator>();
            Console.WriteLine($"[LauncherPopup] TryHook - orchestrator is null: {orchestrator == null}, _newsService is null: {_newsService == null}");
            if (orchestrator == null || _newsService == null) return;

            // The handler is declared as null first so that the lambda can refer to itself and
            // remove itself. The popups therefore run only on the first NewsFetched, not on later
            // fetches.
            EventHandler<GameLauncher.Models.News.NewsContent>? handler = null;
            handler = (_, _) =>
            {
                Console.WriteLine("[LauncherPopup] NewsFetched event fired – triggering popup orchestration");
                _newsService.NewsFetched -= handler;

                // The InvokeAsync result is not awaited; popup errors are caught and logged inside
                // the dispatched delegate.
                Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    try
                    {
                        await orchestrator.ShowStartupPopupsAsync(this);
                    }
                    catch (Exception ex)
                    {
                        App.LogErrorToFile($"[MainWindow] Launcher popup orchestration failed: {ex.Message}");
                    }
                });
            };

            _newsService.NewsFetched += handler;
            Console.WriteLine("[LauncherPopup] TryHook – subscribed to NewsFetched event");

            // Popup call-to-action buttons raise NavigationRequested; the main window carries them out.
            var navigation = serviceProvider.GetService<ILauncherNavigationService>();
            // Navigation requests are carried out on the UI thread through Post. The lambda is not
            // kept anywhere, so this handler cannot be removed later.
            if (navigation != null) navigation.NavigationRequested += (_, r) => Dispatcher.UIThread.Post(() => OnPopupNavigationRequested(r));
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"[MainWindow] Failed to hook launcher popup orchestrator: {ex.Message}");
        }
    }

    /// <summary>
    /// NAVIGATE_SETTINGS opens the settings window on the target tab; NAVIGATE_TAB goes to the page
    /// named by the target (PatchAndNews, GameLibrary, Downloads); NAVIGATE_NEWS and unknown pages go to the news.
    /// </summary>
    private void OnPopupNavigationRequested(LauncherPopupNavigationRequest request)
    {
        // The settings window takes the main window's size and ViewBox size. ShowDialog is not
        // awaited, so this method returns while the dialog is still open.
        if (request.Action == GameLauncher.Models.LauncherPopup.PopupButtonAction.NAVIGATE_SETTINGS)
        {
            var window = new GameLauncher.Views.LauncherSettingsWindow(request.TargetValue)
            { WindowStartupLocation = WindowStartupLocation.CenterOwner, Height = Bounds.Height, Width = Bounds.Width };
            if (window.ViewBox != null && ViewBox != null) { window.ViewBox.Width = ViewBox.Width; window.ViewBox.Height = ViewBox.Height; }
            window.ShowDialog(this);
            return;
        }
        // The page defaults to PatchAndNews. Only NAVIGATE_TAB with a target that parses, ignoring
        // case, changes it; for example, "downloads" maps to Downloads. Any other action, or a
        // target that does not parse, goes to the news page.
        var page = GameLauncher.Services.Navigation.NavigationPage.PatchAndNews;
        if (request.Action == GameLauncher.Models.LauncherPopup.PopupButtonAction.NAVIGATE_TAB
            && Enum.TryParse(request.TargetValue, true, out GameLauncher.Services.Navigation.NavigationPage tab)) page = tab;
        GameLauncher.Services.Navigation.NavigationService.Instance.NavigateTo(page);
    }
}
