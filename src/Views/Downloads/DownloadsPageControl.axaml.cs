/*
 * Code-behind for the downloads page. It creates its view model on first attach, listens to the
 * DownloadStateManager singleton while it is in the visual tree, and stops listening when
 * detached. From the download history it builds a completed-downloads list with one row per app,
 * each row carrying play and remove callbacks. Row icons load in a later dispatcher pass, once the
 * item containers exist. Play selects the game and navigates away; remove deletes history entries
 * and rebuilds the list. The game-information section shows how long ago the current or
 * downloading app was updated.
 */
using Avalonia.Controls;
using GameLauncher.Models.App;
using System.Linq;
using System;
using System.Runtime.CompilerServices;

namespace GameLauncher.Views.Downloads
{
    /// <summary>
    /// Downloads page showing download status, queue and completed downloads
    /// </summary>
    using Avalonia.Controls;
    using Avalonia.Input;
    using GameLauncher.Localization;
    using GameLauncher.Models.Downloads;
    using Avalonia.Media;
    using Avalonia.Media.Imaging;
    using Avalonia.Threading;
    using Avalonia.Interactivity;
    using Avalonia.VisualTree;
    using GameLauncher.Services.Navigation;
    using GameLauncher.ViewModels.Downloads;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Linq;

    public partial class DownloadsPageControl : UserControl, INotifyPropertyChanged, ILocalizable
    {
        /// <summary>
        /// Hides the inherited PropertyChanged member with one of the INotifyPropertyChanged
        /// delegate type, so listeners that go through that interface subscribe here.
        /// </summary>
        public new event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Resolved again on every read. It is null when the app is not using a classic desktop
        /// lifetime or when the main window is not a MainWindow.
        /// </summary>
        private MainWindow? mainWindow => (Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow as MainWindow;
        /// <summary>
        /// Created only once, on the first attach, and kept through later detach and reattach
        /// cycles so the page keeps its view-model state.
        /// </summary>
        private DownloadsPageViewModel? _viewModel;

        public DownloadsPageControl()
        {
            Console.WriteLine("[DOWNLOADSPAGECONTROL] Constructor called");
            GameLauncher.App.LogErrorToFile("DownloadsPageControl: Constructor called");

            // Must run before the banner load and RefreshLocalization below, because both use
            // named controls that InitializeComponent sets up.
            InitializeComponent();
            LocalizationManager.Register(this);
            LoadDefaultBannerImage();

            // Subscriptions to the singleton wait until attach, so the manager's event lists do
            // not hold this control while it is off-screen.
            AttachedToVisualTree += OnControlAttached;
            DetachedFromVisualTree += OnControlDetached;

            RefreshLocalization();

            Console.WriteLine("[DOWNLOADSPAGECONTROL] Constructor completed");
            GameLauncher.App.LogErrorToFile("DownloadsPageControl: Constructor completed");
        }

        private void OnControlAttached(object? sender, Avalonia.VisualTreeAttachmentEventArgs e)
        {
            // Create and set up ViewModel
            if (_viewModel == null)
            {
                // Fully qualified here, although the ViewModels.Downloads namespace is already
                // imported above.
                _viewModel = new GameLauncher.ViewModels.Downloads.DownloadsPageViewModel();
            }

            // DataContext is assigned on every attach, so a reattached control binds again to the
            // same kept view model.
            DataContext = _viewModel;

            // These seven subscriptions are matched one-for-one by the removals in
            // OnControlDetached; each attach/detach pair leaves no extra handler behind.
            DownloadStateManager.Instance.DownloadStarted += OnDownloadStarted;
            DownloadStateManager.Instance.DownloadCompleted += OnDownloadCompleted;
            DownloadStateManager.Instance.DownloadFailed += OnDownloadFailed;
            DownloadStateManager.Instance.DownloadCancelled += OnDownloadCancelled;
            DownloadStateManager.Instance.DownloadStateChanged += OnDownloadStateChanged;
            DownloadStateManager.Instance.QueueChanged += OnQueueChanged;
            DownloadStateManager.Instance.HistoryChanged += OnHistoryChanged;
        }

        /// <summary>
        /// Removes exactly the handlers added in OnControlAttached. A handler that was never added
        /// is simply not found.
        /// </summary>
        private void OnControlDetached(object? sender, Avalonia.VisualTreeAttachmentEventArgs e)
        {
            DownloadStateManager.Instance.DownloadStarted -= OnDownloadStarted;
            DownloadStateManager.Instance.DownloadCompleted -= OnDownloadCompleted;
            DownloadStateManager.Instance.DownloadFailed -= OnDownloadFailed;
            DownloadStateManager.Instance.DownloadCancelled -= OnDownloadCancelled;
            DownloadStateManager.Instance.DownloadStateChanged -= OnDownloadStateChanged;
            DownloadStateManager.Instance.QueueChanged -= OnQueueChanged;
            DownloadStateManager.Instance.HistoryChanged -= OnHistoryChanged;
        }

        private void LoadDefaultBannerImage()
        {
            try
            {
                // Exceptions are caught below and written only to the console. If the Image
                // control is missing, the loaded bitmap is discarded.
                var bitmap = AvaloniaBrireTro.Helpers.ImageHelper.LoadFromResource("/Assets/Images/Examples/example_banner_game_launcher.png");
                if (DefaultBannerImage != null)
                {
                    DefaultBannerImage.Source = bitmap;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to load default banner image: {ex.Message}");
            }
        }

        private void UpdateActiveDownloadStatus()
        {
            // Update ViewModel with current queue and completed info
            if (_viewModel != null)
            {
                // The completed count set here is the raw history length, including failed and
                // duplicate entries. UpdateCompletedDownloadsList then overwrites it with the
                // filtered count. Example: two completed entries for app 5 plus one failed entry
                // set 3 here and then 1.
                var completed = DownloadStateManager.Instance.GetHistory();
                var queued = DownloadStateManager.Instance.GetQueueItems();

                _viewModel.CompletedDownloadsCount = completed.Count;
                _viewModel.QueueCount = queued.Count;
            }

            UpdateCompletedDownloadsList();
        }

        /// <summary>
        /// Determines the environment badge color based on environment name
        /// Production = Orange, Staging = Purple, Default = Cyan
        /// </summary>
        private string GetEnvironmentColor(string environmentName)
        {
            if (string.IsNullOrEmpty(environmentName))
                return "#00BCD4"; // Default cyan

            // Matching is by substring without regard to case, and production is checked first.
            // For example, "PreProd" gives orange, "Pre-Stage" gives purple, and "prod-stage"
            // gives orange.
            string lower = environmentName.ToLowerInvariant();

            // Production environments - Orange
            if (lower.Contains("production") || lower.Contains("prod"))
                return "#FF9800";

            // Staging environments - Purple
            if (lower.Contains("staging") || lower.Contains("stage"))
                return "#9C27B0";

            // Default - Cyan
            return "#00BCD4";
        }

        /// <summary>
        /// Keeps only completed entries that have an app, groups them by app id, and takes the
        /// first entry of each group in the order GetHistory returns. Each kept entry is then
        /// projected into a bindable row.
        /// </summary>
        private void UpdateCompletedDownloadsList()
        {
            // Show completed downloads in the completed section
            // Deduplicate: only show one completion per app ID
            var completedItems = DownloadStateManager.Instance.GetHistory()
                .Where(item => item.State == DownloadState.Completed && item.GameInfo?.App != null)
                .GroupBy(item => item.GameInfo.App.Id) // Group by app ID only
                .Select(group => group.First()) // Use GroupBy().First() to get the first item per app
                .Select(item =>
                {
                    // The display name is preferred, then the raw name, then "Unknown". "Unknown"
                    // maps to the default cyan badge.
                    var envName = item.Environment?.DisplayName ?? item.Environment?.Name ?? "Unknown";
                    // The row stores delegates back into this control, so the play and remove
                    // actions in the item template reach the methods below.
                    return new GameLauncher.ViewModels.Downloads.CompletedDownloadItem
                    {
                        GameId = item.GameInfo.App.Id,
                        GameName = item.GameInfo?.App?.Title ?? "Unknown Game",
                        EnvironmentName = envName,
                        EnvironmentColor = GetEnvironmentColor(envName),
                        CompletedTime = GetCompletedTimeText(item.CompletedAt),
                        IconUrl = item.GameInfo?.App?.AppearanceSettings?.IconUrl ?? "",
                        OnPlayAction = OnPlayCompletedGame,
                        OnRemoveAction = OnRemoveCompletedGame
                    };
                })
                .ToList();

            // Replacing ItemsSource regenerates the item containers. That is why icon loading is
            // posted afterwards at background priority rather than run inline.
            CompletedItemsList.ItemsSource = completedItems;

            // Update ViewModel
            if (_viewModel != null)
            {
                _viewModel.CompletedDownloadsCount = completedItems.Count;
                _viewModel.ShowCompletedList = completedItems.Count > 0;
                _viewModel.ShowEmptyCompletedMessage = completedItems.Count == 0;
            }

            // Load icons asynchronously
            Dispatcher.UIThread.Post(() => LoadCompletedItemsIcons(), Avalonia.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Relies on ItemsSource being the list built above, so index i in the list matches the
        /// container index. If no container exists for an index, that item is skipped. Rows with an
        /// empty IconUrl also keep their template image.
        /// </summary>
        private void LoadCompletedItemsIcons()
        {
            if (CompletedItemsList.ItemsSource == null) return;

            var items = CompletedItemsList.ItemsSource.Cast<GameLauncher.ViewModels.Downloads.CompletedDownloadItem>().ToList();

            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                var container = CompletedItemsList.ContainerFromIndex(i);

                if (container is Avalonia.Controls.Control control)
                {
                    // Takes the first Image in the row template as the icon target. The path
                    // "/Assets/App/Icon.png" is passed to the utility as its fallback.
                    var iconImage = control.FindDescendantOfType<Avalonia.Controls.Image>();
                    if (iconImage != null && !string.IsNullOrEmpty(item.IconUrl))
                    {
                        Models.Utility.LoadImageWithMirrorFallback(
                            item.IconUrl,
                            iconImage,
                            "/Assets/App/Icon.png"
                        );
                    }
                }
            }
        }

        /// <summary>
        /// A null time and any time in the future both give the less-than-a-minute text. Local
        /// DateTime.Now is used, so CompletedAt is read as local time. The int casts truncate: 90
        /// minutes gives 1 hour, 10 days gives 1 week, 45 days gives 1 month, and 400 days gives 1
        /// year.
        /// </summary>
        private string GetCompletedTimeText(DateTime? completedAt)
        {
            if (!completedAt.HasValue)
                return DesktopLocalization.Get(DesktopLocalizationID.Desktop_TimeAgo_LessThanMinute);

            var elapsed = DateTime.Now - completedAt.Value;

            if (elapsed.TotalMinutes < 1)
                return DesktopLocalization.Get(DesktopLocalizationID.Desktop_TimeAgo_LessThanMinute);
            if (elapsed.TotalMinutes < 60)
                return DesktopLocalization.Get(DesktopLocalizationID.Desktop_TimeAgo_Minutes, (int)elapsed.TotalMinutes);
            if (elapsed.TotalHours < 24)
                return DesktopLocalization.Get(DesktopLocalizationID.Desktop_TimeAgo_Hours, (int)elapsed.TotalHours);
            if (elapsed.TotalDays < 7)
                return DesktopLocalization.Get(DesktopLocalizationID.Desktop_TimeAgo_Days, (int)elapsed.TotalDays);
            if (elapsed.TotalDays < 30)
                return DesktopLocalization.Get(DesktopLocalizationID.Desktop_TimeAgo_Weeks, (int)(elapsed.TotalDays / 7));
            if (elapsed.TotalDays < 365)
                return DesktopLocalization.Get(DesktopLocalizationID.Desktop_TimeAgo_Months, (int)(elapsed.TotalDays / 30));

            return DesktopLocalization.Get(DesktopLocalizationID.Desktop_TimeAgo_Years, (int)(elapsed.TotalDays / 365));
        }

        // Completed game actions
        private void OnPlayCompletedGame(long gameId)
        {
            // Looks up the MainWindow through the visual ancestors; this local hides the
            // class-level mainWindow property. Nothing happens if the control is not under a
            // MainWindow or the id is not among the available games.
            var mainWindow = this.FindAncestorOfType<MainWindow>();
            if (mainWindow != null)
            {
                var appInfo = mainWindow.GameLibraryService?.AvailableGames?
                    .FirstOrDefault(g => g.App.Id == gameId);
                if (appInfo != null)
                {
                    // Select game and navigate to Patch Page
                    mainWindow.GameSelectionManager.SelectGameAsync(appInfo);
                    // SelectGameAsync is started without being awaited, so navigation begins
                    // without waiting for the selection to finish.
                    NavigationService.Instance.NavigateTo(NavigationPage.PatchAndNews);
                }
            }
        }

        /// <summary>
        /// Removes every completed entry for the game, not just the single deduplicated row that
        /// was shown. ToList takes a snapshot first, so RemoveFromHistory does not change the
        /// sequence being enumerated. The list is rebuilt afterwards.
        /// </summary>
        private void OnRemoveCompletedGame(long gameId)
        {
            // Remove any completed entries for this game from the history
            var historyItems = DownloadStateManager.Instance.GetHistory()
                .Where(item => item.State == DownloadState.Completed && item.GameInfo?.App?.Id == gameId)
                .ToList();

            foreach (var item in historyItems)
            {
                DownloadStateManager.Instance.RemoveFromHistory(item.Id);
            }

            UpdateCompletedDownloadsList();
        }

        // Event handlers for clicks
        private void OnPlayButtonClick(object? sender, RoutedEventArgs e)
        {
            // Only a Tag holding a boxed long passes this check; an int or a string Tag is ignored
            // without any action.
            if (sender is Button button && button.Tag is long gameId)
            {
                GameLauncher.Services.Analytics.AnalyticsService.TrackUiClick("action-app", "downloads-play", "Play (Downloads)", appId: gameId);
                OnPlayCompletedGame(gameId);
            }
        }

        private void OnPlayButtonClickEvent(object? sender, RoutedEventArgs e)
        {
            // Same tracking and action as OnPlayButtonClick, for a second event hook.
            if (sender is Button button && button.Tag is long gameId)
            {
                GameLauncher.Services.Analytics.AnalyticsService.TrackUiClick("action-app", "downloads-play", "Play (Downloads)", appId: gameId);
                OnPlayCompletedGame(gameId);
            }
        }

        private void OnGameItemClick(object? sender, PointerPressedEventArgs e)
        {
            // Zero is the marker for no id found. A non-Border, non-StackPanel sender, a non-long
            // Tag, or an id of zero or less skips both tracking and navigation.
            long gameId = 0;
            if (sender is Border border && border.Tag is long id1)
            {
                gameId = id1;
            }
            else if (sender is StackPanel panel && panel.Tag is long id2)
            {
                gameId = id2;
            }

            if (gameId > 0)
            {
                var mainWindow = this.FindAncestorOfType<MainWindow>();
                var appName = mainWindow?.GameLibraryService?.AvailableGames?
                    .FirstOrDefault(g => g.App.Id == gameId)?.App?.Title;
                // The analytics label uses the app title when the game is found and "Select App"
                // otherwise. The event name includes the id.
                GameLauncher.Services.Analytics.AnalyticsService.TrackUiClick("nav-tab", $"select-app-{gameId}-downloads", (appName ?? "Select App") + " (Downloads Page)", appId: gameId);
                OnPlayCompletedGame(gameId);
            }
        }

        private void OnRemoveButtonClick(object? sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.Tag is long gameId)
            {
                // The click is tracked before the removal runs.
                GameLauncher.Services.Analytics.AnalyticsService.TrackUiClick("action-app", "downloads-remove", "Remove from Downloads", appId: gameId);
                OnRemoveCompletedGame(gameId);
            }
        }

        #region Game Information

        private void UpdateGameInformation()
        {
            try
            {
                // Get game info from the manager
                var gameInfo = DownloadStateManager.Instance.CurrentDownloadingGame ?? mainWindow?.CurrentApp;

                if (gameInfo?.App != null)
                {
                    var app = gameInfo.App;

                    // Last update
                    if (app.UpdatedDate != DateTimeOffset.MinValue)
                    {
                        var timeAgo = GetTimeAgo(app.UpdatedDate.DateTime);
                        LastUpdateText.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_DownloadsPage_Updated, timeAgo);
                    }
                    else
                    {
                        LastUpdateText.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_DownloadsPage_UpdatedRecently);
                    }

                    // Update links sections
                    AppLinks?.RefreshVisibility();
                    SocialLinks?.RefreshVisibility();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged to file and not rethrown, so a bad app record cannot break
                // the page.
                GameLauncher.App.LogErrorToFile($"DownloadsPageControl: Failed to update game information - {ex.Message}");
            }
        }
        private string GetTimeAgo(DateTime dateTime)
        {
            // Uses the same thresholds and truncation as GetCompletedTimeText but compares in UTC.
            // A date in the future gives a negative span and therefore the less-than-a-minute
            // text.
            var timeSpan = DateTime.UtcNow - dateTime.ToUniversalTime();

            if (timeSpan.TotalMinutes < 1)
                return DesktopLocalization.Get(DesktopLocalizationID.Desktop_TimeAgo_LessThanMinute);
            if (timeSpan.TotalMinutes < 60)
                return DesktopLocalization.Get(DesktopLocalizationID.Desktop_TimeAgo_Minutes, (int)timeSpan.TotalMinutes);
            if (timeSpan.TotalHours < 24)
                return DesktopLocalization.Get(DesktopLocalizationID.Desktop_TimeAgo_Hours, (int)timeSpan.TotalHours);
            if (timeSpan.TotalDays < 7)
                return DesktopLocalization.Get(DesktopLocalizationID.Desktop_TimeAgo_Days, (int)timeSpan.TotalDays);
            if (timeSpan.TotalDays < 30)
                return DesktopLocalization.Get(DesktopLocalizationID.Desktop_TimeAgo_Weeks, (int)(timeSpan.TotalDays / 7));
            if (timeSpan.TotalDays < 365)
                return DesktopLocalization.Get(DesktopLocalizationID.Desktop_TimeAgo_Months, (int)(timeSpan.TotalDays / 30));

            return DesktopLocalization.Get(DesktopLocalizationID.Desktop_TimeAgo_Years, (int)(timeSpan.TotalDays / 365));
        }
        #endregion
    }
}
