using System;
using System.Linq;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using Avalonia.Media.Transformation;
using Avalonia.Platform;
using Avalonia.Threading;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Microsoft.Extensions.DependencyInjection;
using GameLauncher.Models.App;
using GameLauncher.Models.App.Interfaces;
using GameLauncher.ViewModels;
using GameLauncher.ViewModels.Navigation;
using GameLauncher.ViewModels.News;
using GameLauncher.ViewModels.UI;
using GameLauncher.Views.News;
using GameLauncher.Views.Navigation;
using GameLauncher.Views.UI;
using GameLauncher.Services.Navigation;
using GameLauncher.Services.Configuration;
using GameLauncher.Services.Launcher;
using GameLauncher.Services.Patching;
using GameLauncher.Services.News;
using GameLauncher.Services.UI;
using GameLauncher.Services.App;
using GameLauncher.Services.LiveStatus;
using GameLauncher.Services.Analytics;
using GameLauncher.Services.Offline;
using GameLauncher.Controls;
using GameLauncher.Localization;
using System.Reactive.Disposables;

namespace GameLauncher
{
    /// <summary>
    /// MainWindow with specialized service managers.
    /// </summary>
    public partial class MainWindow : Window, ILocalizable
    {
        private bool _contentInitialized = false;
        internal INewsService? _newsService;
        internal ViewModels.News.NewsSlideshowViewModel? _newsSlideshowViewModel;
        private ViewModels.News.NewsPageViewModel? _newsPageViewModel;
        private AnalyticsService? _analyticsService;
        private Services.UI.OptimizedModeService? _optimizedModeService;
        private CompositeDisposable? _disposables;


        // Cached references - populated once on content load, reused thereafter
        private IImage? _cachedBackgroundImageSource;
        private Panel? _cachedRightPanelParent;
        private Grid? _cachedLogoParent;
        private Image? _cachedLogoImage;
        private WindowState _cachedWindowState;
        private TrayIcon? _trayIcon;

        // Performance optimization flags
        private bool _isInOptimizedMode;
        private string? _liveStatusSignature;

        /// <summary>
        /// Raised after the main window shell has loaded its initial content.
        /// </summary>
        public event EventHandler? ContentLoaded;

        /// <summary>
        /// The main view model for the launcher.
        /// </summary>
        public MainWindowViewModel ViewModel
        {
            // Returns null at runtime whenever DataContext is not a MainWindowViewModel, despite
            // the non-null type.
            get => (DataContext as MainWindowViewModel)!;
            set => DataContext = value;
        }

        // === SERVICES - Specialized managers for better separation of concerns ===
        public IAppLaunchManager GameLaunchOrchestrator { get; private set; } = null!;
        public ILauncherConfigurationService LauncherConfigService { get; private set; } = null!;
        public IVersionDisplayService VersionDisplayService { get; private set; } = null!;
        public IUIThreadService UIThreadService { get; private set; } = null!;
        public IAppEnvironmentManager GameEnvironmentService { get; private set; } = null!;
        public ILiveStatusService LiveStatusService { get; private set; } = null!;
        public IAppUtilityManager GameUtilityService { get; private set; } = null!;
        public IPatchingService PatchingService { get; private set; } = null!;
        public IAppLibraryManager GameLibraryService { get; private set; } = null!;
        public IAppSelectionService GameSelectionManager { get; private set; } = null!;
        public IAppInstallationService GameInstallationService { get; private set; } = null!;
        public ILauncherUIService LauncherUIService { get; private set; } = null!;
        public IAppCategoryService GameCategoryService { get; private set; } = null!;
        public NewsUIService NewsUIService { get; private set; } = null!;
        public IAppStatusManager GameStatusManager { get; private set; } = null!;
        public ViewModels.UI.OptimizedModeViewModel OptimizedModeVM { get; private set; } = null!;

        // ViewModels for the new left panel
        public LiveStatusViewModel LiveStatusVM { get; } = new LiveStatusViewModel();

