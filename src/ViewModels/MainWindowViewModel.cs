/*
 * View model for the launcher's main window. It holds bindable state for alerts, page visibility,
 * the empty, connection-error and offline panels, and the play button, and each settable property
 * raises change notifications through ReactiveUI. The constructor sizes the window from the saved
 * resolution index and sets defaults. It then wires observations so the computed properties are
 * re-announced whenever their inputs change, and finally creates the window commands. Each Show*
 * method switches pages by setting one of the four content flags true and the other three false,
 * then sets play button visibility. Subscriptions are added to the base class's Disposables, so
 * they end with the view model.
 */
using ReactiveUI;
using System.Threading.Tasks;
using System.Reactive;
using System;
using System.Reactive.Disposables;
using GameLauncher.ViewModels.Base;
using GameLauncher.ViewModels.UI;
using GameLauncher.Models;
using GameLauncher.Models.Window;
using GameLauncher.Localization;

namespace GameLauncher.ViewModels
{
    /// <summary>
    /// Main window ViewModel using MVVM architecture
    /// Manages main launcher functionality with modular components
    /// </summary>
    public class MainWindowViewModel : WindowViewModelBase
    {
        #region Commands

        /// <summary>
        /// These start as null! only to satisfy nullable analysis. The constructor assigns real
        /// commands through InitializeWindowCommands before any caller can reach them. Their
        /// actions are empty, so executing one only emits a Unit value to whatever observes the
        /// command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> MinimizeCommand { get; private set; } = null!;
        public ReactiveCommand<Unit, Unit> MaximizeCommand { get; private set; } = null!;
        public ReactiveCommand<Unit, Unit> CloseCommand { get; private set; } = null!;

        #endregion

        #region Core Properties

        /// <summary>
        /// Backing fields start as empty strings rather than null, so bindings never receive null
        /// before the constructor assigns values.
        /// </summary>
        private string _launcherVersionText = "";
        public string LauncherVersionText
        {
            get => _launcherVersionText;
            // RaiseAndSetIfChanged stores the value and raises PropertyChanged only when it
            // differs from the current one. Assigning the same text twice therefore notifies
            // bindings once.
            set => this.RaiseAndSetIfChanged(ref _launcherVersionText, value);
        }

        private string _alertNotificationText = "";
        public string AlertNotificationText
        {
            get => _alertNotificationText;
            set => this.RaiseAndSetIfChanged(ref _alertNotificationText, value);
        }

        private bool _alertNotificationVisible = false;
        public bool AlertNotificationVisible
        {
            get => _alertNotificationVisible;
            set => this.RaiseAndSetIfChanged(ref _alertNotificationVisible, value);
        }

        private string _alertIconSource = "";
        public string AlertIconSource
        {
            get => _alertIconSource;
            set => this.RaiseAndSetIfChanged(ref _alertIconSource, value);
        }

        /// <summary>
        /// Whether the alert notification is visible in the current view.
        /// </summary>
        public bool AlertVisibleInCurrentView => AlertNotificationVisible;

        #endregion

        #region Content Visibility Properties

        private bool _patchAndNewsContentVisible = false;
        public bool PatchAndNewsContentVisible
        {
            get => _patchAndNewsContentVisible;
            set => this.RaiseAndSetIfChanged(ref _patchAndNewsContentVisible, value);
        }

        private bool _gameLibraryContentVisible = false;
        public bool GameLibraryContentVisible
        {
            get => _gameLibraryContentVisible;
            set => this.RaiseAndSetIfChanged(ref _gameLibraryContentVisible, value);
        }

        private bool _downloadsPageContentVisible = false;
        public bool DownloadsPageContentVisible
        {
            get => _downloadsPageContentVisible;
            set => this.RaiseAndSetIfChanged(ref _downloadsPageContentVisible, value);
        }

        private bool _webViewPageContentVisible = false;
        public bool WebViewPageContentVisible
        {
            get => _webViewPageContentVisible;
            set => this.RaiseAndSetIfChanged(ref _webViewPageContentVisible, value);
        }

        private bool _refreshAllContainerVisible = false;
        public bool RefreshAllContainerVisible
        {
            get => _refreshAllContainerVisible;
            set => this.RaiseAndSetIfChanged(ref _refreshAllContainerVisible, value);
        }

