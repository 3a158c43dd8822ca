/*
 * Code-behind for the launcher's main window. It stores the injected services, sets the view model
 * as DataContext, and hooks four stages: Opened (Mica backdrop and caption buttons), Loaded (panel
 * wiring and localized text), a first-tick backdrop paint, and Closed (Mica reset). The micaActive
 * flag is set in Opened and read in the first-tick paint. UpdateGameViewVisibility turns the
 * selected navigation item into show/hide states for the library views, side panels and top
 * buttons. A repeating timer and two panel PropertyChanged subscriptions start in the constructor.
 */
#nullable enable
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using GameLauncher.Localization;
using GameLauncher.Services;
using GameLauncher.Services.Auth;
using GameLauncher.Services.Monitoring;
using GameLauncher.Services.Platform;
using GameLauncher.ViewModels;
using GameLauncher.ViewModels.Navigation;
using GameLauncher.ViewModels.Settings;
using GameLauncher.Views;
using GameLauncher.Views.UI;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using System;
using System.IO;
using System.Net.Http;
using System.Timers;

namespace GameLauncher;

public partial class MainWindow : Window, ILocalizable
{
    private readonly ErrorLogFileService _errorLogFiles;
    private readonly ModernSettingsViewModel _settingsViewModel;
    private readonly DiscordService _discordService;
    private readonly ErrorContextStore _errorContextStore;
    /// <summary>
    /// Nullable. When it is null, WireServices gives the panels no game action service.
    /// </summary>
    private readonly GameActionService? _gameActionService;
    private readonly LanguageService _languageService;
    private readonly MicaThemeService _micaThemeService;
    private readonly INavigationService _navigationService;
    private readonly SessionManager _sessionManager;
    /// <summary>
    /// Repeating 30-minute timer. Its Elapsed handler runs on a thread-pool thread, not the UI
    /// thread.
    /// </summary>
    private readonly System.Timers.Timer _sessionRefreshTimer;
    private readonly GameLibraryService? _gameLibraryService;

    public MainWindow(
        MainWindowViewModel viewModel,
        ErrorLogFileService errorLogFiles,
        INavigationService navigationService,
        LanguageService languageService,
        MicaThemeService micaThemeService,
        ModernSettingsViewModel settingsViewModel,
        DiscordService discordService,
        ErrorContextStore errorContextStore,
        GameActionService? gameActionService,
        SessionManager sessionManager,
        GameLibraryService? gameLibraryService = null)
    {
        // Set before InitializeComponent so bindings created while loading the markup resolve
        // against the view model.
        DataContext = viewModel;
        _errorLogFiles = errorLogFiles;
        _settingsViewModel = settingsViewModel;
        _discordService = discordService;
        _errorContextStore = errorContextStore;
        _gameActionService = gameActionService;
        _languageService = languageService;
        _micaThemeService = micaThemeService;
        _navigationService = navigationService;
        _sessionManager = sessionManager;
        _gameLibraryService = gameLibraryService;

        InitializeComponent();

        Opened += (_, _) =>
        {
            // TryGetPlatformHandle can return null where no native handle exists. Mica is attached
            // only when a handle is found.
            var windowHandle = TryGetPlatformHandle()?.Handle;
            if (windowHandle is not null)
                _micaThemeService.Attach(windowHandle.Value);

            // micaActive reflects the effect the service actually applied, not the one requested.
            // ApplyInitialMode gets its negation, so Glass is only on when Mica is off.
            micaActive = _micaThemeService.ActiveEffect != MicaEffect.None;
            // Mica mutually exclusive with Glass for this window.
            ViewModel?.OptimizedMode.ApplyInitialMode(!micaActive);

            if (micaActive)
                _micaThemeService.ApplyCaptionButtonTheme(windowHandle, _micaThemeService.CurrentTheme);

            UpdateGameViewVisibility(ViewModel?.SelectedView);
            ViewModel?.RightPanel.ApplyRightPanelToggle();
        };

        Closed += (_, _) =>
        {
            // Undoes the Mica attachment made in Opened.
            _micaThemeService.Reset();
        };

        // Wire up navigation after the visual tree is available
        Loaded += (_, _) =>
        {
            // Download options are refreshed before the panels are wired and their text is filled.
            _settingsViewModel.RefreshDownloadOptions();

            RegisterChildViewModels();
            WireServices();
            ApplyStaticText();
            RefreshContent();
            ApplyCaptionButtonPadding();
            UpdateBackdropImagePadding();
        };

        // Start the session refresh timer (30 minutes)
        _sessionRefreshTimer = new System.Timers.Timer(30 * 60 * 1000);
        _sessionRefreshTimer.Elapsed += SessionRefreshTimer_Elapsed;
        _sessionRefreshTimer.AutoReset = true;
        _sessionRefreshTimer.Start();

        // If ViewModel is null here, neither panel handler is attached, and nothing later in this
        // class attaches it.
        ViewModel?.LeftPanel.PropertyChanged += LeftPanel_PropertyChanged;
        ViewModel?.BottomActionBar.PropertyChanged += BottomActionBar_PropertyChanged;

        // Paint the window chrome backdrop once during the first tick.
        OnNextTick(() =>
        {
            byte[]? chromeBytes = null;
            try
            {
                // Plain string concatenation, so AssetPath must end with a separator. For example,
                // "Assets/" plus a LauncherBase of "Default" gives
                // "Assets/LauncherBackgrounds/Default.png".
                var chromePath = _navigationService.AssetPath + $"LauncherBackgrounds/{Backdrop.LauncherBase}.png";
                chromeBytes = File.ReadAllBytes(chromePath);
            }
            catch { }
            Backdrop.ApplyChromeBackdrop(chromeBytes);
            // Mica mutually exclusive with Glass for this window.
            if (micaActive) GlassContainer.IsVisible = false;

            // The blur shows when either the right panel or the bottom action bar is visible.
            UpdateBackgroundBlurVisibility(ViewModel?.RightPanel.IsVisible == true || ViewModel?.BottomActionBar.IsVisible == true);
            UpdateTopDarkPanelVisibility();
        }, 1);
    }