        private int _cachedRightPanelIndex = -1;

        /// <summary>
        /// Gets the service provider for resolving services.
        /// </summary>
        public IServiceProvider ServiceProvider { get; private set; } = null!;

        // === PROPERTY ACCESSORS - Forward to decomposed controls ===

        /// <summary>
        /// Games cover panel WrapPanel (accessor to GameLibraryContent.GamesCoversPanel) - used by services
        /// </summary>
        public WrapPanel? GamesCovers_List => GameLibraryContent?.GamesCoversPanel;

        /// <summary>
        /// Search bar control (accessor to GameLibraryContent.SearchBar)
        /// </summary>
        public SearchBarControl? SearchBar => GameLibraryContent?.SearchBar;

        /// <summary>
        /// List elements as user controls (accessors to GameLibraryContent)
        /// </summary>
        public ListElementControl? ListElement_AllGames => GameLibraryContent?.ListElement_AllGames;
        public ListElementControl? ListElement_FreeToPlay => GameLibraryContent?.ListElement_FreeToPlay;
        public ListElementControl? ListElement_Multiplayer => GameLibraryContent?.ListElement_Multiplayer;
        public ListElementControl? ListElement_MacOS => GameLibraryContent?.ListElement_MacOS;
        public ListElementControl? ListElement_Mobile => GameLibraryContent?.ListElement_Mobile;
        public ListElementControl? ListElement_Installed => GameLibraryContent?.ListElement_Installed;
        public ListElementControl? ListElement_Favorites => GameLibraryContent?.ListElement_Favorites;

        // === PROGRESS ACCESSORS - Forward to decomposed controls ===

        /// <summary>
        /// Progress indicator control (left panel instance - accessor to LeftPanelContainer.ProgressIndicatorControl) - used by launch/installation services
        /// </summary>
        public ProgressIndicatorViewModel? ProgressIndicatorVM => LeftPanelContainer?.ProgressIndicatorControl?.ViewModel;

        /// <summary>
        /// Status text control (left panel instance - accessor to LeftPanelContainer.StatusTextControl) - used by all services
        /// </summary>
        public StatusTextViewModel? StatusTextVM => LeftPanelContainer?.StatusTextControl?.ViewModel;

        /// <summary>
        /// Horizontal progress bar (left panel instance - accessor to LeftPanelContainer.HorizontalProgressBarControl) - used by launch/installation services
        /// </summary>
        public HorizontalProgressBarViewModel? HorizontalProgressBarVM => LeftPanelContainer?.HorizontalProgressBarControl?.ViewModel;

        /// <summary>
        /// Bottom panel progress bar control (accessor to BottomPanelProgressBar)
        /// </summary>
        public HorizontalProgressBarControl? BottomPanelProgressBarControl => BottomPanelProgressBar;

        /// <summary>
        /// Bottom panel progress bar (accessor to BottomPanelProgressBar.ViewModel)
        /// </summary>
        public HorizontalProgressBarViewModel? BottomPanelProgressBarVM => BottomPanelProgressBar?.ViewModel;

        /// <summary>
        /// Bottom panel circular progress indicator container (accessor to BottomPanelCircularProgress)
        /// </summary>
        public Control? BottomPanelCircularProgressContainer => BottomPanelCircularProgress;

        /// <summary>
        /// Progress indicator control (accessor to BottomPanelProgressIndicator.ViewModel)
        /// </summary>
        public ProgressIndicatorViewModel? BottomPanelProgressIndicatorVM => BottomPanelProgressIndicator?.ViewModel;

        /// <summary>
        /// Status text control (accessor to BottomPanelStatusText.ViewModel)
        /// </summary>
        public StatusTextViewModel? BottomPanelStatusTextVM => BottomPanelStatusText?.ViewModel;

        /// <summary>
        /// Play button control ViewModel (accessor to ViewModel.PlayButtonVM)
        /// </summary>
        public PlayButtonViewModel? PlayButtonVM => ViewModel?.PlayButtonVM;