        private bool _hasNoAppsAssigned = false;
        public bool HasNoAppsAssigned
        {
            get => _hasNoAppsAssigned;
            set => this.RaiseAndSetIfChanged(ref _hasNoAppsAssigned, value);
        }

        /// <summary>
        /// The localized defaults are looked up once, when field initializers run before the
        /// constructor body. They show the language active at creation, and a later change needs an
        /// explicit assignment to these properties.
        /// </summary>
        private string _noAppsAssignedTitle = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_NoAppsAssignedTitle);
        public string NoAppsAssignedTitle
        {
            get => _noAppsAssignedTitle;
            set => this.RaiseAndSetIfChanged(ref _noAppsAssignedTitle, value);
        }

        private string _noAppsAssignedMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_NoAppsAssignedMessage);
        public string NoAppsAssignedMessage
        {
            get => _noAppsAssignedMessage;
            set => this.RaiseAndSetIfChanged(ref _noAppsAssignedMessage, value);
        }

        private bool _hasConnectionError = false;
        public bool HasConnectionError
        {
            get => _hasConnectionError;
            set => this.RaiseAndSetIfChanged(ref _hasConnectionError, value);
        }

        private string _connectionErrorTitle = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_ConnectionErrorTitle);
        public string ConnectionErrorTitle
        {
            get => _connectionErrorTitle;
            set => this.RaiseAndSetIfChanged(ref _connectionErrorTitle, value);
        }

        private string _connectionErrorMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_ConnectionErrorMessage);
        public string ConnectionErrorMessage
        {
            get => _connectionErrorMessage;
            set => this.RaiseAndSetIfChanged(ref _connectionErrorMessage, value);
        }

        private string _connectionErrorRetryButton = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Home_ConnectionErrorRetryButton);
        public string ConnectionErrorRetryButton
        {
            get => _connectionErrorRetryButton;
            set => this.RaiseAndSetIfChanged(ref _connectionErrorRetryButton, value);
        }

        /// <summary>
        /// This is computed with no backing field, so it raises nothing by itself; the two-property
        /// observation in SetupPropertyObservations announces it. For example, HasNoAppsAssigned
        /// false and HasConnectionError true gives false, which hides the main panels.
        /// </summary>
        public bool ShowMainPanels => !HasNoAppsAssigned && !HasConnectionError;

        /// <summary>
        /// This depends on three inputs, so both the two-property observation and the
        /// PatchAndNewsContentVisible observation raise it. With no error flags and the news page
        /// shown it is true; switching to the library makes it false.
        /// </summary>
        public bool ShowBottomActionBar => ShowMainPanels && PatchAndNewsContentVisible;

        private bool _isOfflineStatusVisible;
        public bool IsOfflineStatusVisible
        {
            get => _isOfflineStatusVisible;
            set => this.RaiseAndSetIfChanged(ref _isOfflineStatusVisible, value);
        }

        private string _offlineStatusMessage = string.Empty;
        public string OfflineStatusMessage
        {
            get => _offlineStatusMessage;
            set => this.RaiseAndSetIfChanged(ref _offlineStatusMessage, value);
        }

        private string _offlineStatusSubtitle = string.Empty;
        public string OfflineStatusSubtitle
        {
            get => _offlineStatusSubtitle;
            set => this.RaiseAndSetIfChanged(ref _offlineStatusSubtitle, value);
        }

        private bool _isRefreshingOfflineStatus;
        public bool IsRefreshingOfflineStatus
        {
            get => _isRefreshingOfflineStatus;
            set => this.RaiseAndSetIfChanged(ref _isRefreshingOfflineStatus, value);
        }

        /// <summary>
        /// Unlike the other panel texts, this default is a fixed English string rather than a
        /// DesktopLocalization lookup.
        /// </summary>
        private string _refreshAllErrorText = "An error has been occurred loading news";
        public string RefreshAllErrorText
        {
            get => _refreshAllErrorText;
            set => this.RaiseAndSetIfChanged(ref _refreshAllErrorText, value);
        }

        #endregion

        #region UI Components

        /// <summary>
        /// The instance is created with the view model and has no setter, so bindings to it never
        /// need re-targeting. Only its IsVisible flag changes, which the Show* methods set.
        /// </summary>
        public PlayButtonViewModel PlayButtonVM { get; } = new PlayButtonViewModel();

        #endregion

        #region Constructor

        /// <summary>
        /// Initialize main window ViewModel with proper MVVM architecture
        /// </summary>
        public MainWindowViewModel() : base()
        {
            // Title, Width and Height are set here, before initialization, so the window has its
            // size when the observations start.
            Title = "Launcher";
            
            // Ensure window dimensions are properly set
            var (width, height) = WindowResolution.GetResolutionDimensionsByIndex(SettingsManager.Settings.CurrentResolution);
            // The stored setting is an index, and GetResolutionDimensionsByIndex maps it to a
            // width and height pair that is unpacked into the window size.
            Width = width;
            Height = height;

            // Defaults are assigned before any subscription exists. WhenAnyValue then emits the
            // current values once on subscribe, which announces the computed properties against
            // the settled starting state.
            InitializeDefaultValues();
            SetupPropertyObservations();
            InitializeWindowCommands();
            
            // Log initial state
            Console.WriteLine($"[MAINWINDOWVM/CONSTRUCTOR] Initial state - PatchAndNews: {PatchAndNewsContentVisible}, GameLibrary: {GameLibraryContentVisible}, Downloads: {DownloadsPageContentVisible}");
            // This writes the same starting snapshot to the application's log file as well as the
            // console.
            GameLauncher.App.LogErrorToFile($"MainWindowViewModel Constructor: Initial state - PatchAndNews: {PatchAndNewsContentVisible}, GameLibrary: {GameLibraryContentVisible}, Downloads: {DownloadsPageContentVisible}");
        }

        #endregion

        #region Initialization Methods

        /// <summary>
        /// Initialize default values for all properties
        /// </summary>
        private void InitializeDefaultValues()
        {
            // Core properties
            AlertNotificationText = "Alert notification text";
            // The field is already false, so this assignment raises no notification; it only
            // documents the starting state.
            AlertNotificationVisible = false;
            AlertIconSource = "/Resources/Icons/Status/status_warning_black.png";

            // Default view states
            PatchAndNewsContentVisible = true;
            // The starting page matches ShowMainContent: news visible, the others hidden. The play
            // button is left at its own default here rather than being set.
            GameLibraryContentVisible = false;
            DownloadsPageContentVisible = false;
            WebViewPageContentVisible = false;
            RefreshAllContainerVisible = false;
        }

        /// <summary>
        /// Setup observations for property changes
        /// </summary>
        private void SetupPropertyObservations()
        {
            // Observe AlertNotificationVisible changes to update AlertVisibleInCurrentView
            this.WhenAnyValue(x => x.AlertNotificationVisible)
                .Subscribe(_ => this.RaisePropertyChanged(nameof(AlertVisibleInCurrentView)))
                .DisposeWith(Disposables);

            // With two selectors, WhenAnyValue fires when either flag changes and once on
            // subscription. Both derived properties are raised because ShowBottomActionBar is
            // built from ShowMainPanels.
            this.WhenAnyValue(x => x.HasNoAppsAssigned, x => x.HasConnectionError)
                .Subscribe(_ => {
                    // This raises both derived properties together so the main panels and the
                    // bottom bar update in the same pass.
                    this.RaisePropertyChanged(nameof(ShowMainPanels));
                    this.RaisePropertyChanged(nameof(ShowBottomActionBar));
                })
                .DisposeWith(Disposables);

            // A page switch changes the bottom bar without touching either error flag, so this
            // separate observation is needed to re-announce it.
            this.WhenAnyValue(x => x.PatchAndNewsContentVisible)
                .Subscribe(_ => this.RaisePropertyChanged(nameof(ShowBottomActionBar)))
                .DisposeWith(Disposables);
        }

        /// <summary>
        /// Initialize window management commands
        /// </summary>
        private void InitializeWindowCommands()
        {
            // A null canExecute makes the command always executable. Passing the main-thread
            // scheduler delivers its results on the UI thread, so subscribers can touch controls
            // directly.
            MinimizeCommand = ReactiveCommand.Create(() => { }, null, RxApp.MainThreadScheduler);
            MaximizeCommand = ReactiveCommand.Create(() => { }, null, RxApp.MainThreadScheduler);
            CloseCommand = ReactiveCommand.Create(() => { }, null, RxApp.MainThreadScheduler);
        }

        #endregion

        #region View Management Methods

        /// <summary>
        /// Show main launcher content
        /// </summary>
        public void ShowMainContent()
        {
            // Turning news on raises ShowBottomActionBar through its observation. With no empty or
            // error state, the bottom bar appears again.
            PatchAndNewsContentVisible = true;
            GameLibraryContentVisible = false;
            DownloadsPageContentVisible = false;
            WebViewPageContentVisible = false;
            PlayButtonVM.IsVisible = true;
        }

        /// <summary>
        /// Show game library content
        /// </summary>
        public void ShowGameLibrary()
        {
            // Setting news to false also hides the bottom action bar through the same observation.
            PatchAndNewsContentVisible = false;
            GameLibraryContentVisible = true;
            DownloadsPageContentVisible = false;
            WebViewPageContentVisible = false;
            PlayButtonVM.IsVisible = false; // Hide play button in library
        }

        /// <summary>
        /// Show downloads page
        /// </summary>
        public void ShowDownloadsPage()
        {
            // These console lines bracket the switch with before and after snapshots of the three
            // main flags; WebViewPageContentVisible is not printed.
            Console.WriteLine("[MAINWINDOWVM] ShowDownloadsPage called");
            Console.WriteLine($"[MAINWINDOWVM] Before - PatchAndNews: {PatchAndNewsContentVisible}, GameLibrary: {GameLibraryContentVisible}, Downloads: {DownloadsPageContentVisible}");
            
            PatchAndNewsContentVisible = false;
            GameLibraryContentVisible = false;
            // As on the other pages, every flag is written explicitly, so the result does not
            // depend on which page was shown before.
            DownloadsPageContentVisible = true;
            WebViewPageContentVisible = false;
            PlayButtonVM.IsVisible = false;
            
            Console.WriteLine($"[MAINWINDOWVM] After - PatchAndNews: {PatchAndNewsContentVisible}, GameLibrary: {GameLibraryContentVisible}, Downloads: {DownloadsPageContentVisible}");
        }

        /// <summary>
        /// Show webview page
        /// </summary>
        public void ShowWebViewPage()
        {
            // The web view keeps the play button visible. The bottom action bar is still hidden
            // here, because it requires PatchAndNewsContentVisible.
            PatchAndNewsContentVisible = false;
            GameLibraryContentVisible = false;
            DownloadsPageContentVisible = false;
            WebViewPageContentVisible = true;
            PlayButtonVM.IsVisible = true; // Show play button in webview mode
        }

        /// <summary>
        /// Navigate to news detail view
        /// </summary>
        public async Task NavigateToNewsDetailAsync()
        {
            // There is no await in the body, so this runs synchronously and returns a completed
            // task after writing two log entries. No view flag changes.
            GameLauncher.App.LogErrorToFile("MainWindowViewModel: NavigateToNewsDetailAsync - Start");
            GameLauncher.App.LogErrorToFile("MainWindowViewModel: NavigateToNewsDetailAsync - Complete");
        }

        /// <summary>
        /// Navigate back from news detail view
        /// </summary>
        public async Task NavigateBackFromNewsDetailAsync()
        {
            // Like the forward navigation, this only logs and completes synchronously, leaving all
            // visibility flags as they were.
            GameLauncher.App.LogErrorToFile("MainWindowViewModel: NavigateBackFromNewsDetailAsync - Start");
            GameLauncher.App.LogErrorToFile("MainWindowViewModel: NavigateBackFromNewsDetailAsync - Complete");
        }

        #endregion

        #region Window Management Methods

        /// <summary>
        /// Handle window initialization
        /// </summary>
        public override async Task OnWindowLoadedAsync()
        {
            // This defers entirely to the base class and adds no main-window work on load.
            await base.OnWindowLoadedAsync();
        }

        /// <summary>
        /// Handle window closing
        /// </summary>
        public override async Task<bool> OnWindowClosingAsync()
        {
            // The base class's result is returned unchanged, so whether closing proceeds is
            // decided there.
            return await base.OnWindowClosingAsync();
        }

        /// <summary>
        /// Handle window deactivation
        /// </summary>
        protected override void OnDeactivated()
        {
            // Deactivation is handled only by the base class; no flag in this view model changes.
            base.OnDeactivated();
        }
        #endregion
    }
}
