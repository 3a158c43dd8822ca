/*
 * Drives the settings button and popup menu for the current game: repair, show in explorer, game
 * settings, DLC, cloud saves, launcher settings, uninstall and a launcher self-update entry. The
 * constructor sets up localization, the view model and Loaded/Unloaded hooks. OnLoaded attaches
 * the menu items' pointer handlers and subscribes to the app's self-update service, and OnUnloaded
 * detaches them again. OpenDropdown is the entry point for showing the menu: it checks the main
 * window and environment, enables or dims items by download state, scales the popup and opens it,
 * or in environment mode toggles another control's combo box instead. Each item handler reaches
 * the current app and its services through the desktop main window, then closes the popup.
 */
using System;
using System.Linq;
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using GameLauncher.Localization;
using GameLauncher.ViewModels.App;
using GameLauncher.Views.UI;
using GameLauncher.Models.Window;
using GameLauncher.Models;
using GameLauncher.Services.Update;
using GameLauncher.Services.Session;
using AnalyticsService = GameLauncher.Services.Analytics.AnalyticsService;

namespace GameLauncher.Views.App
{
    public partial class AppSettingsDropdown : UserControl, ILocalizable
    {
        /// <summary>
        /// View model set as DataContext; UpdateEnabledState writes its IsEnabled flag.
        /// </summary>
        private readonly AppSettingsDropdownViewModel _viewModel;
        /// <summary>
        /// Set by OnLoaded and cleared by OnUnloaded, so a repeated Loaded without an Unloaded in
        /// between does not attach each item handler a second time, which would run every click
        /// twice.
        /// </summary>
        private bool _eventsConnected = false;
        /// <summary>
        /// Together with _environmentSelector, decides in OpenDropdown whether the button opens
        /// this popup or the environment combo box; both are set only through
        /// SetEnvironmentDropdownMode.
        /// </summary>
        private bool _isEnvironmentDropdownMode = false;
        private EnvironmentSelectorControl _environmentSelector;
        /// <summary>
        /// Stays null until OnLoaded finds a GameLauncher.App with a self-update service; while
        /// null, the update item and badge are kept hidden.
        /// </summary>
        private LauncherSelfUpdateService? _updateService;
        /// <summary>
        /// Off by default, so the update entry stays hidden until a host calls
        /// SetShowUpdateInAppSettings(true).
        /// </summary>
        private bool _integrateUpdateInDropdown = false;

        public AppSettingsDropdown()
        {
            // Must run before anything below, since RefreshLocalization and the event wiring read
            // the named controls that the markup creates.
            InitializeComponent();

            // Paired with Unregister in OnDetachedFromLogicalTree.
            LocalizationManager.Register(this);

            _viewModel = new AppSettingsDropdownViewModel();
            DataContext = _viewModel;

            // Set initial localized texts
            RefreshLocalization();

            // Log when constructor is called
            GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] Constructor called");

            // Subscribir a eventos del control
            this.Loaded += OnLoaded;
            // Item handlers are attached on Loaded rather than here; OnLoaded and OnUnloaded
            // bracket the time the control is in the tree.
            this.Unloaded += OnUnloaded;

            // Opción de menú configs
            if (ConfigPopup != null)
            {
                // Every time the popup opens, OnPopupOpened recomputes the scale and the cloud
                // saves visibility.
                ConfigPopup.Opened += OnPopupOpened;
            }
        }

        private void OnLoaded(object? sender, RoutedEventArgs e)
        {
            // Example: Loaded, Loaded, Unloaded, Loaded gives one attach, a skip, a detach and a
            // fresh attach.
            if (_eventsConnected)
            {
                GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] OnLoaded - Events already connected, skipping");
                return;
            }

            GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] OnLoaded - Connecting events");

            // Connect events HERE when Option_* exist
            if (Option_Repair != null)
            {
                GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] Option_Repair found, connecting event");
                Option_Repair.PointerPressed += Repair_PointerPressed;
            }
            else
            {
                GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] Option_Repair is NULL");
            }

            if (Option_ShowInExplorer != null)
            {
                GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] Option_ShowInExplorer found, connecting event");
                Option_ShowInExplorer.PointerPressed += ShowInExplorer_PointerPressed;
            }

            if (Option_GameSettings != null)
            {
                GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] Option_GameSettings found, connecting event");
                Option_GameSettings.PointerPressed += GameSettings_PointerPressed;
            }

            if (Option_ManageDlc != null)
            {
                GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] Option_ManageDlc found, connecting event");
                Option_ManageDlc.PointerPressed += ManageDlc_PointerPressed;
            }

            if (Option_CloudSaves != null)
            {
                GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] Option_CloudSaves found, connecting event");
                Option_CloudSaves.PointerPressed += CloudSaves_PointerPressed;
            }

            if (Option_LauncherSettings != null)
            {
                GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] Option_LauncherSettings found, connecting event");
                Option_LauncherSettings.PointerPressed += LauncherSettings_Click;
            }

            if (Option_Uninstall != null)
            {
                GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] Option_Uninstall found, connecting event");
                Option_Uninstall.PointerPressed += Uninstall_PointerPressed;
            }

            if (Option_LauncherUpdate != null)
            {
                Option_LauncherUpdate.PointerPressed += LauncherUpdate_PointerPressed;
            }

            // Only a GameLauncher.App with a non-null service is used; the immediate
            // UpdateLauncherUpdateState call shows the service's current state without waiting for
            // a change event.
            if (Avalonia.Application.Current is GameLauncher.App app && app.LauncherSelfUpdateService != null)
            {
                _updateService = app.LauncherSelfUpdateService;
                _updateService.PropertyChanged += OnUpdateServicePropertyChanged;
                UpdateLauncherUpdateState();
            }

            _eventsConnected = true;
        }

        private void OnUnloaded(object? sender, RoutedEventArgs e)
        {
            GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] OnUnloaded - Disconnecting events");

            // Desconectar eventos
            if (Option_Repair != null)
            {
                Option_Repair.PointerPressed -= Repair_PointerPressed;
            }
            if (Option_ShowInExplorer != null)
            {
                Option_ShowInExplorer.PointerPressed -= ShowInExplorer_PointerPressed;
            }
            if (Option_GameSettings != null)
            {
                Option_GameSettings.PointerPressed -= GameSettings_PointerPressed;
            }
            if (Option_ManageDlc != null)
            {
                Option_ManageDlc.PointerPressed -= ManageDlc_PointerPressed;
            }
            if (Option_CloudSaves != null)
            {
                Option_CloudSaves.PointerPressed -= CloudSaves_PointerPressed;
            }
            if (Option_LauncherSettings != null)
            {
                Option_LauncherSettings.PointerPressed -= LauncherSettings_Click;
            }
            if (Option_Uninstall != null)
            {
                Option_Uninstall.PointerPressed -= Uninstall_PointerPressed;
            }
            if (Option_LauncherUpdate != null)
            {
                Option_LauncherUpdate.PointerPressed -= LauncherUpdate_PointerPressed;
            }

            // Unsubscribing here keeps the longer-lived update service from holding this control
            // through its PropertyChanged handler and refreshing it while unloaded.
            if (_updateService != null)
            {
                _updateService.PropertyChanged -= OnUpdateServicePropertyChanged;
            }

            if (ConfigPopup != null)
            {
                ConfigPopup.Opened -= OnPopupOpened;
            }
            // Cleared so the next Loaded attaches the handlers again.
            _eventsConnected = false;
        }

        private void OnPopupOpened(object? sender, EventArgs e)
        {
            // Done on each open because the resolution setting, the current app and the login
            // state can change between opens.
            ApplyPopupScaling();
            UpdateCloudSavesVisibility();
        }

        public void RefreshLocalization()
        {
            // Taken from the localization layer so right-to-left languages mirror the menu.
            FlowDirection = DesktopLocalization.CurrentFlowDirection;
            if (Option_Repair != null)
            {
                Option_Repair.Text = DesktopLocalization.Get(Localization.DesktopLocalizationID.Desktop_AppSettingsDropdown_Repair);
            }

            if (Option_ShowInExplorer != null)
            {
                Option_ShowInExplorer.Text = DesktopLocalization.Get(Localization.DesktopLocalizationID.Desktop_AppSettingsDropdown_ShowInExplorer);
            }

            if (Option_GameSettings != null)
            {
                Option_GameSettings.Text = DesktopLocalization.Get(Localization.DesktopLocalizationID.Desktop_Common_GameSettings);
            }

            if (Option_ManageDlc != null)
            {
                Option_ManageDlc.Text = DesktopLocalization.Get(Localization.DesktopLocalizationID.Desktop_AppSettingsDropdown_ManageDlc);
            }

            if (Option_CloudSaves != null)
            {
                Option_CloudSaves.Text = DesktopLocalization.Get(Localization.DesktopLocalizationID.Desktop_CloudSaves_MenuLabel);
            }

            // Cloud saves visibility is recomputed here along with the label, since the entry may
            // be shown or hidden.
            UpdateCloudSavesVisibility();

            if (Option_LauncherSettings != null)
            {
                Option_LauncherSettings.Text = DesktopLocalization.Get(Localization.DesktopLocalizationID.Desktop_Common_LauncherSettings);
            }

            if (Option_Uninstall != null)
            {
                Option_Uninstall.Text = DesktopLocalization.Get(Localization.DesktopLocalizationID.Desktop_AppSettingsDropdown_Uninstall);
            }

            // The update entry's label depends on the update state, so its text is set in
            // UpdateLauncherUpdateState rather than with the fixed labels above.
            UpdateLauncherUpdateState();
        }

        public void SetShowUpdateInAppSettings(bool enabled)
        {
            // Takes effect only once _updateService is set; before OnLoaded the call just records
            // the flag and the item stays hidden.
            _integrateUpdateInDropdown = enabled;
            UpdateLauncherUpdateState();
        }

        private void OnUpdateServicePropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Post queues the refresh on the UI thread, so the control's properties are touched
            // only there whichever thread raised the change; each change queues one refresh.
            Avalonia.Threading.Dispatcher.UIThread.Post(UpdateLauncherUpdateState);
        }

        private void UpdateLauncherUpdateState()
        {
            // With no service or with integration off, both the menu item and the badge are hidden
            // and nothing else is read.
            if (_updateService == null || !_integrateUpdateInDropdown)
            {
                if (Option_LauncherUpdate != null)
                    Option_LauncherUpdate.IsVisible = false;
                if (UpdateBadge != null) UpdateBadge.IsVisible = false;
                return;
            }

            // The entry is shown when any of these four flags is set, e.g. an error with nothing
            // available still shows it so a retry can be offered.
            bool hasUpdate = _updateService.IsUpdateAvailable || _updateService.IsUpdateReadyToInstall || _updateService.IsDownloading || _updateService.HasUpdateError;

            if (Option_LauncherUpdate != null)
            {
                Option_LauncherUpdate.IsVisible = hasUpdate;

                // Checked in precedence order: downloading or applying, then error, then ready,
                // then available. Example: HasUpdateError and IsUpdateAvailable both true shows
                // "Retry"; IsDownloading with an error set shows the dimmed, disabled spinner.
                if (_updateService.IsDownloading || _updateService.IsApplyingUpdate)
                {
                    Option_LauncherUpdate.Icon = "fa-spinner";
                    Option_LauncherUpdate.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Update_DownloadingLauncherUpdate);
                    // Disabled and dimmed to half opacity while work is in progress, so the item
                    // cannot start a second download or install.
                    Option_LauncherUpdate.IsEnabled = false;
                    Option_LauncherUpdate.Opacity = 0.5;
                }
                else if (_updateService.HasUpdateError)
                {
                    Option_LauncherUpdate.Icon = "fa-rotate-right";
                    Option_LauncherUpdate.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_RetryUpdate);
                    Option_LauncherUpdate.IsEnabled = true;
                    Option_LauncherUpdate.Opacity = 1.0;
                }
                else if (_updateService.IsUpdateReadyToInstall)
                {
                    Option_LauncherUpdate.Icon = "fa-circle-arrow-up";
                    Option_LauncherUpdate.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_InstallUpdate);
                    Option_LauncherUpdate.IsEnabled = true;
                    Option_LauncherUpdate.Opacity = 1.0;
                }
                else if (_updateService.IsUpdateAvailable)
                {
                    Option_LauncherUpdate.Icon = "fa-circle-arrow-up";
                    Option_LauncherUpdate.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_DownloadUpdate);
                    Option_LauncherUpdate.IsEnabled = true;
                    Option_LauncherUpdate.Opacity = 1.0;
                }
            }

            // The badge on the button mirrors the same hasUpdate result as the menu entry.
            if (UpdateBadge != null)
                UpdateBadge.IsVisible = hasUpdate;
        }

        /// <summary>
        /// async void because it is an event handler; the popup is closed before awaiting so the
        /// menu does not stay open during a long download or install.
        /// </summary>
        private async void LauncherUpdate_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (_updateService == null) return;
            AnalyticsService.TrackUiClick("action-launcher", "launcher-update", "Launcher Update");
            ClosePopup();

            // A ready update is installed; an available one, or one that failed, is downloaded
            // again, so "Retry" restarts the download. With none of these flags set, only the
            // analytics click and the popup close happen.
            if (_updateService.IsUpdateReadyToInstall)
            {
                await _updateService.ApplyUpdateAsync();
            }
            else if (_updateService.IsUpdateAvailable || _updateService.HasUpdateError)
            {
                await _updateService.DownloadUpdateAsync();
            }
        }

        public void UpdateEnabledState(bool isEnvironmentInstalled)
        {
            // Forwards the install state of the selected environment to the view model that backs
            // this control.
            _viewModel.IsEnabled = isEnvironmentInstalled;
            GameLauncher.App.LogErrorToFile($"[AppSettingsDropdown] UpdateEnabledState: IsEnabled = {isEnvironmentInstalled}");
        }

        public void SetIconSize(double fontSize)
        {
            if (AppConfigIcon != null)
            {
                // Only the icon's font size changes; the button size is set separately through
                // SetButtonWidth.
                AppConfigIcon.FontSize = fontSize;
            }
        }

        public void SetButtonWidth(double width)
        {
            // The same width goes on the control, the button content and the button; MinWidth
            // keeps the button from being laid out narrower than the requested width.
            Width = width;
            if (AppConfigButtonContent != null)
            {
                AppConfigButtonContent.Width = width;
            }
            if (AppConfigButton != null)
            {
                AppConfigButton.Width = width;
                AppConfigButton.MinWidth = width;
            }
        }

        /// <summary>
        /// Set button color mode - uses PlayButton colors or default from class
        /// </summary>
        /// <param name="usePlayButtonColor">If true, use PlayButton's background color; if false, use class default</param>
        /// <param name="playButtonBackground">The PlayButton's background brush to match</param>
        public void SetColorMode(bool usePlayButtonColor, Avalonia.Media.IBrush? playButtonBackground)
        {
            // Nothing happens when the button is absent from the template.
            if (AppConfigButton == null) return;

            // Asking for the play button color with a null brush falls through to the else branch
            // and resets to the styled defaults.
            if (usePlayButtonColor && playButtonBackground != null)
            {
                AppConfigButton.Background = playButtonBackground;
                // Adds a white border at 20% opacity on top of the borrowed background.
                AppConfigButton.BorderBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.White, 0.2);
            }
            else
            {
                // ClearValue drops the local values so the button's style supplies background and
                // border again instead of a fixed brush.
                AppConfigButton.ClearValue(Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty);
                AppConfigButton.ClearValue(Avalonia.Controls.Primitives.TemplatedControl.BorderBrushProperty);
            }
        }

        /// <summary>
        /// Set environment dropdown mode - changes icon and sets target for environment selector
        /// </summary>
        public void SetEnvironmentDropdownMode(bool enabled, EnvironmentSelectorControl? envSelector = null)
        {
            // Passing enabled without a selector records the mode, but OpenDropdown still opens
            // the normal popup because it needs both.
            _isEnvironmentDropdownMode = enabled;
            _environmentSelector = envSelector;

            if (AppConfigIcon != null)
            {
                // Chevron in environment mode, cog otherwise, so the icon matches what a click
                // will open.
                AppConfigIcon.Value = enabled ? "fa-chevron-down" : "fa-cog";
            }

            GameLauncher.App.LogErrorToFile($"[AppSettingsDropdown] SetEnvironmentDropdownMode: {enabled}");
        }

        protected override void OnDetachedFromLogicalTree(Avalonia.LogicalTree.LogicalTreeAttachmentEventArgs e)
        {
            base.OnDetachedFromLogicalTree(e);
            // Stops LocalizationManager from keeping a reference to a control that has left the
            // tree.
            LocalizationManager.Unregister(this);
        }

        private MainWindow? GetMainWindow()
        {
            // Returns null outside a classic desktop lifetime or when the main window is not a
            // MainWindow; every item handler checks for that before acting.
            if (Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
            {
                return desktop.MainWindow as MainWindow;
            }
            return null;
        }

        private void Repair_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] Repair_PointerPressed called");

            var mainWindow = GetMainWindow();
            if (mainWindow != null)
            {
                if (mainWindow.CurrentApp != null)
                {
                    GameLauncher.App.LogErrorToFile($"[AppSettingsDropdown] Starting repair for app: {mainWindow.CurrentApp.App.Title}");
                    AnalyticsService.TrackUiClick("action-app", "repair", "Repair", appId: mainWindow.CurrentApp.App?.Id);
                    // The repair task is not awaited, so the popup closes at once while the repair
                    // goes on; a null PatchingService skips the call.
                    mainWindow.PatchingService?.RepairGameAsync(mainWindow.CurrentApp);
                }
                else
                {
                    GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] CurrentApp is null, cannot repair");
                }
                ClosePopup();
            }
        }

        private async void ShowInExplorer_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] ShowInExplorer_PointerPressed called");

            var mainWindow = GetMainWindow();
            if (mainWindow != null)
            {
                // Both the utility service and a current app are needed; the popup closes only
                // after the explorer call finishes, or at once when either is missing.
                if (mainWindow.GameUtilityService != null && mainWindow.CurrentApp != null)
                {
                    AnalyticsService.TrackUiClick("action-app", "show-in-explorer", "Show in Explorer", appId: mainWindow.CurrentApp.App?.Id);
                    await mainWindow.GameUtilityService.ShowGameInExplorerAsync(mainWindow.CurrentApp);
                }
                ClosePopup();
            }
        }

        private void GameSettings_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] GameSettings_PointerPressed called");

            var mainWindow = GetMainWindow();
            if (mainWindow != null)
            {
                if (mainWindow.CurrentApp != null)
                {
                    AnalyticsService.TrackUiClick("action-app", "app-settings", "App Settings", appId: mainWindow.CurrentApp.App?.Id);
                }

                // The settings window opens even with no current app; only the analytics event
                // depends on one.
                AppSettingsWindow.ShowFor(mainWindow);
                ClosePopup();
            }
        }

        private void ManageDlc_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] ManageDlc_PointerPressed called");

            var mainWindow = GetMainWindow();
            if (mainWindow != null)
            {
                if (mainWindow.CurrentApp != null)
                {
                    // Verificar si ya hay una DLC manager window abierta
                    var existingDlcWindow = mainWindow.OwnedWindows
                        .OfType<Views.Windows.DlcManagerWindow>()
                        .FirstOrDefault();

                    if (existingDlcWindow != null)
                    {
                        GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] DLC manager already open, skipping");
                        ClosePopup();
                        return;
                    }

                    GameLauncher.App.LogErrorToFile($"[AppSettingsDropdown] Opening DLC manager for: {mainWindow.CurrentApp.App.Title}");
                    AnalyticsService.TrackUiClick("action-app", "manage-dlc", "Manage DLC", appId: mainWindow.CurrentApp.App?.Id);

                    var dlcWindow = new GameLauncher.Views.Windows.DlcManagerWindow(mainWindow.CurrentApp);
                    dlcWindow.WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner;
                    // The dialog takes the main window's current size, and the view box sizes
                    // below are copied so its content scales the same way.
                    dlcWindow.Height = mainWindow.Bounds.Height;
                    dlcWindow.Width = mainWindow.Bounds.Width;

                    if (dlcWindow.ViewBox != null && mainWindow.ViewBox != null)
                    {
                        dlcWindow.ViewBox.Width = mainWindow.ViewBox.Width;
                        dlcWindow.ViewBox.Height = mainWindow.ViewBox.Height;
                    }

                    // ShowDialog's task is not awaited, so the popup closes right after the dialog
                    // appears.
                    dlcWindow.ShowDialog(mainWindow);
                }
                else
                {
                    GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] CurrentApp is null, cannot open DLC manager");
                }
                ClosePopup();
            }
        }

        private void UpdateCloudSavesVisibility()
        {
            // Without the menu item there is nothing to show or hide.
            if (Option_CloudSaves == null) return;

            var mainWindow = GetMainWindow();
            var sessionService = GameLauncher.App.ServiceProvider?.GetService(typeof(IUserSessionService)) as IUserSessionService;

            // Visible only when the current app has cloud saves enabled and a resolved session is
            // authenticated and not a guest; the == true comparison turns any null in the app
            // chain into hidden.
            Option_CloudSaves.IsVisible =
                mainWindow?.CurrentApp?.App?.AddonServicesSettings?.CloudSavesEnabled == true &&
                sessionService != null &&
                sessionService.IsAuthenticated &&
                !sessionService.IsGuest;
        }

        private void CloudSaves_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] CloudSaves_PointerPressed called");

            var mainWindow = GetMainWindow();
            if (mainWindow != null)
            {
                if (mainWindow.CurrentApp != null)
                {
                    AnalyticsService.TrackUiClick("action-app", "cloud-saves", "Cloud Saves", appId: mainWindow.CurrentApp.App?.Id);
                }

                // Opens the same app settings window as Game Settings; only the analytics event
                // differs.
                AppSettingsWindow.ShowFor(mainWindow);
                ClosePopup();
            }
        }

        private void Uninstall_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] Uninstall_PointerPressed called");
            var mainWindow = GetMainWindow();
            if (mainWindow?.CurrentApp != null)
            {
                AnalyticsService.TrackUiClick("action-app", "uninstall", "Uninstall", appId: mainWindow.CurrentApp.App?.Id);
                // The uninstall task is not awaited, so the popup closes right away.
                mainWindow.GameInstallationService.UninstallGameAsync(mainWindow.CurrentApp);
            }
            // Runs even without a main window or current app.
            ClosePopup();
        }

        private void ClosePopup()
        {
            ConfigPopup.IsOpen = false;
        }

        private void AppConfigButton_Click(object? sender, RoutedEventArgs e)
        {
            // Opens with the default placement, anchored above the settings button.
            OpenDropdown();
        }

        // Public method to trigger dropdown opening
        public void OpenDropdown(Control? placementTarget = null, PlacementMode placement = PlacementMode.Top)
        {
            // Public so other controls can open the menu anchored to themselves; placement applies
            // only when a target is given.
            GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] OpenDropdown called");

            // If in environment dropdown mode, open the environment ComboBox instead
            if (_isEnvironmentDropdownMode && _environmentSelector != null)
            {
                GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] Opening environment dropdown");
                var comboBox = _environmentSelector.DropdownEnvironment;
                // ApplyTemplate makes sure the combo box's template parts exist before its Popup
                // is searched for in the visual tree.
                comboBox.ApplyTemplate();
                var combo_popup = comboBox.FindDescendantOfType<Avalonia.Controls.Primitives.Popup>();
                if (combo_popup != null)
                {
                    combo_popup.Placement = PlacementMode.Top;
                    // The environment list is re-anchored above this control, so it opens from
                    // this button rather than from the combo box.
                    combo_popup.PlacementTarget = this;
                }
                // Toggling means a second click closes the environment list.
                comboBox.IsDropDownOpen = !comboBox.IsDropDownOpen;
                return;
            }

            // Normal AppSettings dropdown behavior
            var mainWindow = Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop
                ? desktop.MainWindow as MainWindow
                : null;

            if (mainWindow == null)
            {
                GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] Could not get MainWindow");
                return;
            }

            // Verify if environment is installed
            var currentEnv = mainWindow.GameEnvironmentService?.CurrentSelectedEnvironment;
            // A null environment (no service or no selection) does not block the popup; only a
            // known, uninstalled environment does.
            if (currentEnv != null && !currentEnv.IsInstalled)
            {
                GameLauncher.App.LogErrorToFile($"[AppSettingsDropdown] Environment '{currentEnv.Name}' is not installed, dropdown disabled");
                return;
            }

            // If popup is open but button is NOT visible, force close
            bool reallyOpen = ConfigPopup.IsOpen && this.IsEffectivelyVisible;
            // An open popup on a visible control is a toggle and closes. An open popup on a
            // control that is not effectively visible is treated as stale: the code falls through,
            // sets IsOpen false and reopens it below.
            if (ConfigPopup.IsOpen && reallyOpen)
            {
                GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] Popup already open, closing it");
                ConfigPopup.IsOpen = false;
                return;
            }
            // If state is inconsistent, force IsOpen = false first
            ConfigPopup.IsOpen = false;

            // The app id is resolved the same way as above; it is null when no MainWindow or
            // current app exists.
            AnalyticsService.TrackUiClick("nav-tab", "app-dropdown", "App Settings Dropdown", appId: (Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow is MainWindow mw ? mw.CurrentApp?.App?.Id : null);

            // Use the provided placement target or default to AppConfigButton
            if (placementTarget != null)
            {
                // A caller-supplied target uses the caller's placement; otherwise the popup sits
                // above AppConfigButton.
                ConfigPopup.PlacementTarget = placementTarget;
                ConfigPopup.Placement = placement;
            }
            else
            {
                ConfigPopup.PlacementTarget = AppConfigButton;
                ConfigPopup.Placement = PlacementMode.Top;
            }

            GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] Opening popup");

            // Check if there's an active download before opening dropdown
            bool hasActiveDownload = false;
            bool isPaused = false;
            // Without a download monitor both flags stay false and every item below is enabled.
            if (Avalonia.Application.Current is GameLauncher.App app && app.DownloadMonitorService != null)
            {
                hasActiveDownload = app.DownloadMonitorService.IsDownloadActive();
                isPaused = app.DownloadMonitorService.IsPaused();
            }

            // Disable Repair while a download is active
            if (hasActiveDownload)
            {
                Option_Repair.Opacity = 0.5;
                Option_Repair.IsEnabled = false;
            }
            else
            {
                Option_Repair.Opacity = 1.0;
                Option_Repair.IsEnabled = true;
            }

            // Keep Game Settings disabled while a download is active
            if (hasActiveDownload)
            {
                Option_GameSettings.Opacity = 0.5;
                Option_GameSettings.IsEnabled = false;
            }
            else
            {
                Option_GameSettings.Opacity = 1.0;
                Option_GameSettings.IsEnabled = true;
            }

            // Uninstall is disabled ONLY while actively downloading (not while paused)
            // User can uninstall while paused (downloads are paused anyway)
            if (hasActiveDownload && !isPaused)
            {
                Option_Uninstall.Opacity = 0.5;
                Option_Uninstall.IsEnabled = false;
            }
            else
            {
                Option_Uninstall.Opacity = 1.0;
                Option_Uninstall.IsEnabled = true;
            }

            GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] Setting popup IsOpen = true");

            // Apply scaling to popup before opening
            if (!ConfigPopup.IsOpen)
            {
                ApplyPopupScaling();
            }

            ConfigPopup.IsOpen = true;

            GameLauncher.App.LogErrorToFile($"[AppSettingsDropdown] Popup IsOpen state: {ConfigPopup.IsOpen}");
        }

        private void ApplyPopupScaling()
        {
            try
            {
                // The stored resolution index is turned into pixel dimensions, with Item1 as width
                // and Item2 as height.
                var dimensions = WindowResolution.GetResolutionDimensionsByIndex(SettingsManager.Settings.CurrentResolution);
                int width = dimensions.Item1;
                int height = dimensions.Item2;

                // Calculate scale
                double scaleX = width / 1600.0;
                double scaleY = height / 900.0;
                double scale = Math.Min(scaleX, scaleY);

                // Adjust popup size (240x300 as non-scaled base)
                if (ConfigPopupViewBox != null)
                {
                    // Example: 1920x1080 gives 1.2 and 1.2, so 288x360; 1280x1024 gives 0.8 and
                    // about 1.14, so min 0.8 and 192x240.
                    ConfigPopupViewBox.Width = 240 * scale;
                    ConfigPopupViewBox.Height = 300 * scale;
                }

                GameLauncher.App.LogErrorToFile($"[AppSettingsDropdown] Applied scale: {scale} (Resolution: {width}x{height}, ViewBox: {240 * scale}x{300 * scale})");
            }
            catch (Exception ex)
            {
                // A failure is only logged, and the view box keeps its previous size.
                GameLauncher.App.LogErrorToFile($"[AppSettingsDropdown] ApplyPopupScaling error: {ex.Message}");
            }
        }

        private void LauncherSettings_Click(object? sender, PointerPressedEventArgs e)
        {
            GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] LauncherSettings_Click called");

            // Get the main window
            if (Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
            {
                // Does nothing but close the popup when the main window is not a MainWindow.
                var mainWindow = desktop.MainWindow as MainWindow;
                if (mainWindow != null)
                {
                    GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] Opening launcher settings window");

                    AnalyticsService.TrackUiClick("action-launcher", "open-settings", "Launcher Settings");

                    var launcherSettingsWindow = new LauncherSettingsWindow();
                    launcherSettingsWindow.WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner;
                    // The settings dialog takes the main window's current size, and the view box
                    // sizes are copied so the content scales the same way.
                    launcherSettingsWindow.Height = mainWindow.Bounds.Height;
                    launcherSettingsWindow.Width = mainWindow.Bounds.Width;

                    if (launcherSettingsWindow.ViewBox != null && mainWindow.ViewBox != null)
                    {
                        launcherSettingsWindow.ViewBox.Width = mainWindow.ViewBox.Width;
                        launcherSettingsWindow.ViewBox.Height = mainWindow.ViewBox.Height;
                    }

                    // ShowDialog's task is not awaited, so the log line and ClosePopup run while
                    // the dialog is still open.
                    launcherSettingsWindow.ShowDialog(mainWindow);

                    GameLauncher.App.LogErrorToFile("[AppSettingsDropdown] Launcher settings window closed");
                }
            }

            // Reached on every path, so the menu closes even when no window could be opened.
            ClosePopup();
        }
    }
}