    private void RegisterChildViewModels()
    {
        ViewModel?.TopNavigation.SetChildViewModels(settingsViewModel: _settingsViewModel);
    }

    private void WireServices()
    {
        
        // All wiring is skipped when DataContext is not a MainWindowViewModel.
        if (DataContext is MainWindowViewModel vm)
        {
            
            vm.LeftPanel.SetDiscordService(_discordService);
            vm.RightPanel.SetDiscordService(_discordService);
            vm.BottomActionBar.SetDiscordService(_discordService);
            vm.LeftPanel.SetErrorContextStore(_errorContextStore);
            
            // Only set GameActionService if actionService is available
            if (this._gameActionService is not null)
            {
                
                vm.LeftPanel.SetGameActionService(_gameActionService);
                vm.RightPanel.SetGameActionService(_gameActionService);
                vm.BottomActionBar.SetGameActionService(_gameActionService);
            }
            
            // Gives the left panel a reference back to this window.
            vm.LeftPanel.SetParentView(this);
        }

    }

    private void RefreshContent()
    {
        UpdateGameViewVisibility(ViewModel?.SelectedView);
        ViewModel?.LeftPanel.UpdateLocalizedText();
        ViewModel?.BottomActionBar.UpdateLocalizedText();
        ViewModel?.VersionInfo.UpdateLocalizedText();
    }