        /// <summary>
        /// Environment selector control ViewModel (accessor to LeftPanelContainer) - used by launch/installation services
        /// </summary>
        public EnvironmentSelectorViewModel? EnvironmentSelectorVM => LeftPanelContainer?.EnvironmentSelectorControl?.DataContext as EnvironmentSelectorViewModel;

        // === GLOBAL SERVICES & UI ELEMENTS ===

        /// <summary>
        /// Top navigation ViewModel (accessor to TopNavigationControl) - used by color management services
        /// </summary>
        public TopNavigationViewModel? TopNavigationVM => (TopNavigation as Control)?.DataContext as TopNavigationViewModel;

        /// <summary>
        /// Left panel ViewModel (accessor to LeftPanelControl) - used by selection services
        /// </summary>
        public LeftPanelViewModel? LeftPanelVM => (LeftPanelContainer as Control)?.DataContext as LeftPanelViewModel;

        /// <summary>
        /// Right panel ViewModel (accessor to RightPanelControl) - used by patch management and UI state services
        /// </summary>
        public RightPanelViewModel? RightPanelVM => RightPanelContainer?.ViewModel;

        /// <summary>
        /// News slideshow control (accessor to RightPanelControl)
        /// </summary>
        public NewsSlideshowControl? NewsSlideshow => RightPanelContainer?.NewsSlideshow;

        /// <summary>
        /// News detail view control (accessor to RightPanelControl)
        /// </summary>
        public NewsDetailControl? NewsDetailView => RightPanelContainer?.NewsDetailView;

        /// <summary>
        /// Content inferior stack panel (accessor to RightPanelControl)
        /// </summary>
        public StackPanel? Content_Inferior => RightPanelContainer?.Content_Inferior;

        /// <summary>
        /// Sub-news scroll viewer (accessor to RightPanelControl)
        /// </summary>
        public ScrollViewer? SubNewsScrollViewer => RightPanelContainer?.SubNewsScrollViewer;

        /// <summary>
        /// Alert notification control (accessor to RightPanelControl)
        /// </summary>
        public AlertNotificationControl? AlertNotification => RightPanelContainer?.AlertNotification;

        /// <summary>
        /// NavBar news alert notification control (accessor to TopNavigation)
        /// </summary>
        public NavBarNewsAlertControl? NavBarNewsAlert => TopNavigation?.NavBarNewsAlert;

        /// <summary>
        /// Flag to track if environment dropdown is ready for launch.
        /// </summary>
        public bool _envDropdownReady = true; // Default true for normal selection mode

        /// <summary>
        /// Constructor for MainWindow.
        /// Initializes the view model, component, and specialized service managers with event subscriptions.
        /// </summary>
        public MainWindow()
        {
            // Order matters: the view model must exist before the XAML loads so bindings find it,
            // and the controls from InitializeComponent must exist before services look them up
            // (OptimizedModeControl, LeftPanelContainer).
            InitializeViewModel();
            InitializeComponent();
            InitializeTrayIcon();
            InitializeServices();
            InitializeManagers();
            InitializeControls();
            SetupWindowEventHandlers();

            // The disposables container is created only after every initializer has run, so none
            // of them can add to it.
            _disposables = new CompositeDisposable();

            // Register for language change to update controls
            LocalizationManager.Register(this);
        }

        /// <summary>
        /// Initializes the view model and registers it with NavigationService.
        /// </summary>
        private void InitializeViewModel()
        {
            // Initialize ViewModel FIRST
            ViewModel = new MainWindowViewModel();
            // NavigationService gets the view model right after it is created, before any control
            // or service can navigate.
            NavigationService.Initialize(ViewModel);
        }

