using System;
using GameLauncher.ViewModels;
using GameLauncher.Models.Window; // For ThemeManager
using GameLauncher.Services.Monitor;
using Avalonia.Threading;
using Avalonia.Controls.ApplicationLifetimes;

namespace GameLauncher.Services.Navigation;

/// <summary>
/// Singleton service for managing navigation between pages
/// </summary>
public class NavigationService
{
    /// <summary>
    /// Set by Initialize, anew for each main window; Instance throws until the first call.
    /// </summary>
    private static NavigationService? _instance;

    public static NavigationService Instance
    {
        get
        {
            if (_instance == null)
            {
                throw new InvalidOperationException("NavigationService must be initialized first. Call Initialize() with MainWindowViewModel.");
            }
            return _instance;
        }
    }

    private readonly MainWindowViewModel _viewModel;
    /// <summary>
    /// Starts on PatchAndNews, so a first NavigateTo(PatchAndNews) is treated as a repeat click and
    /// does nothing beyond closing an open news article.
    /// </summary>
    private NavigationPage _currentPage = NavigationPage.PatchAndNews;

    public NavigationPage CurrentPage => _currentPage;

    /// <summary>
    /// Event raised when page changes
    /// </summary>
    public event Action<NavigationPage>? PageChanged;

    private NavigationService(MainWindowViewModel viewModel)
    {
        _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
    }

    /// <summary>
    /// Initialize the singleton instance with MainWindowViewModel
    /// </summary>
    public static void Initialize(MainWindowViewModel viewModel)
    {
        // Each call binds to the view model it is given, starting from its first page: a main window
        // opened after a sign-out and a sign-in again replaces the closed one.
        _instance = new NavigationService(viewModel);
    }