    private void UpdateGameViewVisibility(INavigationItem? item)
    {
        // Visibility is left unchanged until both named controls exist, for example before the
        // template is built. A null item also leaves everything as it is.
        if (LibraryView is null || PlayButtonsView is null)
        {
            return;
        }

        var selectedItem = item;
        if (selectedItem is null) return;

        // Library / parent tabs: legacy LibraryView for the bundled-csv apps (page 0), modern
        // GameLibraryControl for the DB-backed Main_menu page.
        if (selectedItem == ViewModel?.TopNavigation.Library || selectedItem == ViewModel?.TopNavigation.NewGames)
        {
            LibraryView.IsVisible = false;
            ModernLibraryView.IsVisible = true;
        }
        else if (selectedItem == ViewModel?.TopNavigation.OldGames)
        {
            ModernLibraryView.IsVisible = false;
            LibraryView.IsVisible = true;
        }
        else
        {
            LibraryView.IsVisible = false;
            ModernLibraryView.IsVisible = false;
        }

        if (DownloadsPageView is not null)
            DownloadsPageView.IsVisible = selectedItem == ViewModel?.TopNavigation.Downloads;

        // Matched by FilePath string, not by type, unlike the Downloads check above.
        if (WebViewPageView is not null)
            WebViewPageView.IsVisible = selectedItem.FilePath == "WebViewPage";

        if (left_panel_container is not null)
        {
            // The left panel is hidden for detail, settings, downloads and web pages. It stays
            // visible for the library-style tabs.
            if (selectedItem is SettingsPage or GameItem or AppItem or DownloadsPage or WebViewItem || selectedItem.GetType().Name == "WebViewPage")
                left_panel_container.IsVisible = false;
            else
                left_panel_container.IsVisible = true;
        }

        var isGameSelected = selectedItem is GameItem;
        var isAppSelected = selectedItem is AppItem;
        // A game whose FilePath ends in "stu_450", in any letter case, counts as stu_450. For
        // example, "Games/STU_450" matches.
        var isStu450 = isGameSelected && selectedItem?.FilePath?.EndsWith("stu_450", StringComparison.OrdinalIgnoreCase) == true;
        // Icarus is matched by either its display name or its FilePath, both ignoring case.
        var isIcarusGame = isGameSelected && (
            string.Equals(selectedItem?.Name, "Icarus 1.0", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(selectedItem?.FilePath, "icarus_100", StringComparison.OrdinalIgnoreCase));
        if (RightPanelContainerGrid is not null)
            RightPanelContainerGrid.IsVisible = (isGameSelected && !isStu450 && !isIcarusGame) || isAppSelected;
        // This also hides ConnectionErrorContainer, but the assignment near the end of this method
        // sets that container's final visibility.
        if (!GlassContainer.Classes.Contains("ScrollViewerGlass"))
            HideNoContentContainer();;

        var gradientEnabled = isGameSelected || isAppSelected;
        if (RightPanelGradient is not null)
        {
            RightPanelGradient.IsVisible = gradientEnabled;
        }

        // Reads the ModernLibraryView visibility set earlier in this call. With Library selected,
        // appLibraryShowing is true, so the top library button is hidden and the connection error
        // container is shown.
        var appLibraryShowing = ModernLibraryView?.IsVisible == true || isAppSelected;
        var showTopLibraryButton = !appLibraryShowing;
        if (TopLibraryButton is not null)
        {
            TopLibraryButton.IsVisible = showTopLibraryButton;
        }

        // Uses the original item, which is the same object as selectedItem.
        var showTopAppSettings = item is GameItem || item is AppItem || item is WebViewItem;
        if (TopAppSettingsButton is not null)
        {
            TopAppSettingsButton.IsVisible = showTopAppSettings;
        }

        var showConnectionError = appLibraryShowing;
        if (ConnectionErrorContainer is not null)
        {
            ConnectionErrorContainer.IsVisible = showConnectionError;
        }
    }

    /// <summary>
    /// The counterpart of HideNoContentContainer; it affects only NoAppsAssignedContainer.
    /// </summary>
    private void ShowNoContentContainer()
    {
        if (NoAppsAssignedContainer is not null)
        {
            NoAppsAssignedContainer.IsVisible = true;
        }
    }

    private void HideNoContentContainer()
    {
        if (NoAppsAssignedContainer is not null)
        {
            NoAppsAssignedContainer.IsVisible = false;
        }
        if (ConnectionErrorContainer is not null)
        {
            ConnectionErrorContainer.IsVisible = false;
        }
    }

    private void DiagnosticsButton_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // The store's entries are taken through SnapshotAndClear before the report is built.
        var entries = _errorContextStore.SnapshotAndClear();
        // The status line falls back to "Unknown" when there is no view model or left panel.
        var appStatus = ViewModel?.LeftPanel is { } leftPanel
            ? $"Connected to {leftPanel.AppLabelDisplay} ({leftPanel.AppLabelData})"
            : "Unknown";

        // The success flag and the out value are discarded, so nothing in this handler reacts to a
        // failed report.
        _errorLogFiles.TryGenerateDiagnostics(appStatus, entries, out _);
    }
}