        /// <summary>
        /// Initializes the system tray icon with context menu.
        /// </summary>
        private void InitializeTrayIcon()
        {
            // Any failure while building the tray icon is logged and swallowed, so the window
            // still opens without a tray icon.
            try
            {
                // The icon starts hidden; it is only made visible elsewhere.
                _trayIcon = new TrayIcon
                {
                    ToolTipText = "Game Launcher",
                    IsVisible = false
                };

                // The stream is disposed when this block ends, so the WindowIcon is built from it
                // inside the block.
                using (var iconStream = AssetLoader.Open(new Uri("avares://GameLauncher/Assets/App/Icon.ico")))
                {
                    _trayIcon.Icon = new WindowIcon(iconStream);


                    var contextMenu = new NativeMenu();

                    var showItem = new NativeMenuItem { Header = "Show Launcher" };
                    showItem.Click += TrayIcon_ShowLauncher;
                    contextMenu.Add(showItem);

                    contextMenu.Add(new NativeMenuItemSeparator());

                    var exitItem = new NativeMenuItem { Header = "Exit" };
                    exitItem.Click += TrayIcon_Exit;
                    contextMenu.Add(exitItem);

                    _trayIcon.Menu = contextMenu;
                    _trayIcon.Clicked += TrayIcon_Clicked;


                    // Without a current Application the icons cannot be registered, and the tray
                    // icon is built but never shown.
                    if (Application.Current != null)
                    {
                        var icons = new TrayIcons { _trayIcon };
                        TrayIcon.SetIcons(Application.Current, icons);
                        App.LogErrorToFile("[TRAY_ICON] Tray icon initialized successfully");
                    }
                    else
                    {
                        App.LogErrorToFile("[TRAY_ICON] Warning: Application.Current is null");
                    }
                }
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[TRAY_ICON] Error initializing tray icon: {ex.Message}");
            }
        }

