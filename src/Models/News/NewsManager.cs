/*
 * Drives the launcher's news panel for the selected app and environment through one shared
 * manager, and keeps news manifests cached on disk. FetchNewsAsync shows the right panel's loading
 * state and clears earlier news. It then gets content from a manifest or from a host URL backed by
 * a five-minute file cache, updates server status and account links, and raises NewsFetched or
 * NewsFetchFailed. Drawing the content is separate: Initialize subscribes to the main window's
 * news service, whose NewsFetched event posts slideshow, alert and sub-news loading onto the
 * Avalonia UI thread. Initialize has to run before most instance methods, because they read the
 * stored main window without a null check.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;
using GameLauncher.Models.Patcher;
using System.IO;
using DiscordRPC;
using GameLauncher.ViewModels.News;
using GameLauncher.Views.News;
using GameLauncher.ViewModels;
using GameLauncherCore;
using GameLauncher.Views;
using GameLauncher.Services.News;
using GameLauncher.Services.Configuration;
using GameLauncher.Models.App.Interfaces;

namespace GameLauncher.Models.News;

using App = GameLauncher.App;

/// <summary>
/// NewsManager - Manager that encapsulates the news-related logic.
/// Receives the MainWindow via Initialize().
/// </summary>

    public class NewsManager
    {
        /// <summary>
        /// Created on first read of Instance and never reset, so the one manager outlives any main
        /// window and is rebound by each Initialize call.
        /// </summary>
        private static NewsManager _instance;
        /// <summary>
        /// Guards only the first creation of the instance; reads after that never take the lock.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Cached news younger than this is served without contacting the host. For example, a file
        /// written 3 minutes ago is used as is, while one written 7 minutes ago triggers a
        /// download.
        /// </summary>
        private const int CACHE_LIFETIME_MINUTES = 5;

        /// <summary>
        /// Null until Initialize runs; FetchNewsAsync, ClearNews and the loaders dereference it
        /// directly.
        /// </summary>
        private MainWindow _mainWindow;
        private IAppEnvironmentManager _environmentService;
        private ILauncherConfigurationService _configService;
        private NewsUIService _newsUIService;
        /// <summary>
        /// ClearNews detaches this handler from four slideshow controls, but only when it is
        /// non-null, and then sets it back to null.
        /// </summary>
        private EventHandler<PointerPressedEventArgs> _mouseButtonEventHandler;

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both saw null from each creating a manager.
        /// </summary>
        public static NewsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new NewsManager();
                        }
                    }
                }
                return _instance;
            }
        }

        // Public state properties
        public NewsContent CurrentNewsContent { get; private set; }
        /// <summary>
        /// Mirrors the slideshow view model's index after loading or navigation, and is reset to 0
        /// on a clear or a successful fetch.
        /// </summary>
        public int CurrentNewsIndex { get; private set; }
        /// <summary>
        /// Read live from the slideshow view model rather than stored here, so it is false whenever
        /// the window, the slideshow or its view model is missing.
        /// </summary>
        public bool IsSlideshowPlaying => _mainWindow?.NewsSlideshow?.ViewModel?.IsSlideshowPlaying ?? false;
        public bool IsServerOnline { get; private set; }

        // Events
        public event EventHandler<NewsContent> NewsFetched;
        /// <summary>
        /// Raised when no app is selected, when nothing could be fetched, or when the fetched
        /// content has no news, sub-news or alerts.
        /// </summary>
        public event EventHandler NewsFetchFailed;
        public event EventHandler<bool> SlideshowStateChanged;
        /// <summary>
        /// Carries the slideshow index read back after NextNewsElement steps.
        /// </summary>
        public event EventHandler<int> NewsElementChanged;
        /// <summary>
        /// Carries true only when the status text is exactly "Online" or "online".
        /// </summary>
        public event EventHandler<bool> ServerStatusChanged;

        // Sub-news management
        private List<SubNewsControl> _subNewsControlList = new List<SubNewsControl>();
        /// <summary>
        /// Emptied together with the control list by ClearNews.
        /// </summary>
        private Dictionary<SubNewsControl, EventHandler<PointerPressedEventArgs>> _subNewsEventHandlers = new();

        // CONSTRUCTOR
        private NewsManager()
        {
            // Constructor cannot be async - Initialize() must be called after construction
            App.LogErrorToFile("NewsManager: Initialized");
        }

        // INITIALIZE
        public void Initialize(MainWindow mainWindow)
        {
            // Each main window binds the manager to itself (one opened after a sign-in again replaces
            // the closed one); the news service's handler is moved over, not added twice.
            if (_mainWindow?._newsService != null)
            {
                // Unsubscribing is a no-op when the handler was not attached, so calling
                // Initialize twice on the same window still leaves exactly one subscription.
                _mainWindow._newsService.NewsFetched -= OnNewsServiceNewsFetched;
            }

            _mainWindow = mainWindow;
            // These services are cached here, yet LauncherConfigService and LauncherUIService are
            // also read straight from the window further down, so both references must stay the
            // same objects.
            _environmentService = mainWindow.GameEnvironmentService;
            _configService = mainWindow.LauncherConfigService;
            _newsUIService = mainWindow.NewsUIService;

            // Subscribe to NewsService.NewsFetched event
            if (mainWindow._newsService != null)
            {
                // From here on, fetched content is drawn by OnNewsServiceNewsFetched;
                // FetchNewsAsync itself only fetches, updates status and links, and raises events.
                mainWindow._newsService.NewsFetched += OnNewsServiceNewsFetched;
                App.LogErrorToFile("NewsManager: Subscribed to INewsService.NewsFetched event");
            }

            App.LogErrorToFile("NewsManager: Initialized with MainWindow reference and services");
        }

        // ============================================
        // FetchNewsAsync()
        // ============================================
        public async Task FetchNewsAsync()
        {
            // Runs the full refresh for the current app. It checks that an app is selected, shows
            // the loading state, wipes the old news, fetches, and then either publishes the
            // content or takes the failure path. Both outcomes hide the loading state again.
            App.LogErrorToFile("[NewsManager.FetchNewsAsync] ========== METHOD CALLED ==========");
            // Step 1: Entry Point - null app: clear RightPanel and return
            if (_mainWindow.CurrentApp == null)
            {
                App.LogErrorToFile("NewsManager: No game selected, hiding right panel");
                // With no app selected, the loading indicator was never shown, so returning here
                // needs no matching hide call.
                if (_mainWindow.RightPanelContainer?.ViewModel != null)
                {
                    _mainWindow.RightPanelContainer.ViewModel.IsVisible = false;
                }
                NewsFetchFailed?.Invoke(this, EventArgs.Empty);
                return;
            }

            // The environment name may log as empty when no environment is selected, because of
            // the null-conditional chain.
            App.LogErrorToFile($"NewsManager: Fetching news for '{_mainWindow.CurrentApp.App.Title}' - Environment: {_environmentService?.CurrentSelectedEnvironment?.DisplayName}");

            // Step 2: Right Panel loading
            await _mainWindow.LauncherUIService.ShowRightPanelLoadingAsync();

            // Step 3: Clear potential content from previous app's news
            ClearNews();

            // Steps 4-5: Fetch news content from remote (network or cache based on expiration)
            NewsContent newsContent = await FetchNewsContentAsync();

            // Steps 6-7: Process Successful Load - populate all news panels
            if (newsContent != null)
            {
                CurrentNewsContent = newsContent;
                // Assigned before the content check below; if the content turns out empty, the
                // ClearNews call resets it to null again.
                CurrentNewsIndex = 0;

                // Check if we have meaningful content to display
                bool hasMeaningfulContent = (newsContent.News != null && newsContent.News.Count > 0) ||
                                           (newsContent.SubNews != null && newsContent.SubNews.Count > 0) ||
                                           (newsContent.Alerts != null && newsContent.Alerts.Count > 0);

                // A response of "{}" deserializes to content whose three lists are all null, so it
                // lands here rather than in the null branch further down.
                if (!hasMeaningfulContent)
                {
                    // Empty JSON response {} - no news available
                    App.LogErrorToFile("NewsManager: No meaningful content found - clearing all news panels");
                    ClearNews();
                    await _mainWindow.LauncherUIService.HideRightPanelLoadingAsync();
                    NewsFetchFailed?.Invoke(this, EventArgs.Empty);
                    return;
                }

                // Update server status - fires ServerStatusChanged event
                UpdateServerStatus(newsContent);

                // Update URLs in LauncherConfigurationService
                UpdateUrls(newsContent);

                // Hide loading and fire NewsFetched event
                await _mainWindow.LauncherUIService.HideRightPanelLoadingAsync();
                // This is the manager's own event for listeners; the news service's NewsFetched,
                // handled by OnNewsServiceNewsFetched, is what loads the UI.
                NewsFetched?.Invoke(this, newsContent);

                App.LogErrorToFile($"NewsManager: News fetched successfully for '{_mainWindow.CurrentApp.App.Title}'");
            }
            else
            {
                // Step 7: Failed Load - clear panels and fire NewsFetchFailed
                App.LogErrorToFile("NewsManager: Failed to fetch news content");
                await Task.Delay(100);
                await _mainWindow.LauncherUIService.HideRightPanelLoadingAsync();

                // Only show refresh button if there's actually an app running
                if (_mainWindow.CurrentApp != null)
                {
                    // The refresh button is only turned on in this failure branch; the success
                    // path leaves its visibility untouched.
                    _mainWindow.ViewModel.RefreshAllContainerVisible = true;
                }
                NewsFetchFailed?.Invoke(this, EventArgs.Empty);
            }
        }

        // ============================================
        // SLIDESHOW METHODS
        // ============================================

        // ToggleSlideshow() - simple toggle implementation
        public void ToggleSlideshow()
        {
            // The target state comes from the view model, so a missing view model reads as paused
            // and the call asks to play.
            PlaySlideShow(!IsSlideshowPlaying);
        }

        // PlaySlideShow(bool play) - Play/Pause implementation
        public void PlaySlideShow(bool play)
        {
            // The slideshow view model owns playback; this method only calls it, and the event
            // below carries the requested value rather than the state read back.
            var viewModel = _mainWindow.NewsSlideshow.ViewModel;
            App.LogErrorToFile($"NewsManager.PlaySlideShow() called - play={play}, ViewModel exists: {viewModel != null}");

            // Use dedicated proper methods
            if (play)
            {
                viewModel.PlaySlideshow();
                App.LogErrorToFile($"NewsManager: After PlaySlideshow() - IsSlideshowPlaying={viewModel.IsSlideshowPlaying}");
            }
            else
            {
                viewModel.PauseSlideshow();
                App.LogErrorToFile($"NewsManager: After PauseSlideshow() - IsSlideshowPlaying={viewModel.IsSlideshowPlaying}");
            }

            // Fire event
            SlideshowStateChanged?.Invoke(this, play);
            App.LogErrorToFile($"NewsManager: Slideshow {(play ? "started" : "paused")}");
        }

        public void NextNewsElement(bool next = true)
        {
            // With no main news, or only one item, there is nothing to step to, so no navigation
            // happens and no event fires.
            if (CurrentNewsContent?.News == null || CurrentNewsContent.News.Count <= 1) return;

            var viewModel = _mainWindow.NewsSlideshow.ViewModel;
            if (next)
            {
                viewModel.NextNews();
            }
            else
            {
                viewModel.PreviousNews();
            }
            // The index is read back from the view model, so wrap-around at either end follows
            // whatever the view model does.
            CurrentNewsIndex = viewModel.CurrentNewsIndex;
            NewsElementChanged?.Invoke(this, CurrentNewsIndex);
            App.LogErrorToFile($"NewsManager: Navigated to news element {CurrentNewsIndex}");
        }

        // ============================================
        // UTILITY METHODS
        // ============================================
        public void ClearNews()
        {
            // Resets every news surface: the sub-news panels, the held content, both alert
            // controls, the slideshow, the index and the pointer handler on the slideshow
            // controls. FetchNewsAsync calls this before each fetch, and again when the fetched
            // content is empty.
            App.LogErrorToFile("========== NewsManager: ClearNews() CALLED - THIS HIDES ALL NEWS ==========");
            App.LogErrorToFile($"NewsManager: Stack trace: {Environment.StackTrace}");
            // Clear sub-news controls
            ClearSubNewsUI();
            // Runs after the UI panels are emptied, so the list no longer refers to controls still
            // on screen.
            _subNewsControlList.Clear();
            _subNewsEventHandlers.Clear();

            // Reset state
            CurrentNewsContent = null;

            // Clear all alert/news notifications — safe to guard on existence (may be null during early init)
            if (_mainWindow.AlertNotification != null)
                _mainWindow.AlertNotification.ViewModel.ClearAlerts();

            // The nav bar alert control may not exist, so it is cleared only when present.
            if (_mainWindow.NavBarNewsAlert != null)
                _mainWindow.NavBarNewsAlert.ViewModel.ClearAlerts();

            // Reset NewsSlideshow
            if (_mainWindow.NewsSlideshow?.ViewModel != null)
            {
                _mainWindow.NewsSlideshow.ViewModel.ClearNews();
            }

            // Reset after the slideshow is cleared, so the index matches an empty slideshow.
            CurrentNewsIndex = 0;

            // Clear mouse button event handlers from UserControls created dynamically
            if (_mouseButtonEventHandler != null)
            {
                // The same handler is removed from all four slideshow containers and each cursor
                // is reset. Removing a handler that was never attached to a control does nothing.
                var normalControl = _mainWindow.NewsSlideshow?.ImageContainerControl;
                if (normalControl != null)
                {
                    normalControl.PointerPressed -= _mouseButtonEventHandler;
                    normalControl.Cursor = null;
                }

                var horizontalControl = _mainWindow.NewsSlideshow?.ImageContainerHorizontalControl;
                if (horizontalControl != null)
                {
                    horizontalControl.PointerPressed -= _mouseButtonEventHandler;
                    horizontalControl.Cursor = null;
                }

                var stackPanelControl = _mainWindow.NewsSlideshow?.StackPanelControl;
                if (stackPanelControl != null)
                {
                    stackPanelControl.PointerPressed -= _mouseButtonEventHandler;
                    stackPanelControl.Cursor = null;
                }

                var stackPanelHorizontalControl = _mainWindow.NewsSlideshow?.StackPanelHorizontalControl;
                if (stackPanelHorizontalControl != null)
                {
                    stackPanelHorizontalControl.PointerPressed -= _mouseButtonEventHandler;
                    stackPanelHorizontalControl.Cursor = null;
                }
                // Setting this to null makes the next ClearNews skip the whole detach block.
                _mouseButtonEventHandler = null;
            }
        }

        /// <summary>
        /// Empties the sub-news areas, either through NewsUIService or, when that service is
        /// missing, by clearing the two window panels directly.
        /// </summary>
        private void ClearSubNewsUI()
        {
            // Delegate to NewsUIService
            if (_newsUIService != null)
            {
                _newsUIService.ClearAllSubNews();
            }
            else
            {
                // Fallback if service not initialized
                _mainWindow?.Content_Inferior?.Children.Clear();
                _mainWindow?.PinnedSubNewsContent?.Children.Clear();
            }
        }

        // ============================================
        // EVENT HANDLER - Receive NewsFetched events from NewsService
        // ============================================
        private void OnNewsServiceNewsFetched(object sender, NewsContent newsContent)
        {
            // Called by the news service's NewsFetched event. It stores the content immediately,
            // then posts the slideshow, alert and sub-news loading to the UI thread in that order,
            // each step deciding between loading and clearing.
            try
            {
                App.LogErrorToFile($"NewsManager: OnNewsServiceNewsFetched called - SubNews count: {newsContent?.SubNews?.Count ?? 0}");
                App.LogErrorToFile($"NewsManager: OnNewsServiceNewsFetched - Alerts count: {newsContent?.Alerts?.Count ?? 0}");
                App.LogErrorToFile($"NewsManager: OnNewsServiceNewsFetched - Main News count: {newsContent?.News?.Count ?? 0}");

                // Null content leaves the current content and the UI as they are.
                if (newsContent == null)
                {
                    App.LogErrorToFile("NewsManager: OnNewsServiceNewsFetched - newsContent is null, skipping");
                    return;
                }

                // Store the latest fetched content
                CurrentNewsContent = newsContent;
                App.LogErrorToFile($"NewsManager: CurrentNewsContent updated - SubNews count: {CurrentNewsContent?.SubNews?.Count ?? 0}");

                // Load main news slideshow and sub-news on UI thread
                Dispatcher.UIThread.Post(async () =>
                {
                    try
                    {
                        // Without main news the slideshow is emptied, so an earlier app's items do
                        // not stay visible.
                        if (newsContent.News != null && newsContent.News.Count > 0)
                        {
                            App.LogErrorToFile($"NewsManager: OnNewsServiceNewsFetched - Loading main news slideshow with {newsContent.News.Count} items");
                            await LoadMainNewsAsync(newsContent);
                        }
                        else
                        {
                            App.LogErrorToFile("NewsManager: No main news - hiding NewsSlideshow");
                            if (_mainWindow.NewsSlideshow?.ViewModel != null)
                            {
                                _mainWindow.NewsSlideshow.ViewModel.ClearNews();
                            }
                        }

                        // Load alerts (if any)
                        await LoadAlertsAsync(newsContent);

                        // An empty or missing sub-news list clears the panels instead of leaving
                        // old entries.
                        if (newsContent.SubNews != null && newsContent.SubNews.Count > 0)
                        {
                            await LoadSubNewsAsync(newsContent);
                        }
                        else
                        {
                            App.LogErrorToFile("NewsManager: No SubNews to load");
                            ClearSubNewsUI();
                        }
                    }
                    catch (Exception ex)
                    {
                        // The posted delegate is an async lambda, so its exceptions never reach
                        // the outer catch; this catch logs them instead.
                        App.LogErrorToFile($"NewsManager: Error loading news on UI thread: {ex.Message}");
                        App.LogErrorToFile($"NewsManager: Stack trace: {ex.StackTrace}");
                    }
                });
            }
            catch (Exception ex)
            {
                // Covers only the logging, the assignment and the Post call itself, not the work
                // that runs later on the UI thread.
                App.LogErrorToFile($"NewsManager: Error in OnNewsServiceNewsFetched: {ex.Message}");
                App.LogErrorToFile($"NewsManager: Stack trace: {ex.StackTrace}");
            }
        }

        // ============================================
        // PRIVATE METHODS - Implementation details
        // ============================================
        private async Task<NewsContent> FetchNewsContentAsync()
        {
            // Returns content from the manifest path when that is enabled and succeeds. Otherwise
            // it uses the URL path: fresh cache first, then a host download, then stale cache. It
            // returns null only when no source yields anything.
            NewsContent newsContent = null;

            // Try manifest-based approach first
            if (LauncherConfig.USE_NEWS_MANIFEST)
            {
                // With no environment selected, 0 is used as the environment id.
                long appId = _mainWindow.CurrentApp.App.Id;
                long environmentId = _environmentService?.CurrentSelectedEnvironment?.Id ?? 0;

                newsContent = await NewsManifestFunctions.FetchNewsWithManifest(
                    appId,
                    environmentId,
                    GameLauncherCore.Localization.CurrentLanguageISOCode);

                // A null manifest result falls through to the URL path instead of failing the
                // fetch.
                if (newsContent != null)
                {
                    App.LogErrorToFile("NewsManager: News fetched using manifest approach");
                    return newsContent;
                }
            }

            // Fall back to direct URL fetch
            string newsUrl = LauncherConfig.LAUNCHERS_HOST_URL +
                LauncherConfig.LAUNCHER_ID + "/" + "News" + "/" + _mainWindow.CurrentApp.App.Id + "/" + _environmentService?.CurrentSelectedEnvironment?.Name + "/" +
                GameLauncherCore.Localization.CurrentLanguageISOCode + "_" + _environmentService?.CurrentSelectedEnvironment?.Name + "_News.json";

            // Update LauncherConfigurationService with the URL we're about to fetch
            if (_mainWindow.LauncherConfigService != null)
            {
                // The downloads below read the URL back through _configService, the same service
                // Initialize cached, so this assignment decides what they fetch. For example, app
                // 12, an environment named Live and language en give host + launcher id +
                // "/News/12/Live/en_Live_News.json".
                _mainWindow.LauncherConfigService.NewsCurrentUrl = newsUrl;
            }

            // The key is the app id's digits followed by the environment id left-padded to six
            // digits, e.g. app 12 and environment 7 give "12000007" and so 12000007. An
            // environment id longer than six digits is not padded and shifts the result, and a key
            // too long for long makes Parse throw. The cache also keeps one file per language, the
            // language of the URL above.
            long cacheKey = long.Parse(_mainWindow.CurrentApp.App.Id + (_environmentService?.CurrentSelectedEnvironment?.Id ?? 0).ToString().PadLeft(6, '0'));
            // Keyed by language as well as by app and environment, so switching language never
            // serves cached news in the previous language.
            string cacheLanguage = GameLauncherCore.Localization.CurrentLanguageISOCode;
            NewsContent newsContentFromCache = await NewsCache.LoadAsync(cacheKey, cacheLanguage);

            // The cached copy is kept in hand, so it can still be used below if refreshing from
            // the host fails.
            if (newsContentFromCache != null)
            {
                var cacheTime = NewsCache.GetCacheTimestampUtc(cacheKey, cacheLanguage);
                // A missing timestamp fails the pattern match and is treated as expired, the same
                // as an old one.
                if (cacheTime is DateTime t && t > DateTime.UtcNow.AddMinutes(-CACHE_LIFETIME_MINUTES))
                {
                    newsContent = newsContentFromCache;
                    App.LogErrorToFile($"NewsManager: News loaded from cache (written {cacheTime:u})");
                }
                else
                {
                    var res = await Utility.DownloadTextFileAsync(_configService?.NewsCurrentUrl, 3);
                    if (!string.IsNullOrEmpty(res))
                    {
                        try
                        {
                            // Null values and unknown JSON members are ignored, so extra fields
                            // from the host do not break parsing.
                            newsContent = JsonConvert.DeserializeObject<NewsContent>(res, new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore,
                                MissingMemberHandling = MissingMemberHandling.Ignore
                            });
                            // Only successfully parsed content is written; a parse exception jumps
                            // past the save and keeps the old file.
                            await NewsCache.SaveAsync(cacheKey, cacheLanguage, newsContent);
                            App.LogErrorToFile("NewsManager: News fetched from host and cached");
                        }
                        catch (Exception ex)
                        {
                            App.LogErrorToFile($"NewsManager: Error deserializing news: {ex.Message}");
                            newsContent = null;
                        }
                    }

                    // If the host refresh returned nothing, fall back to stale cache
                    // rather than falling all the way through to the bundled assets path.
                    if (newsContent == null)
                    {
                        // Stale cached news is preferred over failing the fetch.
                        newsContent = newsContentFromCache;
                        App.LogErrorToFile("NewsManager: Host refresh failed, keeping stale cached news");
                    }
                }
            }
            else
            {
                // With no cache at all, a failed download or parse leaves newsContent null, and
                // FetchNewsAsync then takes its failure path.
                var res = await Utility.DownloadTextFileAsync(_configService?.NewsCurrentUrl, 3);
                if (!string.IsNullOrEmpty(res))
                {
                    try
                    {
                        newsContent = JsonConvert.DeserializeObject<NewsContent>(res, new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore,
                            MissingMemberHandling = MissingMemberHandling.Ignore
                        });
                        await NewsCache.SaveAsync(cacheKey, cacheLanguage, newsContent);
                        App.LogErrorToFile("NewsManager: News fetched from host (no cache)");
                    }
                    catch (Exception ex)
                    {
                        App.LogErrorToFile($"NewsManager: Error deserializing news: {ex.Message}");
                        newsContent = null;
                    }
                }
            }

            return newsContent;
        }

        /// <summary>
        /// Hands the content to the slideshow view model and copies its starting index. It has no
        /// await, so it completes synchronously on the UI thread where it was posted.
        /// </summary>
        private async Task LoadMainNewsAsync(NewsContent newsContent)
        {
            App.LogErrorToFile($"NewsManager: LoadMainNewsAsync called with {newsContent?.News?.Count ?? 0} news items");
            var viewModel = _mainWindow.NewsSlideshow.ViewModel;
            viewModel.LoadNewsContent(newsContent);
            CurrentNewsIndex = viewModel.CurrentNewsIndex;

            // Auto-start slideshow if configured (PlaySlideShowOnStart)
            if (LauncherConfig.PlaySlideShowOnStart && viewModel.HasNews && viewModel.ShowSlideshowControls)
            {
                // Auto-play also requires the view model to report news and visible controls, so a
                // single item with hidden controls never starts playback.
                App.LogErrorToFile($"NewsManager: Auto-starting slideshow (PlaySlideShowOnStart=true, Interval={LauncherConfig.SlideShowInterval}s)");
                PlaySlideShow(true);
            }
            else
            {
                App.LogErrorToFile($"NewsManager: Slideshow NOT auto-started (PlaySlideShowOnStart={LauncherConfig.PlaySlideShowOnStart}, HasNews={viewModel.HasNews}, ShowControls={viewModel.ShowSlideshowControls})");
            }

            App.LogErrorToFile("NewsManager: Main news loaded successfully");
        }

        private async Task LoadSubNewsAsync(NewsContent newsContent)
        {
            // Repeats the caller's check so the method stays safe to call on its own.
            if (newsContent.SubNews == null || newsContent.SubNews.Count == 0)
            {
                App.LogErrorToFile("NewsManager: No sub-news to display");
                ClearSubNewsUI();
                return;
            }

            // Sort SubNews by DisplayOrder
            newsContent.SubNews = newsContent.SubNews.OrderBy(sn => sn.DisplayOrder).ToList();

            // The sorted list replaces SubNews on the shared content object, so CurrentNewsContent
            // sees the new order too. OrderBy is stable, so items with the same DisplayOrder keep
            // the server's order.
            App.LogErrorToFile($"NewsManager: Loading {newsContent.SubNews.Count} sub-news items");

            // Delegate to NewsUIService
            _newsUIService.UpdateAllSubNewsControls(newsContent.SubNews);

            // Update sub-news margin for single-app scenario
            _mainWindow?.LauncherUIService?.UpdateSubNewsMarginForSingleApp();

            App.LogErrorToFile("NewsManager: Sub-news loaded successfully");
        }

        private async Task LoadAlertsAsync(NewsContent newsContent)
        {
            // Shows active alerts in the news panel, in the nav bar, or in both, depending on
            // AlertDisplayLocation; any control not chosen is cleared.
            App.LogErrorToFile($"[LoadAlertsAsync] Starting alert loading");

            // Check display location setting
            string displayLocation = _configService?.AlertDisplayLocation ?? "News";
            // With no config service the setting defaults to "News". "both" in any case sets both
            // flags, and an unrecognized value such as "None" sets neither, which clears both
            // controls.
            bool showInNews = displayLocation.Equals("News", StringComparison.OrdinalIgnoreCase) ||
                              displayLocation.Equals("Both", StringComparison.OrdinalIgnoreCase);
            bool showInNavBar = displayLocation.Equals("NavBar", StringComparison.OrdinalIgnoreCase) ||
                                displayLocation.Equals("Both", StringComparison.OrdinalIgnoreCase);

            if (newsContent.Alerts != null && newsContent.Alerts.Count > 0)
            {
                App.LogErrorToFile($"[LoadAlertsAsync] Found {newsContent.Alerts.Count} alerts in newsContent");

                // Delegate filtering to NewsUIService
                var activeAlerts = _newsUIService.GetActiveAlerts(newsContent);
                // Only alerts NewsUIService reports as active are shown, so the count here can be
                // lower than the count in the content.
                App.LogErrorToFile($"[LoadAlertsAsync] GetActiveAlerts returned {activeAlerts.Count} active alerts");

                // Set alerts on the right AlertsControl based on setting
                if (showInNews)
                {
                    _mainWindow.AlertNotification.ViewModel.SetAlerts(activeAlerts);
                }
                else
                {
                    _mainWindow.AlertNotification.ViewModel.ClearAlerts();
                }

                // NavBar alert control
                if (showInNavBar && _mainWindow.NavBarNewsAlert != null)
                {
                    _mainWindow.NavBarNewsAlert.ViewModel.SetAlerts(activeAlerts);
                }
                else if (_mainWindow.NavBarNewsAlert != null)
                {
                    _mainWindow.NavBarNewsAlert.ViewModel.ClearAlerts();
                }

                App.LogErrorToFile($"[LoadAlertsAsync] SetAlerts called - News: {showInNews}, NavBar: {showInNavBar}");
            }
            else
            {
                App.LogErrorToFile($"[LoadAlertsAsync] No alerts in newsContent - clearing");
                // With no alerts, both controls are emptied whatever the display location setting
                // is.
                _mainWindow.AlertNotification.ViewModel.ClearAlerts();
                _mainWindow.NavBarNewsAlert?.ViewModel.ClearAlerts();
            }
        }

        /// <summary>
        /// Passes the content to NewsUIService for display, then sets the local flag and raises
        /// ServerStatusChanged. "ONLINE" or any other spelling counts as offline.
        /// </summary>
        private void UpdateServerStatus(NewsContent newsContent)
        {
            // Delegate to NewsUIService
            _newsUIService.UpdateServerStatus(newsContent);

            // Update local state
            IsServerOnline = (newsContent.ServerStatus == "Online" || newsContent.ServerStatus == "online");
            ServerStatusChanged?.Invoke(this, IsServerOnline);

            App.LogErrorToFile($"NewsManager: Server status updated (Online: {IsServerOnline})");
        }

        /// <summary>
        /// Passes only the My Account, webpage, patch notes and bug report URLs from the content;
        /// every other position in the UpdateUrls call gets an empty string or false.
        /// </summary>
        private void UpdateUrls(NewsContent newsContent)
        {
            // Update LauncherConfigurationService with URLs from NewsContent
            _mainWindow.LauncherConfigService?.UpdateUrls(
                newsContent.MyAccountUrl,
                newsContent.WebpageUrl,
                "",
                newsContent.PatchNotesUrl,
                newsContent.ReportBugUrl,
                "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
                false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false
            );

            App.LogErrorToFile("NewsManager: URLs updated from news content via LauncherConfigurationService");
        }
    }

    /// <summary>
    /// Stores manifests as indented JSON files under the app data cache directory. Failures inside
    /// the try blocks are written to the console; LoadAsync then returns null, and SaveAsync
    /// returns without rethrowing.
    /// </summary>
    internal static class NewsManifestCache
    {
        /// <summary>
        /// One file per app and environment key (the environment id and the language); a key
        /// containing path characters changes where the file is written.
        /// </summary>
        public static string CacheFilePath(long appId, string environment)
        {
            // For example, app 12 with environment "live" maps to
            // NewsManifests/news_manifest_12_live.json.
            return Path.Combine(Utility.GetAppDataCacheDirectory(), "NewsManifests", $"news_manifest_{appId}_{environment}.json");
        }

        public static async Task SaveAsync(long appId, string environment, NewsManifestJSON json)
        {
            // This runs outside the try block, so an error while creating the directory reaches
            // the caller instead of being logged.
            Directory.CreateDirectory(Path.GetDirectoryName(CacheFilePath(appId, environment)));
            try
            {
                string serialized = JsonConvert.SerializeObject(json, Formatting.Indented, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                });
                await File.WriteAllTextAsync(CacheFilePath(appId, environment), serialized);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error saving news manifest: {ex.Message}");
            }
        }

        public static async Task<NewsManifestJSON> LoadAsync(long appId, string environment)
        {
            try
            {
                // A missing file returns null, the same result a caller gets for unreadable
                // content.
                if (!File.Exists(CacheFilePath(appId, environment)))
                {
                    return null;
                }

                string content = await File.ReadAllTextAsync(CacheFilePath(appId, environment));
                // Empty or whitespace-only files also count as having no manifest.
                if (string.IsNullOrWhiteSpace(content))
                {
                    return null;
                }

                return JsonConvert.DeserializeObject<NewsManifestJSON>(content, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                });
            }
            catch (Exception ex)
            {
                // Any read or parse error yields null, so callers cannot tell a corrupt file from
                // a missing one.
                Console.WriteLine($"Error deserializing news manifest: {ex.Message}");
                return null;
            }
        }
    }