    /// <summary>
    /// Navigate to specified page
    /// </summary>
    public void NavigateTo(NavigationPage page)
    {
        // The main window may be missing, for example during startup or shutdown; every element is
        // reached with null checks, so the page state below still updates without a window.
        var desktop = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
        MainWindow? mainWindow = desktop?.MainWindow as MainWindow;

        // Auto-close NewsDetail when clicking same button
        if (_currentPage == page)
        {
            // Same page clicked - close NewsDetail if open and page is PatchAndNews
            if (page == NavigationPage.PatchAndNews && mainWindow?.RightPanelContainer?.ViewModel?.NewsDetailViewVisible == true)
            {
                NavigateBackFromNewsDetail();
            }
            return;
        }

        // Each case sets visibility for every panel, not only the ones it shows, so the result
        // does not depend on which page was active before. A new page must set all of these panels
        // too.
        switch (page)
        {
            case NavigationPage.PatchAndNews:
                // Auto-close NewsDetail when navigating away
                if (mainWindow?.RightPanelContainer?.ViewModel?.NewsDetailViewVisible == true)
                {
                    // This runs only when coming from another page with an article still open, and
                    // it is asynchronous, so it may finish after the panels below are set.
                    NavigateBackFromNewsDetail();
                }

                _viewModel.ShowMainContent();

                var leftPanelVm = mainWindow?.LeftPanelContainer?.DataContext as GameLauncher.ViewModels.Navigation.LeftPanelViewModel;
                if (leftPanelVm != null)
                {
                    leftPanelVm.IsVisible = true;
                }
                if (mainWindow?.RightPanelContainer?.ViewModel != null)
                {
                    mainWindow.RightPanelContainer.ViewModel.IsVisible = true;
                }
                // Restore BottomGlassPanel and PinnedSubNewsContainer visibility
                if (mainWindow?.BottomGlassPanel != null)
                {
                    // Exactly one bottom panel shows, chosen by style, and neither shows when the
                    // bottom panel setting is off. The same rule is used in
                    // NavigateBackFromNewsDetail and must stay in step with it.
                    mainWindow.BottomGlassPanel.IsVisible = ThemeManager.IsShowBottomGlassPanel && ThemeManager.IsBottomGlassStyle;
                }
                if (mainWindow?.BottomDarkPanel != null)
                {
                    mainWindow.BottomDarkPanel.IsVisible = ThemeManager.IsShowBottomGlassPanel && !ThemeManager.IsBottomGlassStyle;
                }
                if (mainWindow?.PinnedSubNewsContainer != null)
                {
                    // PinnedSubNews restores based on setting, not automatically
                    mainWindow.PinnedSubNewsContainer.IsVisible = ThemeManager.IsPinSubNewsToBottom;
                }
                // Hide Downloads and WebView pages
                if (mainWindow?.DownloadsPageContent != null)
                {
                    mainWindow.DownloadsPageContent.IsVisible = false;
                }
                if (mainWindow?.WebViewPageContent != null)
                {
                    mainWindow.WebViewPageContent.IsVisible = false;
                }
                // Deselect Library/Favorites (PATCH & NEWS is active)
                if (mainWindow?.LibraryControl != null)
                {
                    mainWindow.LibraryControl.IsSelected = false;
                }
                break;

            case NavigationPage.GameLibrary:
                _viewModel.ShowGameLibrary();
                var leftPanelVmLib = mainWindow?.LeftPanelContainer?.DataContext as GameLauncher.ViewModels.Navigation.LeftPanelViewModel;
                if (leftPanelVmLib != null)
                {
                    leftPanelVmLib.IsVisible = false;
                }
                if (mainWindow?.RightPanelContainer?.ViewModel != null)
                {
                    mainWindow.RightPanelContainer.ViewModel.IsVisible = false;
                }
                // Hide BottomGlassPanel and PinnedSubNewsContainer when in library
                if (mainWindow?.BottomGlassPanel != null)
                {
                    mainWindow.BottomGlassPanel.IsVisible = false;
                }
                if (mainWindow?.BottomDarkPanel != null)
                {
                    mainWindow.BottomDarkPanel.IsVisible = false;
                }
                if (mainWindow?.PinnedSubNewsContainer != null)
                {
                    mainWindow.PinnedSubNewsContainer.IsVisible = false;
                }
                // Hide Downloads and WebView pages
                if (mainWindow?.DownloadsPageContent != null)
                {
                    mainWindow.DownloadsPageContent.IsVisible = false;
                }
                if (mainWindow?.WebViewPageContent != null)
                {
                    mainWindow.WebViewPageContent.IsVisible = false;
                }
                // Select Library/Favorites control (it's the active section)
                if (mainWindow?.LibraryControl != null)
                {
                    mainWindow.LibraryControl.IsSelected = true;
                }
                // Clear any selected library item
                mainWindow?.AppFavoritesSection?.ClearSelection();
                break;

            case NavigationPage.Downloads:
                _viewModel.ShowDownloadsPage();
                var leftPanelVmDl = mainWindow?.LeftPanelContainer?.DataContext as GameLauncher.ViewModels.Navigation.LeftPanelViewModel;
                if (leftPanelVmDl != null)
                {
                    leftPanelVmDl.IsVisible = false;
                }
                if (mainWindow?.RightPanelContainer?.ViewModel != null)
                {
                    mainWindow.RightPanelContainer.ViewModel.IsVisible = false;
                }
                // Hide BottomGlassPanel and PinnedSubNewsContainer for Downloads page
                if (mainWindow?.BottomGlassPanel != null)
                {
                    mainWindow.BottomGlassPanel.IsVisible = false;
                }
                if (mainWindow?.BottomDarkPanel != null)
                {
                    mainWindow.BottomDarkPanel.IsVisible = false;
                }
                if (mainWindow?.PinnedSubNewsContainer != null)
                {
                    mainWindow.PinnedSubNewsContainer.IsVisible = false;
                }
                // Show DownloadsPageContent
                if (mainWindow?.DownloadsPageContent != null)
                {
                    mainWindow.DownloadsPageContent.IsVisible = true;
                }
                // Hide WebViewPageContent
                if (mainWindow?.WebViewPageContent != null)
                {
                    mainWindow.WebViewPageContent.IsVisible = false;
                }
                // Deselect Library/Favorites (Downloads is active)
                if (mainWindow?.LibraryControl != null)
                {
                    mainWindow.LibraryControl.IsSelected = false;
                }
                // Refresh downloads data when navigating to Downloads page
                mainWindow?.DownloadsPageContent?.RefreshData();
                break;

            case NavigationPage.WebView:
                _viewModel.ShowWebViewPage();
                var leftPanelVmWv = mainWindow?.LeftPanelContainer?.DataContext as GameLauncher.ViewModels.Navigation.LeftPanelViewModel;
                if (leftPanelVmWv != null)
                {
                    leftPanelVmWv.IsVisible = false;
                }
                if (mainWindow?.RightPanelContainer?.ViewModel != null)
                {
                    mainWindow.RightPanelContainer.ViewModel.IsVisible = false;
                }
                // Hide BottomGlassPanel and PinnedSubNewsContainer for WebView page
                if (mainWindow?.BottomGlassPanel != null)
                {
                    mainWindow.BottomGlassPanel.IsVisible = false;
                }
                if (mainWindow?.BottomDarkPanel != null)
                {
                    mainWindow.BottomDarkPanel.IsVisible = false;
                }
                if (mainWindow?.PinnedSubNewsContainer != null)
                {
                    mainWindow.PinnedSubNewsContainer.IsVisible = false;
                }
                // Hide DownloadsPageContent
                if (mainWindow?.DownloadsPageContent != null)
                {
                    mainWindow.DownloadsPageContent.IsVisible = false;
                }
                // Show WebViewPageContent
                if (mainWindow?.WebViewPageContent != null)
                {
                    mainWindow.WebViewPageContent.IsVisible = true;
                }
                // Deselect Library/Favorites (WebView is active)
                if (mainWindow?.LibraryControl != null)
                {
                    mainWindow.LibraryControl.IsSelected = false;
                }
                break;
        }

        // Recorded only after the page switch, so PageChanged handlers see the new state. A page
        // value with no case still becomes current.
        _currentPage = page;

        // Raise page changed event
        PageChanged?.Invoke(page);
    }