        /// <summary>
        /// Initializes application services and event subscriptions.
        /// Retrieves services from the DI container and sets up event handlers for app changes, settings, and window events.
        /// </summary>
        private void InitializeServices()
        {
            System.Console.WriteLine("[FLOW-4] ========== MainWindow.InitializeServices() - Service Resolution ==========");
            // Every failure here is logged and swallowed, so the window keeps running; any service
            // not yet assigned stays null despite its null! initializer.
            try
            {
                // Get services from App.ServiceProvider
                var serviceProvider = App.ServiceProvider ?? throw new InvalidOperationException("ServiceProvider not initialized");

                _newsService = serviceProvider.GetRequiredService<INewsService>();
                _newsSlideshowViewModel = serviceProvider.GetRequiredService<ViewModels.News.NewsSlideshowViewModel>();
                _newsPageViewModel = serviceProvider.GetRequiredService<ViewModels.News.NewsPageViewModel>();
                _analyticsService = App.AnalyticsService;
                LauncherConfigService = serviceProvider.GetRequiredService<ILauncherConfigurationService>();
                // Set MainWindow reference on the service so it can bind directly to MainWindowViewModel
                ((LauncherConfigurationService)LauncherConfigService).SetMainWindow(this);

                VersionDisplayService = new VersionDisplayService(this);
                UIThreadService = serviceProvider.GetRequiredService<IUIThreadService>();

                GameLibraryService = serviceProvider.GetRequiredService<IAppLibraryManager>();
                GameLibraryService.SetMainWindow(this);
                GameCategoryService = new AppCategoryService(this, new System.Collections.Generic.List<Views.App.AppCoverControl>());
                GameLibraryContent.CategorySelected += category => GameCategoryService.SelectCategory(category);
                GameLibraryContent.SearchTextChanged += text => GameCategoryService.SearchFieldTextChanged(text);
                GameUtilityService = serviceProvider.GetRequiredService<IAppUtilityManager>();

                GameEnvironmentService = serviceProvider.GetRequiredService<IAppEnvironmentManager>();
                // Environment and launch managers get the window and view model before the
                // selection service is built from them below.
                GameEnvironmentService.SetMainWindow(this, ViewModel);

                GameLaunchOrchestrator = serviceProvider.GetRequiredService<IAppLaunchManager>();
                GameLaunchOrchestrator.SetMainWindow(this, ViewModel);

                var gameVisualsService = new AppVisualsService(this);
                GameStatusManager = serviceProvider.GetRequiredService<IAppStatusManager>();
                GameStatusManager.SetMainWindow(this, ViewModel);
                // The provider is exposed only after the services above were resolved; if one of
                // them throws, it stays null.
                ServiceProvider = serviceProvider;

                // Initialize service dependencies
                GameSelectionManager = new AppSelectionService(this, GameEnvironmentService, gameVisualsService, GameStatusManager, GameUtilityService);
                GameInstallationService = new AppInstallationService(this);
                LauncherUIService = new LauncherUIService(this);
                NewsUIService = new NewsUIService(this);

                PatchingService = new PatchingService(this);

                // Create OptimizedModeViewModel (reactive optimized mode)
                var appLaunchService = serviceProvider.GetRequiredService<GameLauncher.Services.App.IAppExecutionService>();
                // Directory and environment are passed as delegates, so the view model reads the
                // current values each time instead of the ones present now.
                OptimizedModeVM = new ViewModels.UI.OptimizedModeViewModel(
                    appLaunchService,
                    GameLibraryService,
                    GameStatusManager,
                    () => GameEnvironmentService.MainAppDirectory,
                    () => GameEnvironmentService.CurrentSelectedEnvironment);

                // Bind OptimizedModeVM to OptimizedModeControl
                OptimizedModeControl.DataContext = OptimizedModeVM;

                // Subscribe to download completion events from DownloadMonitorService
                if (Avalonia.Application.Current is App app && app.DownloadMonitorService != null)
                {
                    app.DownloadMonitorService.DownloadCompleted += OnDownloadCompleted;
                    App.LogErrorToFile("[MainWindow] Subscribed to DownloadMonitorService.DownloadCompleted event");
                }

                // Subscribe to offline mode changes to show/hide the indicator
                var offlineModeService = serviceProvider.GetService<IOfflineModeService>();
                // Offline mode is optional; with no such service the indicator is simply never
                // updated.
                if (offlineModeService != null)
                {
                    offlineModeService.OfflineModeChanged += OnOfflineModeChanged;
                    offlineModeService.RefreshingChanged += OnOfflineRefreshingChanged;
                    // Apply the current state in case the service settled before subscription completed.
                    ApplyOfflineStatus(offlineModeService.IsOffline);
                }

                // Live status hosts (environment selector row + Play button) + data source
                LiveStatusService = serviceProvider.GetService<ILiveStatusService>()!;
                // Runs after LiveStatusService is assigned so the StatusUpdated handler can be
                // attached.
                InitializeLiveStatus();

                // Subscribe to language changes
                DesktopLocalization.LanguageChanged += OnLanguageChanged;

                TryHookLauncherPopupOrchestrator(serviceProvider);

                // Anonymous hardware survey
                TrackHardwareSurvey();

                System.Console.WriteLine("[FLOW-4.1] MainWindow.InitializeServices(): All services resolved successfully");
            }
            catch (Exception ex)
            {
                var errorMsg = $"[ERROR] MainWindow.InitializeServices(): Failed to initialize - {ex.Message}";
                System.Console.WriteLine(errorMsg);
                App.LogErrorToFile($"{errorMsg} - {ex.Message}");
            }
        }

        /// <summary>
        /// Get current app info
        /// </summary>
        public AppInfo? CurrentApp => GameLibraryService?.CurrentApp;

