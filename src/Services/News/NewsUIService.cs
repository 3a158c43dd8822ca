/*
 * Builds and refreshes the news area of the main window: the main slideshow story, the sub-news
 * tiles below it, an optional pinned panel, and the list of alerts that are currently in their
 * display window. UpdateAllSubNewsControls clears the tiles and both panels. When
 * ThemeManager.IsPinSubNewsToBottom is set, it pins up to two square tiles, then packs the rest
 * into centered three-slot rows, with banner and full-width tiles on their own lines. Each tile is
 * filled only when its Loaded event fires, which also records it in _subNewsControlList; the pause
 * and resume methods walk that list to drop and reload images. UpdateNewsElement fades the story
 * out, sets the layout flag that the image and video helpers read, rebinds one shared click
 * handler and fills the view-model text before fading back in.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using GameLauncher.Extensions;
using GameLauncher.Models.News;
using GameLauncher.Views.News;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace GameLauncher.Services.News
{
    using App = global::GameLauncher.App;
    /// <summary>
    /// Methods that do not go through Dispatcher.UIThread themselves touch Avalonia controls
    /// directly, so callers must already be on the UI thread.
    /// </summary>
    public class NewsUIService
    {
        /// <summary>
        /// Fallback image. Utility.LoadImageAsync gets it when a story image fails, and it is
        /// loaded directly when a story has no image URL.
        /// </summary>
        private const string DEFAULT_NEWS_IMAGE = "pack://application:,,,/Resources/Images/Game Launcher Logos/Game Launcher - 2K Full Logo with Background.png";
        private readonly MainWindow _mainWindow;
        /// <summary>
        /// The one click handler currently attached to the main story's image and text panels. It
        /// is kept so it can be detached before the next story's handler is attached; otherwise
        /// clicks would fire for every story shown since.
        /// </summary>
        private EventHandler<PointerPressedEventArgs> _mouseButtonEventHandler;
        /// <summary>
        /// Null when the window has no current app or any step of the chain is null. It is passed
        /// to OpenURL and to tile view models as the app id.
        /// </summary>
        private System.Nullable<long> CurrentAppId => _mainWindow?.CurrentApp?.App?.Id;

        /// <summary>
        /// Tiles in the order their Loaded events fired, both row tiles and pinned tiles. The pause
        /// and resume methods walk this list.
        /// </summary>
        private List<SubNewsControl> _subNewsControlList = new List<SubNewsControl>();
        /// <summary>
        /// Per-tile click handlers, which ClearAllSubNewsControls removes from their tiles before
        /// the list is emptied.
        /// </summary>
        private Dictionary<SubNewsControl, EventHandler<PointerPressedEventArgs>> _subNewsEventHandlers = new Dictionary<SubNewsControl, EventHandler<PointerPressedEventArgs>>();
        /// <summary>
        /// Positions in the incoming sub-news list that were moved to the pinned panel, so the
        /// row-building loop skips them instead of showing them twice.
        /// </summary>
        private readonly HashSet<int> _pinnedSubNewsIndices = new HashSet<int>();

        public NewsUIService(MainWindow mainWindow)
        {
            // Every method dereferences _mainWindow without a check, so a null window is rejected
            // here.
            _mainWindow = mainWindow ?? throw new ArgumentNullException(nameof(mainWindow));
        }

        /// <summary>
        /// Rebuilds the lower news area from scratch. A row holds three slots: a square tile takes
        /// one and a WideSize 2 tile takes two. Example: square, wide2, square, square. The first
        /// square opens a row (1 slot), and wide2 fits (1+2=3) and flushes it. The next two squares
        /// form a second row that the final flush closes. Result: [square, wide2], [square,
        /// square].
        /// </summary>
        public void UpdateAllSubNewsControls(List<Models.News.SubNews> subNewsList)
        {
            // Clearing first also empties _pinnedSubNewsIndices and the pinned panel, so a null or
            // empty list leaves both areas blank.
            ClearAllSubNewsControls();

            if (subNewsList == null || subNewsList.Count == 0)
            {
                return;
            }

            // Must run before the loop, because it fills _pinnedSubNewsIndices, which the loop
            // consults.
            UpdatePinnedSubNews(subNewsList);

            WrapPanel currentRow = null;
            int slotsUsed = 0;

            // Local function that shares currentRow and slotsUsed with the loop. It adds the open
            // row to Content_Inferior and resets both; with no row open it does nothing, so
            // calling it twice is harmless.
            void FlushRow()
            {
                if (currentRow != null)
                {
                    _mainWindow.Content_Inferior.Children.Add(currentRow);
                    currentRow = null;
                    slotsUsed = 0;
                }
            }

            for (int i = 0; i < subNewsList.Count; i++)
            {
                if (_pinnedSubNewsIndices.Contains(i))
                {
                    continue;
                }

                Models.News.SubNews sub = subNewsList[i];

                // Banner tiles are checked before the wide flags. Like WideSize 3 tiles, they
                // close the open row so they keep list order on a line of their own, added
                // straight to Content_Inferior because no panel is passed.
                if (sub.UseBannerLayout)
                {
                    FlushRow();
                    CreateSubNewsElement(sub, i, false, null, isBanner: true);
                }
                else if (sub.UseWideLayout && sub.WideSize == 3)
                {
                    // A WideSize 3 tile fills a whole line, so any partly filled row is closed
                    // first.
                    FlushRow();
                    CreateSubNewsElement(sub, i, true);
                }
                else if (sub.UseWideLayout && sub.WideSize == 2)
                {
                    // A two-slot tile fits only when at most one slot is used. With two used,
                    // 2+2=4 exceeds 3, so the row is flushed and the tile starts a new one.
                    if (slotsUsed + 2 > 3) FlushRow();
                    // Rows are centered horizontal WrapPanels created on demand, so a row exists
                    // only once a tile is placed in it.
                    if (currentRow == null) currentRow = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Center, Orientation = Orientation.Horizontal };
                    CreateSubNewsElement(sub, i, false, currentRow, isWide2: true);
                    slotsUsed += 2;
                    if (slotsUsed >= 3) FlushRow();
                }
                else
                {
                    // Square tiles take one slot, and so do wide tiles whose WideSize is neither 2
                    // nor 3. A row is flushed as soon as it reaches three slots.
                    if (slotsUsed + 1 > 3) FlushRow();
                    if (currentRow == null) currentRow = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Center, Orientation = Orientation.Horizontal };
                    CreateSubNewsElement(sub, i, false, currentRow);
                    slotsUsed += 1;
                    if (slotsUsed >= 3) FlushRow();
                }
            }

            // Closes a partly filled last row, for example a single trailing square tile.
            FlushRow();
        }

        /// <summary>
        /// Can be called from any thread. On the UI thread the clear runs inline; otherwise it is
        /// posted and happens after this method returns.
        /// </summary>
        public void ClearAllSubNews()
        {
            if (Dispatcher.UIThread.CheckAccess())
            {
                ClearAllSubNewsControls();
            }
            else
            {
                Dispatcher.UIThread.Post(() => ClearAllSubNewsControls());
            }
        }

        /// <summary>
        /// async void, so callers cannot await it, and control returns to them at the first await.
        /// The 500 ms delay matches the 0.5 s fade-out, so the old image and text are swapped while
        /// the grid is hidden.
        /// </summary>
        public async void UpdateNewsElement(Models.News.MainNews news)
        {
            if (_mainWindow.NewsSlideshow.NewsGrid != null)
            {
                _mainWindow.NewsSlideshow.NewsGrid.FadeOut(0.5);
            }
            await Task.Delay(500);

            // Both image controls are blanked, because either may still hold the previous story's
            // image.
            if (_mainWindow.NewsSlideshow.NewsImageControl != null)
            {
                _mainWindow.NewsSlideshow.NewsImageControl.Source = null;
            }
            if (_mainWindow.NewsSlideshow.NewsImageHorizontalControl != null)
            {
                _mainWindow.NewsSlideshow.NewsImageHorizontalControl.Source = null;
            }

            // This must be set before any image or video call below, because those read
            // News_UseHorizontalLayout to choose which control to fill. A null story keeps the
            // side-by-side layout.
            _mainWindow.NewsSlideshow.ViewModel.News_UseHorizontalLayout = news?.UseHorizontalImageLayout ?? false;

            // A null story, or one with ShowContent off, goes to the else branch that blanks the
            // text. That branch does not touch the click handler, so the previous one stays
            // attached.
            if (news != null && news.ShowContent)
            {
                // Video stories are handled in a callback queued on the UI thread, so the
                // thumbnail and ShowVideo run after the current dispatcher work rather than
                // inline.
                if (!string.IsNullOrEmpty(news.VideoURL) && news.ShowVideo)
                {
                    Dispatcher.UIThread.Post(() =>
                    {
                        if (!string.IsNullOrEmpty(news.ImageURL))
                        {
                            // A malformed ImageURL is only tried, not thrown on, so the thumbnail
                            // and video still load inside this posted callback.
                            _ = Uri.TryCreate(news.ImageURL, UriKind.Absolute, out _);
                            // In both branches the still image is the thumbnail derived from the
                            // video's ID, whether or not ImageURL is set.
                            string thumbnailVideoID = Models.Utility.ExtractIDFromYoutubeURL(news.VideoURL);
                            LoadNewsImageWithFallback(Models.Utility.GetVideoThumbnail(thumbnailVideoID));
                        }
                        else
                        {
                            string thumbnailVideoID = Models.Utility.ExtractIDFromYoutubeURL(news.VideoURL);
                            LoadNewsImageWithFallback(Models.Utility.GetVideoThumbnail(thumbnailVideoID));
                        }
                        // ShowVideo reads News_UseHorizontalLayout, set above, to choose which web
                        // view to show.
                        ShowVideo(news.VideoURL);
                    });
                }
                else
                {
                    // Non-video story: an empty ImageURL loads the default image. Both web views
                    // are hidden so a previous story's video is not left showing.
                    LoadNewsImageWithFallback(news.ImageURL);

                    if (_mainWindow.NewsSlideshow.WebViewControl != null)
                    {
                        _mainWindow.NewsSlideshow.WebViewControl.IsVisible = false;
                    }
                    if (_mainWindow.NewsSlideshow.WebViewHorizontalControl != null)
                    {
                        _mainWindow.NewsSlideshow.WebViewHorizontalControl.IsVisible = false;
                    }
                }

                // A story is clickable when it has a URL or opens a detail page. If both are set,
                // the handler prefers detail navigation.
                if (!string.IsNullOrEmpty(news.InteractionUrl) || news.EnableDetailNavigation)
                {
                    // The previous handler is detached from all four controls, whichever layout it
                    // used; removing a delegate that was never added to a control does nothing.
                    if (_mouseButtonEventHandler != null)
                    {
                        if (_mainWindow.NewsSlideshow.NewsImageControl != null)
                        {
                            _mainWindow.NewsSlideshow.NewsImageControl.PointerPressed -= _mouseButtonEventHandler;
                        }

                        if (_mainWindow.NewsSlideshow.NewsImageHorizontalControl != null)
                        {
                            _mainWindow.NewsSlideshow.NewsImageHorizontalControl.PointerPressed -= _mouseButtonEventHandler;
                        }

                        if (_mainWindow.NewsSlideshow.StackPanelControl != null)
                        {
                            _mainWindow.NewsSlideshow.StackPanelControl.PointerPressed -= _mouseButtonEventHandler;
                        }

                        if (_mainWindow.NewsSlideshow.StackPanelHorizontalControl != null)
                        {
                            _mainWindow.NewsSlideshow.StackPanelHorizontalControl.PointerPressed -= _mouseButtonEventHandler;
                        }
                    }

                    // The lambda captures this story, so each call creates a new handler bound to
                    // the story being shown.
                    _mouseButtonEventHandler = (s, e) =>
                    {
                        if (news.EnableDetailNavigation)
                        {
                            OpenNewsDetailPage(news);
                        }
                        else if (!string.IsNullOrEmpty(news.InteractionUrl))
                        {
                            Models.Utility.OpenURL(news.InteractionUrl, "link-news", $"news-{news.NewsId}", news.Title, CurrentAppId);
                        }
                    };

                    // Only the active layout's controls get the handler and the hand cursor. The
                    // other layout's cursors are reset to null so they show the default pointer.
                    if (news.UseHorizontalImageLayout)
                    {
                        if (_mainWindow.NewsSlideshow.NewsImageHorizontalControl != null)
                        {
                            _mainWindow.NewsSlideshow.NewsImageHorizontalControl.PointerPressed += _mouseButtonEventHandler;
                            _mainWindow.NewsSlideshow.NewsImageHorizontalControl.Cursor = new Cursor(StandardCursorType.Hand);
                        }
                        if (_mainWindow.NewsSlideshow.StackPanelHorizontalControl != null)
                        {
                            _mainWindow.NewsSlideshow.StackPanelHorizontalControl.PointerPressed += _mouseButtonEventHandler;
                            _mainWindow.NewsSlideshow.StackPanelHorizontalControl.Cursor = new Cursor(StandardCursorType.Hand);
                        }
                        if (_mainWindow.NewsSlideshow.NewsImageControl != null)
                        {
                            _mainWindow.NewsSlideshow.NewsImageControl.Cursor = null;
                        }
                        if (_mainWindow.NewsSlideshow.StackPanelControl != null)
                        {
                            _mainWindow.NewsSlideshow.StackPanelControl.Cursor = null;
                        }
                    }
                    else
                    {
                        if (_mainWindow.NewsSlideshow.NewsImageControl != null)
                        {
                            _mainWindow.NewsSlideshow.NewsImageControl.PointerPressed += _mouseButtonEventHandler;
                            _mainWindow.NewsSlideshow.NewsImageControl.Cursor = new Cursor(StandardCursorType.Hand);
                        }
                        if (_mainWindow.NewsSlideshow.StackPanelControl != null)
                        {
                            _mainWindow.NewsSlideshow.StackPanelControl.PointerPressed += _mouseButtonEventHandler;
                            _mainWindow.NewsSlideshow.StackPanelControl.Cursor = new Cursor(StandardCursorType.Hand);
                        }
                        if (_mainWindow.NewsSlideshow.NewsImageHorizontalControl != null)
                        {
                            _mainWindow.NewsSlideshow.NewsImageHorizontalControl.Cursor = null;
                        }
                        if (_mainWindow.NewsSlideshow.StackPanelHorizontalControl != null)
                        {
                            _mainWindow.NewsSlideshow.StackPanelHorizontalControl.Cursor = null;
                        }
                    }
                }
                else if (_mouseButtonEventHandler != null)
                {
                    if (_mainWindow.NewsSlideshow.NewsImageControl != null)
                    {
                        _mainWindow.NewsSlideshow.NewsImageControl.PointerPressed -= _mouseButtonEventHandler;
                        _mainWindow.NewsSlideshow.NewsImageControl.Cursor = null;
                    }
                    if (_mainWindow.NewsSlideshow.NewsImageHorizontalControl != null)
                    {
                        _mainWindow.NewsSlideshow.NewsImageHorizontalControl.PointerPressed -= _mouseButtonEventHandler;
                        _mainWindow.NewsSlideshow.NewsImageHorizontalControl.Cursor = null;
                    }
                    if (_mainWindow.NewsSlideshow.StackPanelControl != null)
                    {
                        _mainWindow.NewsSlideshow.StackPanelControl.PointerPressed -= _mouseButtonEventHandler;
                        _mainWindow.NewsSlideshow.StackPanelControl.Cursor = null;
                    }
                    if (_mainWindow.NewsSlideshow.StackPanelHorizontalControl != null)
                    {
                        _mainWindow.NewsSlideshow.StackPanelHorizontalControl.PointerPressed -= _mouseButtonEventHandler;
                        _mainWindow.NewsSlideshow.StackPanelHorizontalControl.Cursor = null;
                    }
                }

                // The text fields are cleared first, so one whose Show flag is off does not keep the
                // previous story's value in the view model.
                _mainWindow.NewsSlideshow.ViewModel.News_Header = "";
                _mainWindow.NewsSlideshow.ViewModel.News_Title = "";
                _mainWindow.NewsSlideshow.ViewModel.News_SubTitle = "";
                _mainWindow.NewsSlideshow.ViewModel.News_Date = "";
                _mainWindow.NewsSlideshow.ViewModel.News_ButtonContent = "";
                if (news.ShowHeader)
                {
                    _mainWindow.NewsSlideshow.ViewModel.News_Header = news.Header;
                }

                if (news.ShowTitle)
                {
                    _mainWindow.NewsSlideshow.ViewModel.News_Title = news.Title;
                }

                if (news.ShowSubTitle)
                {
                    // Color.Parse throws on an unrecognised string, and the empty catch leaves the
                    // previous foreground while the subtitle text is still set. With no
                    // SubtitleColor the foreground is also left as it was.
                    try
                    {
                        if (!string.IsNullOrEmpty(news.SubtitleColor))
                        {
                            _mainWindow.NewsSlideshow.ViewModel.News_SubTitleForeground = new SolidColorBrush(Color.Parse(news.SubtitleColor));
                        }
                    }
                    catch { }
                    _mainWindow.NewsSlideshow.ViewModel.News_SubTitle = news.Subtitle;
                }

                if (news.ShowDate && news.Date.HasValue)
                {
                    // The date is shown in local time, month first. The '/' in the format string
                    // becomes the current culture's date separator.
                    _mainWindow.NewsSlideshow.ViewModel.News_Date = news.Date.Value.ToLocalTime().ToString("MM/dd/yyyy");
                }

                // No flag governs Content, so it is not part of the reset above and is always
                // overwritten here.
                _mainWindow.NewsSlideshow.ViewModel.News_Content = news.Content;

                // The button label appears only when there is a URL to open; otherwise
                // News_ButtonContent stays empty from the reset.
                if (news.ShowButton && !string.IsNullOrEmpty(news.InteractionUrl))
                {
                    _mainWindow.NewsSlideshow.ViewModel.News_ButtonContent = news.ButtonLabel;
                }

                if (_mainWindow.LauncherConfigService != null)
                {
                    // Set only in this branch, even to a null or empty URL; a hidden story leaves
                    // the earlier value in place.
                    _mainWindow.LauncherConfigService.NewsCurrentUrl = news.InteractionUrl;
                }
            }
            else
            {
                // Hidden or null story: all text is blanked, including News_Content. No image is
                // loaded, so both image controls stay empty from the reset at the top.
                _mainWindow.NewsSlideshow.ViewModel.News_Header = "";
                _mainWindow.NewsSlideshow.ViewModel.News_Title = "";
                _mainWindow.NewsSlideshow.ViewModel.News_SubTitle = "";
                _mainWindow.NewsSlideshow.ViewModel.News_Date = "";
                _mainWindow.NewsSlideshow.ViewModel.News_Content = "";
                _mainWindow.NewsSlideshow.ViewModel.News_ButtonContent = "";
            }

            if (_mainWindow.NewsSlideshow.NewsGrid != null)
            {
                // Reached on every path, so the grid fades back in even for a hidden story. A
                // posted video thumbnail may still be loading when it does.
                _mainWindow.NewsSlideshow.NewsGrid.FadeIn(0.5);
            }
        }

        /// <summary>
        /// Keeps the alerts to show now. An alert passes when IsActive is set, its start time has
        /// been reached, its end time has not passed and its Message is not empty. Both bounds are
        /// inclusive: an alert whose ShowFromDate equals the current instant is kept. Returns an
        /// empty list rather than null, and each decision is written to the error log file.
        /// </summary>
        public List<Models.News.Alert> GetActiveAlerts(Models.News.NewsContent newsContent)
        {
            App.LogErrorToFile("[GetActiveAlerts] Starting alert filtering");

            if (newsContent == null || newsContent.Alerts == null || newsContent.Alerts.Count == 0)
            {
                App.LogErrorToFile("[GetActiveAlerts] No alerts found in newsContent");
                return new List<Models.News.Alert>();
            }

            App.LogErrorToFile($"[GetActiveAlerts] Total alerts in manifest: {newsContent.Alerts.Count}");

            var activeAlerts = new List<Models.News.Alert>();
            foreach (var alert in newsContent.Alerts)
            {
                App.LogErrorToFile($"[GetActiveAlerts] Checking alert - IsActive: {alert.IsActive}, Message: {alert.Message}");

                if (!alert.IsActive)
                {
                    App.LogErrorToFile("[GetActiveAlerts] Alert skipped - IsActive is false");
                    continue;
                }

                // A date without its flag, or a flag without a date, imposes no start limit; the
                // same holds for the end limit below.
                if (alert.ShowFromDateTime && alert.ShowFromDate.HasValue)
                {
                    App.LogErrorToFile($"[GetActiveAlerts] Checking ShowFromDate: {alert.ShowFromDate}, Current: {DateTime.UtcNow}");
                    if (DateTimeOffset.UtcNow < alert.ShowFromDate.Value)
                    {
                        App.LogErrorToFile("[GetActiveAlerts] Alert skipped - ShowFromDate not reached");
                        continue;
                    }
                }

                if (alert.ShowUntilDateTime && alert.ShowUntilDate.HasValue)
                {
                    App.LogErrorToFile($"[GetActiveAlerts] Checking ShowUntilDate: {alert.ShowUntilDate}, Current: {DateTime.UtcNow}");
                    if (DateTimeOffset.UtcNow > alert.ShowUntilDate.Value)
                    {
                        App.LogErrorToFile("[GetActiveAlerts] Alert skipped - ShowUntilDate exceeded");
                        continue;
                    }
                }

                if (!string.IsNullOrEmpty(alert.Message))
                {
                    App.LogErrorToFile("[GetActiveAlerts] Alert ADDED to active list");
                    activeAlerts.Add(alert);
                }
                else
                {
                    App.LogErrorToFile("[GetActiveAlerts] Alert skipped - empty message");
                }
            }

            App.LogErrorToFile($"[GetActiveAlerts] Returning {activeAlerts.Count} active alerts");
            return activeAlerts;
        }

        public void UpdateServerStatus(Models.News.NewsContent newsContent)
        {
        }

        /// <summary>
        /// Frees the images rather than pausing them: both main image controls and each listed tile
        /// image get a null Source, and a playing slideshow is stopped. The work is posted, so it
        /// happens after this call returns; the try covers only the posting, not the callback.
        /// </summary>
        public void PauseAllGifAnimations()
        {
            try
            {
                Dispatcher.UIThread.Post(() =>
                {
                    if (_mainWindow.NewsSlideshow.NewsImageControl != null)
                    {
                        _mainWindow.NewsSlideshow.NewsImageControl.Source = null;
                    }
                    if (_mainWindow.NewsSlideshow.NewsImageHorizontalControl != null)
                    {
                        _mainWindow.NewsSlideshow.NewsImageHorizontalControl.Source = null;
                    }

                    foreach (SubNewsControl control in _subNewsControlList)
                    {
                        // Tiles without a view model are skipped and keep their image.
                        if (control?.ViewModel != null)
                        {
                            if (control.SubNewsImageControl != null)
                            {
                                control.SubNewsImageControl.Source = null;
                            }
                        }
                    }

                    // ResumeAllGifAnimations calls PlaySlideShow(true) under the same
                    // IsSlideshowPlaying check.
                    if (NewsManager.Instance.IsSlideshowPlaying)
                    {
                        NewsManager.Instance.PlaySlideShow(false);
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reloads the current main story image and the sub-news tiles, and restarts the slideshow.
        /// Each sub-news control is reloaded with the sub-news it was loaded with, since the
        /// controls are listed in load order and pinned tiles are taken out of the rows.
        /// </summary>
        public void ResumeAllGifAnimations()
        {
            try
            {
                Dispatcher.UIThread.Post(() =>
                {
                    if (NewsManager.Instance.IsSlideshowPlaying)
                    {
                        NewsManager.Instance.PlaySlideShow(true);
                    }

                    var content = NewsManager.Instance.CurrentNewsContent;
                    int index = NewsManager.Instance.CurrentNewsIndex;

                    // The index is range-checked against News. A story with an empty ImageURL
                    // keeps the null Source set on pause. For a video story with ImageURL set,
                    // this loads ImageURL, not the video thumbnail shown before.
                    if (content?.News != null && index >= 0 && index < content.News.Count)
                    {
                        var currentNews = content.News[index];
                        if (!string.IsNullOrEmpty(currentNews.ImageURL))
                        {
                            LoadNewsImageWithFallback(currentNews.ImageURL);
                        }
                    }

                    if (content?.SubNews != null)
                    {
                        // The loop stops at the shorter of the two lists. Only tiles whose
                        // sub-news has a non-empty ImageURL are refreshed, and AppIconUrl is
                        // re-read from the current app before the model is reapplied.
                        for (int i = 0; i < _subNewsControlList.Count && i < content.SubNews.Count; i++)
                        {
                            var control = _subNewsControlList[i];
                            var subNews = (Models.News.SubNews)control?.Tag;
                            if (control?.ViewModel != null)
                            {
                                if (!string.IsNullOrEmpty(subNews.ImageURL))
                                {
                                    control.ViewModel.AppIconUrl = _mainWindow.CurrentApp?.App?.AppearanceSettings?.IconUrl ?? string.Empty;
                                    control.ViewModel.UpdateFromModelAsync(subNews);
                                }
                            }
                        }
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs from a tile's Loaded handler. It pushes the app icon, app id and sub-news into the
        /// view model, stores the model in Tag for ResumeAllGifAnimations, and lists the tile once.
        /// Loaded can fire again when a tile is re-attached, and the Contains check stops a
        /// duplicate entry. An exception leaves the tile without a Tag and unlisted.
        /// </summary>
        private void UpdateSubNewsControlUI(SubNewsControl control, Models.News.SubNews subNews, int index)
        {
            try
            {
                if (control.ViewModel != null)
                {
                    control.ViewModel.AppIconUrl = _mainWindow.CurrentApp?.App?.AppearanceSettings?.IconUrl ?? string.Empty;
                    control.ViewModel.AppId = CurrentAppId;
                    control.ViewModel.UpdateFromModelAsync(subNews);
                }

                control.Tag = subNews;
                if (!_subNewsControlList.Contains(control))
                {
                    _subNewsControlList.Add(control);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Detaches the recorded tile handlers, then empties the tile list, the pinned index set
        /// and both panels. It touches controls directly; ClearAllSubNews is the thread-aware entry
        /// point.
        /// </summary>
        private void ClearAllSubNewsControls()
        {
            foreach (SubNewsControl control in _subNewsControlList)
            {
                if (_subNewsEventHandlers.ContainsKey(control))
                {
                    control.PointerPressed -= _subNewsEventHandlers[control];
                    _subNewsEventHandlers.Remove(control);
                }
            }

            _subNewsControlList.Clear();
            _pinnedSubNewsIndices.Clear();

            if (_mainWindow.Content_Inferior != null)
            {
                _mainWindow.Content_Inferior.Children.Clear();
            }

            if (_mainWindow.PinnedSubNewsContent != null)
            {
                _mainWindow.PinnedSubNewsContent.Children.Clear();
            }
        }

        /// <summary>
        /// With the theme setting on, the first two sub-news that are neither banner nor wide are
        /// pinned, in list order, at a fixed 260 by 160. Example: [banner, square A, wide, square
        /// B, square C] pins A and B (indices 1 and 3), and C stays in the rows. With the setting
        /// off, or with no pinned panel, nothing is pinned and the index set stays empty.
        /// </summary>
        private void UpdatePinnedSubNews(List<Models.News.SubNews> subNewsList)
        {
            _pinnedSubNewsIndices.Clear();

            StackPanel pinnedPanel = _mainWindow.PinnedSubNewsContent;
            if (pinnedPanel == null)
            {
                return;
            }

            pinnedPanel.Children.Clear();

            if (!Models.Window.ThemeManager.IsPinSubNewsToBottom)
            {
                return;
            }

            // Wide tiles are excluded whatever their WideSize, including sizes that the row loop
            // lays out as squares.
            var squareItems = subNewsList
                .Where(s => !s.UseBannerLayout && !s.UseWideLayout)
                .Take(2)
                .ToList();

            _pinnedSubNewsIndices.Clear();
            foreach (Models.News.SubNews sub in squareItems)
            {
                // IndexOf returns the first matching position, so two entries that compare equal
                // map to the same index.
                int originalIndex = subNewsList.IndexOf(sub);
                if (originalIndex >= 0)
                {
                    _ = _pinnedSubNewsIndices.Add(originalIndex);
                }
            }

            for (int idx = 0; idx < squareItems.Count; idx++)
            {
                Models.News.SubNews subNews = squareItems[idx];
                // Per-iteration copy for the Loaded lambda. It is the position among pinned tiles
                // (0 or 1), not the index in the list.
                int capturedIndex = idx;

                var subNewsControl = new SubNewsControl
                {
                    Width = 260,
                    Height = 160,
                    Margin = new Thickness(0),
                };

                subNewsControl.Loaded += (s, e) => UpdateSubNewsControlUI(subNewsControl, subNews, capturedIndex);

                // Pinned tiles open their URL directly on click and tag it with DisplayOrder.
                // These handlers are not recorded in _subNewsEventHandlers, so they stay on
                // controls that are later dropped when the panel is cleared.
                if (subNews.IsInteractable && !string.IsNullOrWhiteSpace(subNews.InteractionUrl))
                {
                    subNewsControl.PointerPressed += (s, e) => Models.Utility.OpenURL(subNews.InteractionUrl, "link-news", $"sub-news-{subNews.DisplayOrder}", subNews.Title, CurrentAppId);
                }

                pinnedPanel.Children.Add(subNewsControl);
            }
        }

        /// <summary>
        /// Sizes a tile by kind and leaves filling to Loaded. isBanner is checked before isWide, so
        /// it wins if both are set. A square is 384 wide with a 10-unit right margin, so two take
        /// 788, the same as one 778-wide two-slot tile plus its margin, and mixed rows line up.
        /// With no targetPanel, the tile goes straight into Content_Inferior as its own line.
        /// </summary>
        private void CreateSubNewsElement(Models.News.SubNews subNews, int index, bool isWide, WrapPanel targetPanel = null, bool isBanner = false, bool isWide2 = false)
        {
            var subNewsControl = new SubNewsControl();

            if (isBanner)
            {
                subNewsControl.HorizontalAlignment = HorizontalAlignment.Stretch;
                subNewsControl.Height = 130;
                subNewsControl.Margin = new Thickness(0, 0, 0, 10);
            }
            else if (isWide)
            {
                subNewsControl.HorizontalAlignment = HorizontalAlignment.Stretch;
                subNewsControl.Height = 235;
                subNewsControl.Margin = new Thickness(0, 0, 0, 10);
            }
            else if (isWide2)
            {
                subNewsControl.Width = 778;
                subNewsControl.Height = 235;
                subNewsControl.Margin = new Thickness(0, 0, 10, 0);
            }
            else
            {
                subNewsControl.Width = 384;
                subNewsControl.Height = 235;
                subNewsControl.Margin = new Thickness(0, 0, 10, 0);
            }

            // A tile placed in a row is filled only after FlushRow attaches that row to
            // Content_Inferior and the tile is loaded.
            subNewsControl.Loaded += (s, e) => UpdateSubNewsControlUI(subNewsControl, subNews, index);

            if (targetPanel != null)
            {
                targetPanel.Children.Add(subNewsControl);
            }
            else
            {
                _mainWindow.Content_Inferior.Children.Add(subNewsControl);
            }
        }

        /// <summary>
        /// An empty or whitespace URL goes straight to the default image. Otherwise Invoke reads
        /// the layout flag on the UI thread, inline if already there or blocking if not, and the
        /// load starts with DEFAULT_NEWS_IMAGE as fallback.
        /// </summary>
        private void LoadNewsImageWithFallback(string imageUrl)
        {
            if (string.IsNullOrWhiteSpace(imageUrl))
            {
                LoadNewsImageFromUrl(DEFAULT_NEWS_IMAGE);
                return;
            }

            Image targetImageControl = null;

            Dispatcher.UIThread.Invoke(() =>
            {
                if (_mainWindow.NewsSlideshow.ViewModel.News_UseHorizontalLayout)
                {
                    targetImageControl = _mainWindow.NewsSlideshow.NewsImageHorizontalControl;
                }
                else
                {
                    targetImageControl = _mainWindow.NewsSlideshow.NewsImageControl;
                }
            });

            // With no control for the current layout, nothing is loaded.
            if (targetImageControl != null)
            {
                Models.Utility.LoadImageAsync(imageUrl, targetImageControl, DEFAULT_NEWS_IMAGE);
            }
        }

        /// <summary>
        /// Loads a fixed URL with no fallback. If choosing the control or starting the load throws,
        /// both image controls are blanked through a post, so the failure leaves no image rather
        /// than a stale one.
        /// </summary>
        private void LoadNewsImageFromUrl(string imageUrl)
        {
            try
            {
                Image targetImageControl = null;

                Dispatcher.UIThread.Invoke(() =>
                {
                    if (_mainWindow.NewsSlideshow.ViewModel.News_UseHorizontalLayout)
                    {
                        targetImageControl = _mainWindow.NewsSlideshow.NewsImageHorizontalControl;
                    }
                    else
                    {
                        targetImageControl = _mainWindow.NewsSlideshow.NewsImageControl;
                    }
                });

                if (targetImageControl != null)
                {
                    Models.Utility.LoadImageAsync(imageUrl, targetImageControl);
                }
            }
            catch
            {
                Dispatcher.UIThread.Post(() =>
                {
                    if (_mainWindow.NewsSlideshow.NewsImageControl != null)
                    {
                        _mainWindow.NewsSlideshow.NewsImageControl.Source = null;
                    }
                    if (_mainWindow.NewsSlideshow.NewsImageHorizontalControl != null)
                    {
                        _mainWindow.NewsSlideshow.NewsImageHorizontalControl.Source = null;
                    }
                });
            }
        }

        /// <summary>
        /// Once the slideshow's navigationCompleted is set, only the web view for the current
        /// layout is made visible, and URL is not used. Before that, an embed URL with autoplay is
        /// built from the video ID and handed to the view model.
        /// </summary>
        private void ShowVideo(string URL)
        {
            if (_mainWindow.NewsSlideshow.navigationCompleted)
            {
                if (_mainWindow.NewsSlideshow.ViewModel.News_UseHorizontalLayout)
                {
                    if (_mainWindow.NewsSlideshow.WebViewHorizontalControl != null)
                    {
                        _mainWindow.NewsSlideshow.WebViewHorizontalControl.IsVisible = true;
                    }
                }
                else
                {
                    if (_mainWindow.NewsSlideshow.WebViewControl != null)
                    {
                        _mainWindow.NewsSlideshow.WebViewControl.IsVisible = true;
                    }
                }
            }
            else
            {
                // A null ID concatenates as empty, giving an embed URL with no ID segment.
                string? videoId = Models.Utility.ExtractIDFromYoutubeURL(URL);

                string fullURL = "https://www.youtube.com/embed/" + videoId + "?autoplay=1";

                _mainWindow.NewsSlideshow.ViewModel.News_SetVideo(new Uri(fullURL));
            }
        }

        /// <summary>
        /// Gives the story a generated NewsId when it has none, so later tracking tags have a
        /// value, and opens its article page. The URL is opened only from the catch block.
        /// </summary>
        private void OpenNewsDetailPage(Models.News.MainNews news)
        {
            try
            {
                if (string.IsNullOrEmpty(news.NewsId))
                {
                    news.NewsId = Guid.NewGuid().ToString();
                }
                Navigation.NavigationService.Instance.NavigateToNewsDetail(news);
            }
            catch (Exception)
            {
                // When navigation throws, the story's URL is opened instead, with a null app id
                // and the possibly generated NewsId in the tracking tag.
                if (!string.IsNullOrEmpty(news.InteractionUrl))
                {
                    Models.Utility.OpenURL(news.InteractionUrl, "link-news", $"news-{news.NewsId}", news.Title, null);
                }
            }
        }
    }
}