    /// <summary>
    /// Navigate to NewsDetail view with the specified news
    /// </summary>
    public async void NavigateToNewsDetail(GameLauncher.Models.News.MainNews news)
    {
        // Get MainWindow via Avalonia lifetime
        var desktop = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
        MainWindow? mainWindow = desktop?.MainWindow as MainWindow;
        if (mainWindow == null)
        {
            GameLauncher.App.LogErrorToFile("NavigationService.NavigateToNewsDetail(): MainWindow is null");
            return;
        }

        // Load news first
        if (mainWindow.NewsDetailView != null)
        {
            // The article is loaded before the view is shown so its old content is not displayed
            // during the transition.
            mainWindow.NewsDetailView.LoadNews(news);
        }
        else
        {
            GameLauncher.App.LogErrorToFile("NavigationService.NavigateToNewsDetail(): NewsDetailView is null");
            return;
        }

        if (mainWindow.RightPanelContainer?.ViewModel != null)
        {
            await mainWindow.RightPanelContainer.ViewModel.NavigateToNewsDetailAsync();
        }

        // Hide BottomGlassPanel and PinnedSubNewsContainer when in NewsDetail
        if (mainWindow.BottomGlassPanel != null)
        {
            mainWindow.BottomGlassPanel.IsVisible = false;
        }
        if (mainWindow.BottomDarkPanel != null)
        {
            mainWindow.BottomDarkPanel.IsVisible = false;
        }
        if (mainWindow.PinnedSubNewsContainer != null)
        {
            mainWindow.PinnedSubNewsContainer.IsVisible = false;
        }

        // Update Home logo to act as back button
        mainWindow.TopNavigation?.SetHomeActsAsBack(true);
    }

    /// <summary>
    /// Navigate back from NewsDetail to news list
    /// </summary>
    public async void NavigateBackFromNewsDetail()
    {
        var desktop = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
        MainWindow? mainWindow = desktop?.MainWindow as MainWindow;
        if (mainWindow?.RightPanelContainer?.ViewModel != null)
        {
            await mainWindow.RightPanelContainer.ViewModel.NavigateBackFromNewsDetailAsync();
        }

        // Restore BottomGlassPanel and PinnedSubNewsContainer with proper conditions
        if (mainWindow?.BottomGlassPanel != null)
        {
            mainWindow.BottomGlassPanel.IsVisible = ThemeManager.IsShowBottomGlassPanel && ThemeManager.IsBottomGlassStyle;
        }
        if (mainWindow?.BottomDarkPanel != null)
        {
            mainWindow.BottomDarkPanel.IsVisible = ThemeManager.IsShowBottomGlassPanel && !ThemeManager.IsBottomGlassStyle;
        }
        if (mainWindow?.PinnedSubNewsContainer != null)
        {
            mainWindow.PinnedSubNewsContainer.IsVisible = ThemeManager.IsPinSubNewsToBottom;
        }

        // Restore Home logo back to normal
        mainWindow?.TopNavigation?.SetHomeActsAsBack(false);
    }
}