        /// <summary>
        /// Wires the reusable <see cref="Views.UI.LiveStatusControl"/> instances to the
        /// shared <see cref="LiveStatusVM"/> and to <see cref="ILiveStatusService"/>.
        /// </summary>
        private void InitializeLiveStatus()
        {
            // Host 1: small pill under the environment selector
            var environmentLiveStatus = LeftPanelContainer?.EnvironmentSelectorControl?.LiveStatusIndicator;
            // Each host is optional; a missing control is skipped and recorded in the log line
            // below.
            if (environmentLiveStatus != null)
            {
                // All three hosts share one view model, so a single snapshot updates every badge
                // at once.
                environmentLiveStatus.DataContext = LiveStatusVM;
            }

            // Host 2: above the Play button
            var abovePlayLiveStatus = LeftPanelContainer?.LiveStatusAbovePlayButtonControl;
            if (abovePlayLiveStatus != null)
            {
                abovePlayLiveStatus.DataContext = LiveStatusVM;
            }

            // Host 3: compact pill inside the Play button (Inline)
            var playLiveStatus = LeftPanelContainer?.PlayButtonControl?.LiveStatusBadge;
            if (playLiveStatus != null)
            {
                playLiveStatus.DataContext = LiveStatusVM;
            }

            // Without a service no snapshot ever arrives and the badges keep their initial state.
            if (LiveStatusService != null)
            {
                LiveStatusService.StatusUpdated += OnLiveStatusUpdated;
            }

            App.LogErrorToFile($"[LiveStatus] Hosts wired - environmentRow: {environmentLiveStatus != null}, abovePlay: {abovePlayLiveStatus != null}, insidePlay: {playLiveStatus != null}");
        }

        /// <summary>
        /// Pushes a new snapshot from the data source into the view model.
        /// </summary>
        private void OnLiveStatusUpdated(object? sender, LiveStatusSnapshot snapshot)
        {
            // Called on whatever thread raises the event; no dispatch to the UI thread happens
            // here.
            LiveStatusVM.ApplySnapshot(snapshot);
        }

        /// <summary>
        /// Re-evaluates the live-status configuration from the current app settings
        /// and (re)starts the data source only when the relevant fields actually
        /// changed (app, environment, mode, metric, url, interval or fields). This keeps a
        /// repeated appearance refresh from tearing down the running subscription
        /// when nothing about live status changed.
        /// </summary>
        public void RefreshLiveStatus(GameLauncher.API.Models.AppModel.AppAppearanceSettings? appSettings)
        {
            // With no settings there is nothing to compare or start; the stored signature and the
            // running feed are left as they are.
            if (appSettings == null)
            {
                return;
            }

            // A missing app or environment becomes "-" in the signature, so switching from none to
            // a real one still counts as a change.
            var app = CurrentApp;
            var environment = GameEnvironmentService?.CurrentSelectedEnvironment;

            // The structured fields decide whether the running subscription has to be
            // restarted, so they're part of the signature. Display settings are
            // re-applied to the view model just below on every refresh.
            var signature = string.Join("|",
                app?.App?.Id.ToString() ?? "-",
                environment?.Id.ToString() ?? "-",
                appSettings.LiveStatusMode,
                appSettings.LiveStatusMetric,
                appSettings.LiveStatusUrl,
                appSettings.LiveStatusRefreshSeconds.ToString(),
                appSettings.LiveStatusValueField,
                appSettings.LiveStatusOnlineField);

            // Display settings are applied on every call, before the signature check, so
            // appearance changes reach the badge even when the feed is not restarted.
            LiveStatusVM.ApplySettings(appSettings);

            // An equal signature means the running subscription already matches, so only the view
            // is repainted from the service's current snapshot; tearing it down here would
            // interrupt a feed that has nothing new to fetch.
            if (_liveStatusSignature == signature)
            {
                // Same connection — just repaint with the current snapshot.
                LiveStatusVM.ApplySnapshot(LiveStatusService?.Current);
                return;
            }

            // The signature is stored before Start runs, so a second refresh with the same
            // settings will not start the feed again even if this start fails.
            _liveStatusSignature = signature;
            LiveStatusService?.Start(app, environment);
        }

        /// <summary>
        /// Re-evaluates the live-status configuration from the current app's
        /// appearance settings.
        /// </summary>
        public void RefreshLiveStatus()
        {
            // With no current app or no appearance settings this passes null, and the call returns
            // without changes.
            RefreshLiveStatus(CurrentApp?.App?.AppearanceSettings);
        }
    }
}
