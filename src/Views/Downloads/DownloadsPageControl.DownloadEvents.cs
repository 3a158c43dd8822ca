/*
 * Keeps the downloads page in step with the download queue and the game selected in the main
 * window. Each queue event handler posts its work to the Avalonia UI thread, then updates view
 * model flags, progress, the status badge and the three game images. Two loaders fill the images
 * and texts: LoadIdleGameInfo for the selected game, with bundled images as defaults, and
 * LoadGameBannerForDownload for the item being downloaded. RefreshData uses HasActiveDownload to
 * pick between them, and whenever a view model exists it copies the card flags onto GameStatusCard
 * and NoGameSelectedCard. RefreshLocalization reapplies text and flow direction, and detaching
 * unregisters the page from LocalizationManager.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GameLauncher.Models;
using GameLauncher.Models.Downloads;
using GameLauncher.ViewModels.Downloads;
using Markdown.Avalonia;
using System;
using System.Linq;
using System.Threading.Tasks;
using GameLauncher.Localization;

namespace GameLauncher.Views.Downloads
{
    public partial class DownloadsPageControl : UserControl, System.ComponentModel.INotifyPropertyChanged, ILocalizable
    {
        /// <summary>
        /// Loads default idle game information (title, splash, banner) when no download is active
        /// </summary>
        private void LoadIdleGameInfo()
        {
            // Logged on every call, to both console and file, because failure, cancellation and
            // RefreshData all reach this method.
            System.Console.WriteLine("[DOWNLOADSPAGECONTROL] LoadIdleGameInfo() called");
            GameLauncher.App.LogErrorToFile("DownloadsPageControl: LoadIdleGameInfo() called");
            try
            {
                // Both the main window and its selected app must exist; otherwise only a console
                // line is written and the view model and images stay as they were.
                if (mainWindow?.CurrentApp != null)
                {
                    var app = mainWindow.CurrentApp.App;
                    System.Console.WriteLine($"[DOWNLOADSPAGECONTROL] Loading idle game info for: {app?.Title}");

                    // Runs before the title and description below are written to the view model,
                    // so it sees the values from the previous load.
                    UpdateGameInformation();

                    // Load game splash, icon and banner images (with mirror fallback)
                    if (app.AppearanceSettings != null)
                    {
                        // Splash image from LogoUrl or CoverUrl
                        var splashUrl = !string.IsNullOrEmpty(app.AppearanceSettings.LogoUrl)
                            ? app.AppearanceSettings.LogoUrl
                            : (!string.IsNullOrEmpty(app.AppearanceSettings.CoverUrl) ? app.AppearanceSettings.CoverUrl : null);
                        System.Console.WriteLine($"[DOWNLOADSPAGECONTROL] Loading splash image: {splashUrl ?? "pack://application:,,,/Resources/App/Logo.png"}");
                        System.Console.WriteLine($"[DOWNLOADSPAGECONTROL] GameSplashImage is null: {GameSplashImage == null}");
                        // splashUrl is LogoUrl when that is non-empty, else CoverUrl, else null;
                        // for example an empty LogoUrl with a set CoverUrl loads the cover. With a
                        // URL the mirror-fallback loader gets the bundled logo as its fallback;
                        // without one the bundled logo loads directly, so the splash always gets a
                        // source in this branch.
                        if (!string.IsNullOrEmpty(splashUrl))
                        {
                            Utility.LoadImageWithMirrorFallback(splashUrl, GameSplashImage, "pack://application:,,,/Resources/App/Logo.png", null);
                        }
                        else
                        {
                            Utility.LoadImage("pack://application:,,,/Resources/App/Logo.png", GameSplashImage);
                        }

                        // Icon
                        System.Console.WriteLine($"[DOWNLOADSPAGECONTROL] Loading icon image: {app.AppearanceSettings.IconUrl ?? "pack://application:,,,/Resources/App/Icon.png"}");
                        System.Console.WriteLine($"[DOWNLOADSPAGECONTROL] GameIconImage is null: {GameIconImage == null}");
                        // The icon has no second URL to try: a non-empty IconUrl goes through the
                        // mirror-fallback loader with the bundled icon as fallback, and an empty
                        // one loads the bundled icon.
                        if (!string.IsNullOrEmpty(app.AppearanceSettings.IconUrl))
                        {
                            Utility.LoadImageWithMirrorFallback(app.AppearanceSettings.IconUrl, GameIconImage, "pack://application:,,,/Resources/App/Icon.png", null);
                        }
                        else
                        {
                            Utility.LoadImage("pack://application:,,,/Resources/App/Icon.png", GameIconImage);
                        }

                        // Banner image from BannerUrl or BackgroundUrl
                        var bannerUrl = !string.IsNullOrEmpty(app.AppearanceSettings.BannerUrl)
                            ? app.AppearanceSettings.BannerUrl
                            : (!string.IsNullOrEmpty(app.AppearanceSettings.BackgroundUrl) ? app.AppearanceSettings.BackgroundUrl : null);
                        System.Console.WriteLine($"[DOWNLOADSPAGECONTROL] Loading banner image: {bannerUrl ?? "pack://application:,,,/Resources/Images/Examples/example_banner_game_launcher.png"}");
                        System.Console.WriteLine($"[DOWNLOADSPAGECONTROL] DefaultBannerImage is null: {DefaultBannerImage == null}");
                        // bannerUrl prefers BannerUrl and then BackgroundUrl. The bundled example
                        // banner serves both as the mirror fallback and as the direct load when
                        // both are empty.
                        if (!string.IsNullOrEmpty(bannerUrl))
                        {
                            Utility.LoadImageWithMirrorFallback(bannerUrl, DefaultBannerImage, "pack://application:,,,/Resources/Images/Examples/example_banner_game_launcher.png", null);
                        }
                        else
                        {
                            Utility.LoadImage("pack://application:,,,/Resources/Images/Examples/example_banner_game_launcher.png", DefaultBannerImage);
                        }

                        // Update title and description
                        _viewModel!.CurrentGameTitle = app.Title ?? DesktopLocalization.Get(DesktopLocalizationID.Desktop_Generic_Game);
                        _viewModel.CurrentGameDescription = app.Description ?? "No description provided.";
                        System.Console.WriteLine($"[DOWNLOADSPAGECONTROL] Set title: {_viewModel.CurrentGameTitle}, description: {_viewModel.CurrentGameDescription}");

                        // Update status badge to show game state
                        if (_viewModel != null)
                        {
                            // The badge is derived from the selected app's state. RefreshData sets
                            // it again from the same app after calling this method.
                            _viewModel.UpdateStatusBadgeForAppState(mainWindow.CurrentApp);
                        }
                    }
                    else
                    {
                        // Fallback to default launcher branding if no AppearanceSettings
                        System.Console.WriteLine($"[DOWNLOADSPAGECONTROL] AppearanceSettings is null, using defaults");
                        // With no AppearanceSettings, all three images come from bundled resources
                        // and the same title and description fallbacks apply.
                        Utility.LoadImage("pack://application:,,,/Resources/App/Logo.png", GameSplashImage);
                        Utility.LoadImage("pack://application:,,,/Resources/App/Icon.png", GameIconImage);
                        Utility.LoadImage("pack://application:,,,/Resources/Images/Examples/example_banner_game_launcher.png", DefaultBannerImage);

                        _viewModel!.CurrentGameTitle = app.Title ?? DesktopLocalization.Get(DesktopLocalizationID.Desktop_Generic_Game);
                        _viewModel.CurrentGameDescription = app.Description ?? "No description provided.";
                    }

                    System.Console.WriteLine($"[DOWNLOADSPAGECONTROL] LoadIdleGameInfo() completed successfully");
                }
                else
                {
                    System.Console.WriteLine($"[DOWNLOADSPAGECONTROL] CurrentApp is null, cannot load idle game info");
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. Images or texts set before the exception stay on
                // screen.
                System.Console.WriteLine($"[DOWNLOADSPAGECONTROL] Failed to load idle game info: {ex.Message}");
                GameLauncher.App.LogErrorToFile($"DownloadsPageControl: Failed to load idle game info - {ex.Message}");
            }
        }

        #region Visual Tree Helpers

        /// <summary>
        /// Finds a visual child of the specified type in the visual tree
        /// </summary>
        private T? FindVisualChild<T>(Control parent) where T : Control
        {
            // Depth-first, pre-order search. Each child is tested before its own descendants, so
            // the first match in visual-child order wins. The parent itself is never tested, and
            // null comes back when nothing in the subtree matches.
            foreach (var child in parent.GetVisualChildren())
            {
                if (child is T result)
                {
                    return result;
                }

                if (child is Control control)
                {
                    var childResult = FindVisualChild<T>(control);
                    if (childResult != null)
                    {
                        return childResult;
                    }
                }
            }

            return null;
        }

        #endregion

        #region Event Handlers

        private void OnDownloadStarted(object? sender, DownloadQueueItem item)
        {
            // Post queues the work on the UI thread and returns at once; view model properties and
            // image controls are changed only inside the posted callbacks.
            Dispatcher.UIThread.Post(() =>
            {
                // Indicate that there's an active/queued download
                if (_viewModel != null)
                {
                    _viewModel.HasActiveDownload = true;
                }

                // Runs after HasActiveDownload is set, so the page switches to download mode
                // before the item's images arrive.
                LoadGameBannerForDownload(item);
            });
        }

        /// <summary>
        /// Loads the game information (title, splash, banner) for the item being downloaded
        /// </summary>
        private void LoadGameBannerForDownload(DownloadQueueItem item)
        {
            try
            {
                // Returns without touching anything when the item, its GameInfo or its App is
                // missing.
                if (item?.GameInfo == null || item.GameInfo.App == null) return;

                var app = item.GameInfo.App;

                // Without AppearanceSettings nothing changes, so the images and texts already
                // shown, such as the idle game's, stay in place.
                if (app.AppearanceSettings != null)
                {
                    var splashUrl = !string.IsNullOrEmpty(app.AppearanceSettings.LogoUrl)
                        ? app.AppearanceSettings.LogoUrl
                        : (!string.IsNullOrEmpty(app.AppearanceSettings.CoverUrl) ? app.AppearanceSettings.CoverUrl : null);
                    if (!string.IsNullOrEmpty(splashUrl))
                    {
                        // Unlike the idle path this is a plain load with no mirror or bundled
                        // fallback. An empty URL leaves the current splash image unchanged, and
                        // the icon and banner follow the same rule.
                        Utility.LoadImage(splashUrl, GameSplashImage);
                    }

                    if (!string.IsNullOrEmpty(app.AppearanceSettings.IconUrl))
                    {
                        Utility.LoadImage(app.AppearanceSettings.IconUrl, GameIconImage);
                    }

                    var bannerUrl = !string.IsNullOrEmpty(app.AppearanceSettings.BannerUrl)
                        ? app.AppearanceSettings.BannerUrl
                        : (!string.IsNullOrEmpty(app.AppearanceSettings.BackgroundUrl) ? app.AppearanceSettings.BackgroundUrl : null);
                    if (!string.IsNullOrEmpty(bannerUrl))
                    {
                        Utility.LoadImage(bannerUrl, DefaultBannerImage);
                    }

                    // Download-mode fallbacks are "Game Title..." and an empty description.
                    // UpdateGameInformation runs after these are set, the reverse of
                    // LoadIdleGameInfo.
                    _viewModel!.CurrentGameTitle = app.Title ?? "Game Title...";
                    _viewModel.CurrentGameDescription = app.Description ?? "";
                    UpdateGameInformation();
                }
            }
            catch (Exception)
            {
                // Silently fail - don't interrupt download progress UI
            }
        }

        private void OnDownloadCompleted(object? sender, DownloadQueueItem item)
        {
            // Runs on the calling thread before any posting. It dereferences item directly and
            // guards only GameInfo and App.
            GameLauncher.App.LogErrorToFile($"[DownloadsPageControl] OnDownloadCompleted called for '{item.GameInfo?.App?.Title}'");

            // Cleanup is deferred twice: first onto the UI thread, then by a 500 ms delay.
            Dispatcher.UIThread.Post(() =>
            {
                // Small delay before cleaning up the download UI
                Task.Delay(500).ContinueWith(_ =>
                {
                    // The ContinueWith callback is not tied to the UI thread, so the cleanup is
                    // posted back to it before it touches the view model.
                    Dispatcher.UIThread.Post(() =>
                    {
                        GameLauncher.App.LogErrorToFile("[DownloadsPageControl] Cleaning up download UI after completion");

                        // Refresh the active download status
                        UpdateActiveDownloadStatus();

                        // The next queued download may already run: the page follows whether one
                        // does, and progress, statistics and the badge reset only when none does.
                        var stillDownloading = DownloadStateManager.Instance.HasActiveDownload();
                        // For example, when the next queued item is already running,
                        // stillDownloading is true, the page stays in download mode, and the
                        // progress values and statistics below are not reset.
                        if (_viewModel != null)
                            _viewModel.HasActiveDownload = stillDownloading;
                        if (_viewModel != null && !stillDownloading)
                        {
                            _viewModel.ResetStatistics();
                            _viewModel.DownloadProgress = 0.0;
                            _viewModel.InstallProgress = 0.0;

                            // Update status badge to show game is installed
                            if (item?.GameInfo != null)
                            {
                                // The badge uses the finished item's GameInfo, not the main
                                // window's selected app, so it reflects the game just installed.
                                _viewModel.UpdateStatusBadgeForAppState(item.GameInfo);
                                GameLauncher.App.LogErrorToFile($"[DownloadsPageControl] Updated badge for installed game: {item.GameInfo.App?.Title}");
                            }
                            GameLauncher.App.LogErrorToFile($"[DownloadsPageControl] Stats reset - HasActiveDownload: {_viewModel.HasActiveDownload}");
                        }
                    });
                });
            });
        }

        private void OnDownloadFailed(object? sender, DownloadQueueItem item)
        {
            // All of the UI reset below runs inside one posted callback, with no delay.
            Dispatcher.UIThread.Post(() =>
            {
                GameLauncher.App.LogErrorToFile("[DownloadsPageControl] OnDownloadFailed called - Cleaning up UI");

                // Reset statistics
                if (_viewModel != null)
                {
                    // Failure sets HasActiveDownload to false directly instead of asking
                    // DownloadStateManager. It zeroes only the two speed texts and leaves the
                    // progress values alone.
                    _viewModel.HasActiveDownload = false;
                    _viewModel.NetworkSpeedText = "0 MB/s";
                    _viewModel.PeakSpeedText = "0 MB/s";
                }

                // Refresh the active download status
                UpdateActiveDownloadStatus();

                // Show idle game info if a game is selected, otherwise the no-game card
                if (mainWindow?.CurrentApp != null)
                {
                    // With a selected game, the status card is shown and the idle info for that
                    // game is loaded after the flags are set. Otherwise only the no-game card is
                    // shown.
                    if (_viewModel != null)
                    {
                        _viewModel.ShowNoActiveDownloadsCard = true;
                        _viewModel.ShowNoGameSelectedCard = false;
                    }
                    LoadIdleGameInfo();
                }
                else
                {
                    if (_viewModel != null)
                    {
                        _viewModel.ShowNoActiveDownloadsCard = false;
                        _viewModel.ShowNoGameSelectedCard = true;
                    }
                }

                GameLauncher.App.LogErrorToFile("[DownloadsPageControl] OnDownloadFailed completed - UI cleaned");
            });
        }

        /// <summary>
        /// Follows the same steps as OnDownloadFailed; only the log messages differ.
        /// </summary>
        private void OnDownloadCancelled(object? sender, DownloadQueueItem item)
        {
            Dispatcher.UIThread.Post(() =>
            {
                GameLauncher.App.LogErrorToFile("[DownloadsPageControl] OnDownloadCancelled called - Cleaning up UI");

                // Reset statistics
                if (_viewModel != null)
                {
                    _viewModel.HasActiveDownload = false;
                    _viewModel.NetworkSpeedText = "0 MB/s";
                    _viewModel.PeakSpeedText = "0 MB/s";
                }

                // Refresh the active download status
                UpdateActiveDownloadStatus();

                // Show idle game info if a game is selected, otherwise the no-game card
                if (mainWindow?.CurrentApp != null)
                {
                    if (_viewModel != null)
                    {
                        _viewModel.ShowNoActiveDownloadsCard = true;
                        _viewModel.ShowNoGameSelectedCard = false;
                    }
                    LoadIdleGameInfo();
                }
                else
                {
                    if (_viewModel != null)
                    {
                        _viewModel.ShowNoActiveDownloadsCard = false;
                        _viewModel.ShowNoGameSelectedCard = true;
                    }
                }

                GameLauncher.App.LogErrorToFile("[DownloadsPageControl] OnDownloadCancelled completed - UI cleaned");
            });
        }

        private void OnDownloadStateChanged(object? sender, DownloadQueueItem item)
        {
            Dispatcher.UIThread.Post(() =>
            {
                if (_viewModel != null)
                {
                    // The badge is set from the item's DownloadState alone, once for each state
                    // change raised.
                    _viewModel.UpdateStatusBadgeForState(item.State);
                }
            });
        }

        private void OnQueueChanged(object? sender, EventArgs e)
        {
            Dispatcher.UIThread.Post(() =>
            {
                // A queue change refreshes only the active-download status; cards and images are
                // left to the other handlers and RefreshData.
                UpdateActiveDownloadStatus();
            });
        }

        private void OnHistoryChanged(object? sender, EventArgs e)
        {
            Dispatcher.UIThread.Post(() =>
            {
                // History changes rebuild only the completed-downloads list.
                UpdateCompletedDownloadsList();
            });
        }

        #endregion

        #region Refresh Methods

        /// <summary>
        /// Public entry point that rebuilds the whole page from DownloadStateManager and the
        /// selected game.
        /// </summary>
        public void RefreshData()
        {
            System.Console.WriteLine($"[DOWNLOADSPAGECONTROL] RefreshData() called - IsVisible: {IsVisible}");
            GameLauncher.App.LogErrorToFile($"DownloadsPageControl: RefreshData() called - IsVisible: {IsVisible}");
            try
            {
                // Without a view model nothing is refreshed, including the card visibility.
                if (_viewModel == null) return;

                // Refresh the active download status
                UpdateActiveDownloadStatus();

                // Check if there's an active download and load its game info
                if (_viewModel.HasActiveDownload)
                {
                    // Takes the first queue item in Downloading, Processing or Verifying; items in
                    // any other state are skipped.
                    var activeItem = DownloadStateManager.Instance.GetQueueItems()
                        .FirstOrDefault(item => item.State == DownloadState.Downloading ||
                                               item.State == DownloadState.Processing ||
                                               item.State == DownloadState.Verifying);

                    // When HasActiveDownload is true but no item is in those three states, the
                    // card flags and images keep their previous values.
                    if (activeItem != null)
                    {
                        // Make sure we show the correct cards
                        _viewModel.ShowNoActiveDownloadsCard = false;
                        // Both cards are hidden while a download is shown, so only the download
                        // view remains.
                        _viewModel.ShowNoGameSelectedCard = false;

                        // Load banner for active download
                        LoadGameBannerForDownload(activeItem);
                    }
                }
                else
                {
                    // No active download
                    // Always show game info (idle state) if game is selected
                    if (mainWindow?.CurrentApp != null)
                    {
                        // With no active download, the selected game's idle info is shown. The
                        // badge is set from that app right after the load.
                        _viewModel.ShowNoActiveDownloadsCard = true;
                        _viewModel.ShowNoGameSelectedCard = false;
                        LoadIdleGameInfo();
                        // Ensure the badge shows the proper game state (installed/not-installed/etc.)
                        _viewModel.UpdateStatusBadgeForAppState(mainWindow.CurrentApp);
                    }
                    else
                    {
                        // The no-game card is shown only when nothing is downloading and no game
                        // is selected.
                        _viewModel.ShowNoActiveDownloadsCard = false;
                        _viewModel.ShowNoGameSelectedCard = true;
                    }
                }

                // Refresh all data (completed items, stats)
                _viewModel!.RefreshData();

                // Force visibility update for both cards
                if (GameStatusCard != null)
                {
                    // The card flags are copied onto the controls directly. The null checks cover
                    // either named control being absent.
                    GameStatusCard.IsVisible = _viewModel.ShowNoActiveDownloadsCard;
                }

                if (NoGameSelectedCard != null)
                {
                    NoGameSelectedCard.IsVisible = _viewModel.ShowNoGameSelectedCard;
                }

                // The view model is known to be non-null here, so the null-conditional reads are
                // harmless.
                System.Console.WriteLine($"[DOWNLOADSPAGECONTROL] Final cards state - GameStatus: {_viewModel?.ShowNoActiveDownloadsCard}, NoGame: {_viewModel?.ShowNoGameSelectedCard}, HasActiveDownload: {_viewModel?.HasActiveDownload}");
            }
            catch (Exception ex)
            {
                // Any failure is logged by message only; steps completed before it keep their
                // effect.
                GameLauncher.App.LogErrorToFile($"DownloadsPageControl: Error refreshing - {ex.Message}");
            }
        }

        public void RefreshLocalization()
        {
            // Flow direction is applied first, then the view model's strings, then the cancel
            // button text, which is looked up again in the current language.
            FlowDirection = DesktopLocalization.CurrentFlowDirection;
            _viewModel?.InitializeLocalizationStrings();
            CancelDownloadText.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Cancel);
        }

        protected override void OnDetachedFromLogicalTree(Avalonia.LogicalTree.LogicalTreeAttachmentEventArgs e)
        {
            base.OnDetachedFromLogicalTree(e);
            // Base handling runs first; then this page is removed from LocalizationManager, so
            // localization refreshes stop once it leaves the logical tree.
            LocalizationManager.Unregister(this);
        }

        #endregion
    }
}
