/*
 * Drives the main window's loading overlays, panel fades and layout margins through one MainWindow
 * reference. Each method queues its control changes onto the Avalonia UI thread through the
 * dispatcher, so callers need not be on that thread. Post and InvokeAsync only queue the work, and
 * no method waits for it to run; where a method awaits Task.Delay, that pause is counted from
 * queuing. The show and hide pairs toggle a loading view model's IsVisible and fade the matching
 * panel container out or in. UpdateLibraryControlsVisibility reads a launcher manifest and sets
 * visibility, alignment and margins for single-game or multi-game layouts, swapping sides when
 * ThemeManager.IsMirroredPanel is set.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Threading;
using GameLauncher.Models;
using GameLauncher.Models.News;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Models.Window;
using GameLauncher.ViewModels.Navigation;
using GameLauncher.Views.Navigation;
using System;
using System.Threading.Tasks;

namespace GameLauncher.Services.Launcher
{
    /// <summary>
    /// Service for managing launcher UI updates and visibility.
    /// </summary>
    public class LauncherUIService : ILauncherUIService
    {
        /// <summary>
        /// Horizontal gap between the news slideshow and the panel beside it.
        /// UpdateSubNewsMarginForSingleApp also uses it as the top margin of the sub-news scroll
        /// viewer.
        /// </summary>
        private const double MainNewsPanelGap = 12.0;
        /// <summary>
        /// Window whose named controls and view models every method reads and changes. It is set
        /// once in the constructor.
        /// </summary>
        private readonly MainWindow _mainWindow;

        public LauncherUIService(MainWindow mainWindow)
        {
            // A null window is rejected here, so the queued UI callbacks can dereference
            // _mainWindow without checking it.
            _mainWindow = mainWindow ?? throw new ArgumentNullException(nameof(mainWindow));
        }

        /// <summary>
        /// Zeroes the left panel view model's opacity, fades the container out and shows the
        /// loading overlay, all in one queued callback. If a control is missing or its DataContext
        /// has another type, that step is skipped. The task completes as soon as the work is
        /// queued.
        /// </summary>
        public async Task ShowLeftPanelLoadingAsync()
        {
            Dispatcher.UIThread.Post(() =>
            {
                if (_mainWindow.LeftPanelContainer?.DataContext is LeftPanelViewModel leftPanelVM)
                {
                    leftPanelVM.Opacity = 0;
                }

                if (_mainWindow.LeftPanelContainer != null)
                {
                    Utility.FadeOut(_mainWindow.LeftPanelContainer, 0.3, 0);
                }

                // FindControl looks the overlay up by name. A null result falls through the
                // null-conditional pattern check, so nothing is shown.
                var leftPanelLoadingControl = _mainWindow.FindControl<LeftPanelLoadingControl>("LeftPanelLoadingControl");
                if (leftPanelLoadingControl?.DataContext is LeftPanelLoadingViewModel loadingVM)
                {
                    loadingVM.IsVisible = true;
                }
            });
        }

        /// <summary>
        /// Puts the gap on the side that faces the left panel. For example, bottomMargin 80 gives
        /// (12, 0, 0, 80), or (0, 0, 12, 80) when the layout is mirrored.
        /// </summary>
        private static Thickness CreateMainNewsMargin(double bottomMargin)
        {
            return ThemeManager.IsMirroredPanel
                ? new Thickness(0, 0, MainNewsPanelGap, bottomMargin)
                : new Thickness(MainNewsPanelGap, 0, 0, bottomMargin);
        }

        /// <summary>
        /// Reverses ShowLeftPanelLoadingAsync. It hides the overlay, makes the left panel visible
        /// at full opacity and fades the container in, then waits a fixed 100 ms before completing.
        /// </summary>
        public async Task HideLeftPanelLoadingAsync(int delayMs = 200)
        {
            Dispatcher.UIThread.Post(() =>
            {
                var leftPanelLoadingControl = _mainWindow
                    .FindControl<LeftPanelLoadingControl>("LeftPanelLoadingControl");

                if (leftPanelLoadingControl?.DataContext is
                    LeftPanelLoadingViewModel loadingVM)
                {
                    loadingVM.IsVisible = false;
                }

                if (_mainWindow.LeftPanelContainer?.DataContext is
                    LeftPanelViewModel leftPanelVM)
                {
                    // Restores the opacity that the show path set to 0 and forces IsVisible on
                    // before the fade-in starts.
                    leftPanelVM.IsVisible = true;
                    leftPanelVM.Opacity = 1;
                }

                if (_mainWindow.LeftPanelContainer != null)
                {
                    Utility.FadeIn(_mainWindow.LeftPanelContainer, 0.3, 1.0);
                }
            });

            await Task.Delay(100);
        }

        /// <summary>
        /// Pauses a playing slideshow, queues the right panel's fade-out, waits 300 ms, and only
        /// then queues showing the loading overlay. As a result, the overlay appears in a later
        /// callback than the fade.
        /// </summary>
        public async Task ShowRightPanelLoadingAsync()
        {
            // PlaySlideShow(false) runs on the calling thread, and only when the slideshow reports
            // that it is playing.
            if (NewsManager.Instance.IsSlideshowPlaying)
                NewsManager.Instance.PlaySlideShow(false);

            Dispatcher.UIThread.Post(() =>
            {
                if (_mainWindow.RightPanelContainer != null)
                {
                    Utility.FadeOut(_mainWindow.RightPanelContainer, 0.3, 0);
                }
            });

            await Task.Delay(300);

            Dispatcher.UIThread.Post(() =>
            {
                var rightPanelLoadingControl = _mainWindow
                    .FindControl<RightPanelLoadingControl>("RightPanelLoadingControl");

                if (rightPanelLoadingControl?.DataContext is
                    RightPanelLoadingViewModel loadingVM)
                {
                    loadingVM.IsVisible = true;
                }
            });
        }

        /// <summary>
        /// Hides the right overlay and marks the right panel and its news content visible. After
        /// waiting delayMs (default 200), a second callback reattaches the window's cached
        /// slideshow view model and fades the container in.
        /// </summary>
        public async Task HideRightPanelLoadingAsync(int delayMs = 200)
        {
            Dispatcher.UIThread.Post(() =>
            {
                var rightPanelLoadingControl = _mainWindow
                    .FindControl<RightPanelLoadingControl>("RightPanelLoadingControl");

                if (rightPanelLoadingControl?.DataContext is
                    RightPanelLoadingViewModel loadingVM)
                {
                    loadingVM.IsVisible = false;
                }

                if (_mainWindow.RightPanelContainer?.ViewModel != null)
                {
                    _mainWindow.RightPanelContainer.ViewModel.IsVisible = true;
                    _mainWindow.RightPanelContainer.ViewModel.NewsContentVisible = true;
                }
            });

            await Task.Delay(delayMs);

            Dispatcher.UIThread.Post(() =>
            {
                var newsSlideshow = _mainWindow.NewsSlideshow;

                // The ViewModel is reassigned only when both the slideshow control and the cached
                // view model exist.
                if (newsSlideshow != null &&
                    _mainWindow._newsSlideshowViewModel != null)
                {
                    newsSlideshow.ViewModel =
                        _mainWindow._newsSlideshowViewModel;
                }

                if (_mainWindow.RightPanelContainer != null)
                {
                    Utility.FadeIn(_mainWindow.RightPanelContainer, 0.5, 1.0);
                }
            });
        }

        /// <summary>
        /// Bottom margin rules: single-app layouts use 160, or 80 when an alert is visible;
        /// multi-app layouts use 80, or 20 with an alert. For example, singleApp with an alert
        /// gives a bottom of 80, so the unmirrored margin is (12, 0, 0, 80).
        /// </summary>
        public void UpdateNewsSlideshowMargin(bool singleApp)
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                // The alert flag is read inside the callback, so it reflects the view model when
                // the callback runs, not when the method was called.
                bool alertVisible = _mainWindow.ViewModel.AlertVisibleInCurrentView;

                double bottomMargin;
                if (singleApp)
                {
                    bottomMargin = alertVisible ? 80 : 160;
                }
                else
                {
                    bottomMargin = alertVisible ? 20 : 80;
                }

                if (_mainWindow.NewsSlideshow != null)
                {
                    _mainWindow.NewsSlideshow.Margin =
                        CreateMainNewsMargin(bottomMargin);
                }
            });
        }

        public void UpdateLibraryControlsVisibility(LauncherManifestJSON manifest)
        {
            // A null manifest leaves the layout unchanged. AppearanceSettings must be set, because
            // it is read directly.
            if (manifest == null)
                return;

            bool isSingleApp =
                manifest.Type == LauncherType.SingleGame;

            bool showLeftPanel =
                manifest.AppearanceSettings.ShowLeftPanel;

            // The background counts as visible only when the panel is shown and its style is not
            // "Hidden" in any letter case. For example, ShowLeftPanel true with style "hidden"
            // gives false.
            bool hasVisibleLeftPanelBackground =
                showLeftPanel &&
                !string.Equals(
                    manifest.AppearanceSettings.LeftPanelBackgroundStyle,
                    "Hidden",
                    StringComparison.OrdinalIgnoreCase);

            // Manifest values are read on the calling thread. The mirrored flag is read once
            // inside the callback, so every margin in this pass uses the same orientation.
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                bool isMirrored = ThemeManager.IsMirroredPanel;

                var patchAndNewsInnerGrid =
                    _mainWindow.FindControl<Grid>("PatchAndNewsInnerGrid");

                if (patchAndNewsInnerGrid != null)
                {
                    // Mirroring moves the 58-unit inset from the right edge to the left edge.
                    patchAndNewsInnerGrid.Margin = isMirrored
                        ? new Thickness(58, 0, 0, 0)
                        : new Thickness(0, 0, 58, 0);
                }

                // The single-game branch hides the library, favorites and game menu. Its content
                // areas use top offsets of 60, 71 and 60, against 129, 140 and 124 in the
                // multi-game branch.
                if (isSingleApp)
                {
                    _mainWindow.LibraryControl.IsVisible = false;
                    _mainWindow.AppFavoritesSection.IsVisible = false;
                    _mainWindow.Menu_Games_Selection.IsVisible = false;

                    _mainWindow.Patch_and_News_Content.Margin =
                        new Thickness(0, 60, 0, 0);

                    _mainWindow.GameLibraryContent.Margin =
                        isMirrored
                            ? new Thickness(58, 71, 0, 2)
                            : new Thickness(0, 71, 58, 2);

                    _mainWindow.DownloadsPageContent.Margin =
                        new Thickness(0, 60, 0, 0);

                    var leftPanelContainerGrid =
                        _mainWindow.FindControl<Grid>("LeftPanelContainerGrid");

                    if (leftPanelContainerGrid != null)
                    {
                        leftPanelContainerGrid.HorizontalAlignment =
                            isMirrored
                                ? HorizontalAlignment.Right
                                : HorizontalAlignment.Left;

                        leftPanelContainerGrid.Margin =
                            new Thickness(0, 0, 0, 0);
                    }

                    var rightPanelContainerGrid =
                        _mainWindow.FindControl<Grid>("RightPanelContainerGrid");

                    if (rightPanelContainerGrid != null)
                    {
                        // With the left panel shown, 310 goes on the side next to it and 40 on the
                        // other. Without the panel, the margin is (40, 0, -18, 0) whether or not
                        // the layout is mirrored.
                        if (showLeftPanel)
                        {
                            rightPanelContainerGrid.Margin =
                                isMirrored
                                    ? new Thickness(40, 0, 310, 0)
                                    : new Thickness(310, 0, 40, 0);
                        }
                        else
                        {
                            rightPanelContainerGrid.Margin =
                                new Thickness(40, 0, -18, 0);
                        }
                    }

                    if (_mainWindow.RightPanelContainer != null)
                    {
                        _mainWindow.RightPanelContainer.HorizontalAlignment =
                            isMirrored
                                ? HorizontalAlignment.Right
                                : HorizontalAlignment.Stretch;
                    }

                    var section1News =
                        _mainWindow.RightPanelContainer?
                            .FindControl<ScrollViewer>("Section1_NewsAndAlerts");

                    if (section1News != null)
                    {
                        section1News.Margin = new Thickness(0, 20, 0, 0);
                    }

                    if (_mainWindow.NewsSlideshow != null)
                    {
                        // Keeps the slideshow's current bottom margin and only re-applies the side
                        // gap, so a bottom set by UpdateNewsSlideshowMargin survives a change of
                        // orientation.
                        _mainWindow.NewsSlideshow.Margin =
                            CreateMainNewsMargin(
                                _mainWindow.NewsSlideshow.Margin.Bottom);
                    }

                    // Both branches call this method, so the sub-news top gap is applied in either
                    // layout.
                    UpdateSubNewsMarginForSingleApp();
                }
                else
                {
                    _mainWindow.LibraryControl.IsVisible = true;
                    _mainWindow.AppFavoritesSection.IsVisible = true;
                    _mainWindow.Menu_Games_Selection.IsVisible = true;

                    _mainWindow.Patch_and_News_Content.Margin =
                        new Thickness(0, 129, 0, 0);

                    _mainWindow.GameLibraryContent.Margin =
                        isMirrored
                            ? new Thickness(58, 140, 0, 2)
                            : new Thickness(0, 140, 58, 2);

                    _mainWindow.DownloadsPageContent.Margin =
                        new Thickness(0, 124, 0, 0);

                    var leftPanelContainerGrid =
                        _mainWindow.FindControl<Grid>("LeftPanelContainerGrid");

                    if (leftPanelContainerGrid != null)
                    {
                        // Only the multi-game branch offsets the left grid vertically: top 0 when
                        // its background is visible, otherwise 75.
                        int topMargin =
                            hasVisibleLeftPanelBackground ? 0 : 75;

                        leftPanelContainerGrid.HorizontalAlignment =
                            isMirrored
                                ? HorizontalAlignment.Right
                                : HorizontalAlignment.Left;

                        leftPanelContainerGrid.Margin =
                            new Thickness(0, topMargin, 0, 0);
                    }

                    var rightPanelContainerGrid =
                        _mainWindow.FindControl<Grid>("RightPanelContainerGrid");

                    if (rightPanelContainerGrid != null)
                    {
                        // Uses the same side rule as the single-game branch, with 26 added above
                        // and below.
                        if (showLeftPanel)
                        {
                            rightPanelContainerGrid.Margin =
                                isMirrored
                                    ? new Thickness(40, 26, 310, 26)
                                    : new Thickness(310, 26, 40, 26);
                        }
                        else
                        {
                            rightPanelContainerGrid.Margin =
                                new Thickness(40, 26, -18, 26);
                        }
                    }

                    if (_mainWindow.RightPanelContainer != null)
                    {
                        _mainWindow.RightPanelContainer.HorizontalAlignment =
                            isMirrored
                                ? HorizontalAlignment.Right
                                : HorizontalAlignment.Stretch;
                    }

                    var section1News =
                        _mainWindow.RightPanelContainer?
                            .FindControl<ScrollViewer>("Section1_NewsAndAlerts");

                    if (section1News != null)
                    {
                        // The multi-game layout clears the news scroll viewer's top margin; the
                        // single-game layout sets it to 20.
                        section1News.Margin =
                            new Thickness(0, 0, 0, 0);
                    }

                    if (_mainWindow.NewsSlideshow != null)
                    {
                        _mainWindow.NewsSlideshow.Margin =
                            CreateMainNewsMargin(
                                _mainWindow.NewsSlideshow.Margin.Bottom);
                    }

                    UpdateSubNewsMarginForSingleApp();
                }
            });
        }

        /// <summary>
        /// Looks up the sub-news scroll viewer inside RightPanelContainer and gives it a top margin
        /// equal to MainNewsPanelGap. If the viewer is not found, nothing happens.
        /// </summary>
        public void UpdateSubNewsMarginForSingleApp()
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                var subNewsScrollViewer =
                    _mainWindow.RightPanelContainer?
                        .FindControl<ScrollViewer>("SubNewsScrollViewer");

                if (subNewsScrollViewer != null)
                {
                    subNewsScrollViewer.Margin =
                        new Thickness(0, MainNewsPanelGap, 0, 0);
                }
            });
        }
    }
}
