/*
 * Builds and drives the launcher's top navigation bar: the logo menu, the Home item, configurable
 * external links, manifest WebView panels, an optional Mods tab, the Downloads button and
 * update/offline indicators. Clicks on fixed controls are relayed as public events to the owning
 * window, while link and panel items are built in code by RefreshNavigationLinks on the UI thread.
 * The control listens to NavigationService page changes and the self-update service, and
 * UpdateNavigationSelection recolours the Home item, the panel items and the Downloads button for
 * the active page. That repaint follows the chosen selection style and the theme accent colour.
 * SetMainWindow must be called to start page tracking, and OnDetachedFromLogicalTree undoes the
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Styling;
using GameLauncher.Localization;
using GameLauncher.Models;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Models.Window;
using GameLauncher.Services.Configuration;
using GameLauncher.Services.Navigation;
using GameLauncher.Services.Offline;
using GameLauncher.Services.Update;
using GameLauncher.Views.Windows;
using GameLauncher.Views.App;
using Avalonia.Markup.Xaml.Styling;
using GameLauncher.Services.Analytics;
using GameLauncher.ViewModels.Navigation;
using Projektanker.Icons.Avalonia;
using Avalonia.Media.Transformation;
using Microsoft.Extensions.DependencyInjection;
using AvaloniaBrireTro.Helpers;

namespace GameLauncher.Views.Navigation
{
    public partial class TopNavigationControl : UserControl, ILocalizable
    {
        /// <summary>
        /// Window set by SetMainWindow; panel-opening and Mods code fall back to the desktop
        /// lifetime's MainWindow when this is still null.
        /// </summary>
        private MainWindow _mainWindow;
        /// <summary>
        /// Last configuration passed to RefreshNavigationLinks, kept so RefreshLocalization can
        /// rebuild the links with new strings; null until the first rebuild, in which case
        /// localization refresh skips the links.
        /// </summary>
        private ILauncherConfigurationService? _lastConfigService;
        /// <summary>
        /// Grey used for the selected item's letters in Letters style, and for the Downloads icon
        /// when selected under that style.
        /// </summary>
        private static readonly Color ShadedLetterColor = Color.FromRgb(150, 150, 150);
        /// <summary>
        /// Self-update service captured in the constructor when the App exposes one; its
        /// PropertyChanged drives the logo badge and is unhooked on detach.
        /// </summary>
        private LauncherSelfUpdateService? _updateService;
        /// <summary>
        /// URL of the panel last opened in the embedded WebView page. Selection compares it
        /// case-insensitively against each panel item's URL, and RefreshNavigationLinks clears it
        /// when that panel is no longer listed.
        /// </summary>
        private string? _activeWebViewPanelUrl;

        /// <summary>
        /// True only after a successful PageChanged subscription; guards against double
        /// subscription and gates the selection refreshes that read NavigationService.Instance.
        /// </summary>
        private bool _pageChangedSubscribed;
        /// <summary>
        /// Whether the current page is PatchAndNews, set in UpdateNavigationSelection and read by
        /// the Home hover handlers and UpdateHomeCursor.
        /// </summary>
        private bool _isHomeSelected;
        /// <summary>
        /// Whether the current page is Downloads; read by ApplyDownloadsButtonVisualStyle to pick
        /// selected colours.
        /// </summary>
        private bool _isDownloadsSelected;
        /// <summary>
        /// Border created around the Home button in icon-only mode, kept so cursor and background
        /// can be reset on selection changes; null when Home is not icon-only.
        /// </summary>
        private Border? _homeIconOnlyBorder;
        /// <summary>
        /// When true, Home stays clickable and shows hover chrome even while already selected; set
        /// through SetHomeActsAsBack.
        /// </summary>
        private bool _homeActsAsBack;

        // Available clickable header items keyed by panel URL, populated when
        // navigation links are rebuilt. Used by UpdateNavigationSelection to
        // light up the item that corresponds to the current WebView page.
        private sealed class NavSelectableItem
        {
            /// <summary>
            /// Grid that hosts the indicator and content; its cursor flips to Arrow while selected.
            /// </summary>
            public required Control Root { get; init; }
            /// <summary>
            /// Highlight or underline border drawn behind the content; selection shows it by
            /// setting Opacity to 1.
            /// </summary>
            public required Border Indicator { get; init; }
            /// <summary>
            /// Label of the item, kept even in icon-only mode where it is never added to the visual
            /// tree, so selection code can always set its foreground.
            /// </summary>
            public required TextBlock Text { get; init; }
            public Projektanker.Icons.Avalonia.Icon? Icon { get; init; }
            /// <summary>
            /// Colour resolved from the item's configured nav colour, restored whenever the item is
            /// not selected or not hovered.
            /// </summary>
            public required IBrush BaseForeground { get; init; }
            public required string PanelUrl { get; init; }
            /// <summary>
            /// Set by UpdateNavigationSelection; hover handlers skip recolouring while true so the
            /// selection colour is not overwritten.
            /// </summary>
            public bool IsSelected { get; set; }
        }

        /// <summary>
        /// Rebuilt on every RefreshNavigationLinks pass: AddWebViewPanelLinks clears it and
        /// AddPanelNavItem appends one entry per manifest panel and for the Mods tab.
        /// </summary>
        private readonly List<NavSelectableItem> _webViewNavItems = new();
        /// <summary>
        /// Current selection style; any value other than Gradient or Underline is treated as a
        /// Letters variant, with Glow adding accent colour and a drop shadow.
        /// </summary>
        private string _navSelectionStyle = NavSelectionStyleLetters;

        /// <summary>
        /// Style names compared case-insensitively against _navSelectionStyle.
        /// </summary>
        private const string NavSelectionStyleLetters = "Letters";
        private const string NavSelectionStyleGlow = "Glow";
        private const string NavSelectionStyleGradient = "Gradient";
        private const string NavSelectionStyleUnderline = "Underline";

        // Map of currently-open Window-presentation WebView windows, keyed by panel URL.
        // Static so the state survives navigation re-creates of TopNavigationControl.
        private static readonly Dictionary<string, WebViewWindow> _openWebViewWindows = new();

        /// <summary>
        /// View model created in the constructor and used as DataContext for the XAML bindings.
        /// </summary>
        private readonly TopNavigationViewModel _viewModel;
        /// <summary>
        /// Downloads button visibility mode: "ActiveOnly" hides the button while no download is
        /// active, any other value keeps it visible.
        /// </summary>
        private string _downloadsButtonVisibilityMode = "Always";
        /// <summary>
        /// Downloads button background: "Theme", "None", or anything else for the default glass
        /// look, applied by ApplyDownloadsButtonBackground.
        /// </summary>
        private string _downloadsButtonBackgroundStyle = "Glass";

        /// <summary>
        /// Styled properties with one-way default binding; the CLR wrappers below read and write
        /// them through GetValue and SetValue.
        /// </summary>
        public static readonly StyledProperty<string> MyAccountTextProperty =
            AvaloniaProperty.Register<TopNavigationControl, string>(nameof(MyAccountText), "My Account", defaultBindingMode: BindingMode.OneWay);

        public static readonly StyledProperty<bool> MyAccountIsVisibleProperty =
            AvaloniaProperty.Register<TopNavigationControl, bool>(nameof(MyAccountIsVisible), false, defaultBindingMode: BindingMode.OneWay);

        public static readonly StyledProperty<string> ForumTextProperty =
            AvaloniaProperty.Register<TopNavigationControl, string>(nameof(ForumText), "Forum", defaultBindingMode: BindingMode.OneWay);

        public static readonly StyledProperty<bool> ForumIsVisibleProperty =
            AvaloniaProperty.Register<TopNavigationControl, bool>(nameof(ForumIsVisible), false, defaultBindingMode: BindingMode.OneWay);

        public string MyAccountText
        {
            get => GetValue(MyAccountTextProperty);
            set => SetValue(MyAccountTextProperty, value);
        }

        public bool MyAccountIsVisible
        {
            get => GetValue(MyAccountIsVisibleProperty);
            set => SetValue(MyAccountIsVisibleProperty, value);
        }

        public string ForumText
        {
            get => GetValue(ForumTextProperty);
            set => SetValue(ForumTextProperty, value);
        }

        public bool ForumIsVisible
        {
            get => GetValue(ForumIsVisibleProperty);
            set => SetValue(ForumIsVisibleProperty, value);
        }

        /// <summary>
        /// Sets up named controls, icons, localization, the view model and update badge; page
        /// tracking starts later in SetMainWindow.
        /// </summary>
        public TopNavigationControl()
        {
            // Must run first: it creates the named controls that every following step touches.
            InitializeComponent();
            // Registers with LocalizationManager so culture changes reach RefreshLocalization;
            // OnDetachedFromLogicalTree unregisters.
            LocalizationManager.Register(this);
            LoadMenuIcons();

            // Initialize ViewModel and set as DataContext
            _viewModel = new TopNavigationViewModel();
            DataContext = _viewModel;

            InitializeLocalization();

            // Apply Resolution-based scaling every time the popup opens
            // LogoMenuPopup is always present in the visual tree and in a defined state,
            // unlike the internal dropdown panels whose visibility can be indeterminate.
            if (LogoMenuPopup != null)
            {
                // Scaling on Opened covers every way the popup opens, not only the logo click
                // handler.
                LogoMenuPopup.Opened += (s, e) => ApplyDropdownScaling();
            }

            // At construction _lastConfigService is still null, so this only sets flow direction
            // and static texts and does not build navigation links.
            RefreshLocalization();

            // Subscribe to launcher self-update property changes for badge updates
            if (Application.Current is GameLauncher.App app && app.LauncherSelfUpdateService != null)
            {
                // The service is kept in a field so the handler can be removed on detach, and the
                // badge is set once now because PropertyChanged only reports later changes.
                _updateService = app.LauncherSelfUpdateService;
                _updateService.PropertyChanged += OnUpdateServicePropertyChanged;
                UpdateLogoUpdateBadge();
            }
        }

        /// <summary>
        /// Loads the logo and dropdown arrow bitmaps from application resources; a failed load is
        /// logged and leaves the images empty rather than breaking construction.
        /// </summary>
        private void LoadMenuIcons()
        {
            try
            {
                // Load Logo Icon
                var logoBitmap = ImageHelper.LoadFromResource("/Assets/App/Icon.png");
                if (Menu_Logo != null)
                {
                    Menu_Logo.Source = logoBitmap;
                }

                // Load Arrow Icon
                var arrowBitmap = ImageHelper.LoadFromResource("/Assets/Icons/Actions/action_arrow_down.png");
                if (Menu_Arrow != null)
                {
                    Menu_Arrow.Source = arrowBitmap;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to load menu icons: {ex.Message}");
            }
        }

        /// <summary>
        /// Sets the Home and My Account texts from the current culture; called at construction and
        /// on every RefreshLocalization.
        /// </summary>
        private void InitializeLocalization()
        {
            if (TopButton_HomeText != null)
                TopButton_HomeText.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Navigation_Home);
            if (TopButton_MyAccount != null)
                TopButton_MyAccount.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_MyAccount);
        }

        // ===== EVENTS =====

        public event EventHandler<PointerPressedEventArgs>? MenuLogoClicked;
        /// <summary>
        /// Relayed click events; the owning window subscribes and decides what each action does,
        /// this control only tracks analytics for some of them.
        /// </summary>
        public event EventHandler<PointerPressedEventArgs>? HomeClicked;
        public event EventHandler<PointerPressedEventArgs>? MyAccountClicked;
        public event EventHandler<RoutedEventArgs>? MinimizeClicked;
        public event EventHandler<RoutedEventArgs>? CloseClicked;
        public event EventHandler<RoutedEventArgs>? WindowStateClicked;
        public event EventHandler<PointerPressedEventArgs>? TopsideMouseDown;
        public event EventHandler<RoutedEventArgs>? DownloadsButtonClicked;

        // ===== EVENT HANDLERS =====

        private void Menu_Logo_PointerPressed(object sender, PointerPressedEventArgs e) =>
            MenuLogoClicked?.Invoke(this, e);

        /// <summary>
        /// Records the analytics click before raising HomeClicked, so tracking happens even if no
        /// handler is attached.
        /// </summary>
        private void TopButton_Home_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            AnalyticsService.TrackUiClick("nav-tab", "home", "Home");
            HomeClicked?.Invoke(this, e);
        }

        private void TopButton_MyAccount_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            AnalyticsService.TrackUiClick("nav-tab", "my-account", "My Account");
            MyAccountClicked?.Invoke(this, e);
        }

        private void ButtonMinimize_Click(object sender, RoutedEventArgs e) =>
            MinimizeClicked?.Invoke(this, e);

        private void ButtonClose_Click(object sender, RoutedEventArgs e) =>
            CloseClicked?.Invoke(this, e);

        private void WindowStateButton_Click(object sender, RoutedEventArgs e) =>
            WindowStateClicked?.Invoke(this, e);

        private void Topside_PointerPressed(object sender, PointerPressedEventArgs e) =>
            TopsideMouseDown?.Invoke(this, e);

        private void DownloadsButton_Click(object sender, RoutedEventArgs e)
        {
            AnalyticsService.TrackUiClick("nav-tab", "downloads", "Downloads");
            DownloadsButtonClicked?.Invoke(this, e);
        }

        /// <summary>
        /// Toggles the logo popup. Scaling is applied only when the popup is about to open; the
        /// Opened handler applies it again once it is shown.
        /// </summary>
        private void LogoMenuButton_Click(object sender, PointerPressedEventArgs e)
        {
            AnalyticsService.TrackUiClick("nav-tab", "logo-menu", "Logo Menu");
            if (LogoMenuPopup != null)
            {
                // Apply resolution-based scaling only when transitioning from closed to open
                if (!LogoMenuPopup.IsOpen)
                {
                    ApplyDropdownScaling();
                }

                // Flips the open state, so a second click on the logo closes the popup.
                LogoMenuPopup.IsOpen = !LogoMenuPopup.IsOpen;
            }
        }

        /// <summary>
        /// Opens the app settings dropdown owned by the main window's left panel, anchored below
        /// the settings button; nothing happens before SetMainWindow or when that dropdown is
        /// absent.
        /// </summary>
        private void SettingsInWindowControlsButton_Click(object sender, RoutedEventArgs e)
        {
            var dropdown = _mainWindow?.LeftPanelContainer?.AppSettingsDropdownControl;
            if (dropdown == null) return;

            dropdown.OpenDropdown(SettingsInWindowControlsButton, PlacementMode.Bottom);
        }

        // ===== PUBLIC INTERFACE =====

        public void RefreshLocalization()
        {
            // Updates layout direction first so right-to-left cultures mirror the bar before texts
            // are replaced.
            FlowDirection = DesktopLocalization.CurrentFlowDirection;
            InitializeLocalization();
            LogoDropdownMenu?.RefreshLocalization();

            // Re-render nav links with fresh localized strings. Needed when the culture
            // changes after the first render.
            if (_lastConfigService != null)
            {
                // Only rebuilds the links if a configuration was seen before; the rebuild is
                // posted to the UI thread.
                RefreshNavigationLinks(_lastConfigService);
            }
        }

        /// <summary>
        /// Stores the window, passes it to the social links control and starts page tracking;
        /// calling it again re-stores the window but the subscription flag stops a second
        /// PageChanged hookup.
        /// </summary>
        public void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            SocialMediaLinks?.SetMainWindow(mainWindow);
            SubscribeToNavigationChanges();
        }

        /// <summary>
        /// Hooks PageChanged once and immediately applies the current page so the bar matches
        /// navigation that happened before subscription.
        /// </summary>
        private void SubscribeToNavigationChanges()
        {
            if (_pageChangedSubscribed)
                return;

            try
            {
                // The flag is set after the += so a throw from NavigationService.Instance leaves
                // it false and a later SetMainWindow can retry.
                NavigationService.Instance.PageChanged += OnNavigationPageChanged;
                _pageChangedSubscribed = true;

                // Reflect the current page in case navigation already happened
                UpdateNavigationSelection(NavigationService.Instance.CurrentPage);
            }
            catch (InvalidOperationException)
            {
                // NavigationService requires main thread initialization; skip if not yet set.
            }
        }

        /// <summary>
        /// PageChanged may be raised off the UI thread, so the repaint is posted to the dispatcher
        /// rather than run inline.
        /// </summary>
        private void OnNavigationPageChanged(NavigationPage page)
        {
            Avalonia.Threading.Dispatcher.UIThread.Post(() => UpdateNavigationSelection(page));
        }

        /// <summary>
        /// Re-runs selection after load because controls and bounds used by the indicators may not
        /// have existed when the first page event arrived.
        /// </summary>
        protected override void OnLoaded(RoutedEventArgs e)
        {
            base.OnLoaded(e);

            // Reapply selection state after the visual tree is loaded in case the template
            // was applied after the first navigation event.
            if (_pageChangedSubscribed)
            {
                UpdateNavigationSelection(NavigationService.Instance.CurrentPage);
            }
        }

        /// <summary>
        /// Shows or hides the download badge on the UI thread; in ActiveOnly mode the whole button
        /// follows the same flag, so hasActiveDownload false hides the button entirely.
        /// </summary>
        public void UpdateDownloadBadge(bool hasActiveDownload)
        {
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                if (DownloadBadge != null)
                    DownloadBadge.IsVisible = hasActiveDownload;

                // In ActiveOnly mode, the button itself is also hidden when idle
                if (_downloadsButtonVisibilityMode == "ActiveOnly" && DownloadsButton != null)
                    DownloadsButton.IsVisible = hasActiveDownload;
            });
        }

        public void RefreshSocialMediaVisibility()
        {
            SocialMediaLinks?.RefreshVisibility();
        }

        public void RefreshLogoDropdownVisibility(ILauncherConfigurationService? configService = null)
        {
            Console.WriteLine("[TopNavigationControl] RefreshLogoDropdownVisibility called");
            LogoDropdownMenu?.UpdateVisibility(configService);
        }

        public void RefreshLogoutVisibility()
        {
            Console.WriteLine("[TopNavigationControl] RefreshLogoutVisibility called");
            LogoDropdownMenu?.RefreshLogoutVisibility();
        }

        // ===== RESOLUTION-BASED DROPDOWN SCALING =====

        private void ApplyDropdownScaling()
        {
            try
            {
                // Looks up the width and height for the stored resolution index, then scales the
                // dropdown ViewBox from a 290 by 780 base.
                var (resolutionWidth, resolutionHeight) = WindowResolution.GetResolutionDimensionsByIndex(
                    SettingsManager.Settings.CurrentResolution);

                // Scale proportionally based on the smallest ratio relative to the 1600x900 design
                double widthRatio = resolutionWidth / 1600.0;
                double heightRatio = resolutionHeight / 900.0;
                // The smaller ratio keeps the menu fitting both ways: 1920x1080 gives 1.2 each, so
                // 348x936; 2560x1080 gives 1.6 and 1.2, so 1.2 is used; 1280x720 gives 0.8, so
                // 232x624.
                double ratio = Math.Min(widthRatio, heightRatio);

                if (LogoMenuViewBox != null)
                {
                    LogoMenuViewBox.Width = 290.0 * ratio;
                    LogoMenuViewBox.Height = 780.0 * ratio;
                }

                Console.WriteLine($"[TopNavigationControl] Applied dropdown scale: {ratio} (Resolution: {resolutionWidth}x{resolutionHeight}, ViewBox: {290.0 * ratio}x{780.0 * ratio})");
            }
            catch (Exception ex)
            {
                // Any failure, such as an unknown resolution index, is logged and leaves the
                // ViewBox at its previous size.
                Console.WriteLine($"[TopNavigationControl] ApplyDropdownScaling error: {ex.Message}");
            }
        }

        /// <summary>
        /// My Account is shown only when the manifest enables the login system and the login addon
        /// asks for a top-nav entry; a missing addon counts as false, hiding the item.
        /// </summary>
        public void RefreshMyAccountVisibility()
        {
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                bool loginEnabled = LauncherManifestFunctions.IsLoginSystemEnabled;
                bool loginShowTopNav = LauncherManifestFunctions.AddonLogin?.ShowMyAccountTopNav ?? false;
                bool visible = loginEnabled && loginShowTopNav;
                if (TopButton_MyAccount != null)
                {
                    TopButton_MyAccount.IsVisible = visible;
                    Console.WriteLine($"[TopNavigationControl] MyAccount visibility: {visible} (LoginSystem: {loginEnabled}, ShowTopNav: {loginShowTopNav})");
                }
            });
        }

        // ===== DYNAMIC NAVIGATION =====

        public TextBlock? MyAccountButton => TopButton_MyAccount;
        public TextBlock? ForumButton => TopButton_Forum;
        public TextBlock? MoreButton => TopButton_More;

        /// <summary>
        /// Rebuilds the link row from configuration: Home icon options, fixed and custom links,
        /// manifest panels and the Mods tab, then fixes up the selected page. The work is posted to
        /// the UI thread, so callers on other threads are allowed.
        /// </summary>
        public void RefreshNavigationLinks(ILauncherConfigurationService configService)
        {
            // Stored before posting so RefreshLocalization can repeat the rebuild even if this
            // post has not run yet.
            _lastConfigService = configService;

            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                if (NavigationLinksPanel == null)
                    return;

                // All dynamic items are discarded and recreated each time; _webViewNavItems is
                // reset alongside in AddWebViewPanelLinks so it never holds controls from an
                // earlier pass.
                NavigationLinksPanel.Children.Clear();

                // Home item: optional icon, and icon-only mode with its own hover chrome
                string homeIcon = ResolveIconValue(configService.HomeNavigationIcon);
                // Empty, whitespace or "None" (any case) means no Home icon; ResolveIconValue
                // already turns null or whitespace into "None".
                bool homeHasIcon = !string.IsNullOrWhiteSpace(homeIcon) && !string.Equals(homeIcon, "None", StringComparison.OrdinalIgnoreCase);
                if (TopButton_HomeIcon != null)
                {
                    TopButton_HomeIcon.IsVisible = homeHasIcon;
                    if (homeHasIcon)
                        TopButton_HomeIcon.Value = homeIcon;
                }
                // Text is hidden only when icon-only is requested and an icon exists, so icon-only
                // with no icon still shows the word Home.
                if (TopButton_HomeText != null)
                    TopButton_HomeText.IsVisible = !(configService.HomeNavigationIconOnly && homeHasIcon);

                // Icon-only Home gets a hover border like icon-only links; this is set up once,
                // per the parent check below.
                if (configService.HomeNavigationIconOnly && homeHasIcon && TopButton_Home != null)
                {
                    var homeHoverBg = new SolidColorBrush(Color.Parse("#30FFFFFF"));
                    var homeHoverFg = new SolidColorBrush(Color.Parse("#D0D0D0"));
                    IBrush homeBaseFg = Brushes.White;
                    // On a later rebuild TopButton_Home's parent is the Border created here, not a
                    // Panel, so this block is skipped and the existing border and handlers stay in
                    // place.
                    if (TopButton_Home.Parent is Panel homeParent)
                    {
                        // The original index is kept so the border takes the button's exact slot
                        // in the parent panel.
                        int homeIndex = homeParent.Children.IndexOf(TopButton_Home);
                        homeParent.Children.Remove(TopButton_Home);
                        if (TopButton_HomeRoot != null)
                            TopButton_HomeRoot.Margin = new Thickness(4, 0, 4, 0);

                        var homeBorder = new Border
                        {
                            Background = Brushes.Transparent,
                            CornerRadius = new CornerRadius(6),
                            Padding = new Thickness(16, 6),
                            Cursor = new Cursor(StandardCursorType.Hand),
                            VerticalAlignment = VerticalAlignment.Center,
                            Child = TopButton_Home,
                            Transitions = new Transitions
                            {
                                new BrushTransition
                                {
                                    Property = Border.BackgroundProperty,
                                    Duration = TimeSpan.FromMilliseconds(150)
                                }
                            }
                        };
                        // While selected, hover chrome is suppressed unless Home acts as a back
                        // button; the icon is recoloured only when Home is not selected so the
                        // selected colour survives hover.
                        homeBorder.PointerEntered += (_, _) =>
                        {
                            if (_isHomeSelected && !_homeActsAsBack)
                                return;

                            homeBorder.Background = homeHoverBg;
                            if (!_isHomeSelected && TopButton_HomeIcon != null)
                                TopButton_HomeIcon.Foreground = homeHoverFg;
                        };
                        // Background is always cleared on exit; the icon colour is restored only
                        // when not selected, leaving the selection colour intact.
                        homeBorder.PointerExited += (_, _) =>
                        {
                            homeBorder.Background = Brushes.Transparent;
                            if (_isHomeSelected)
                                return;

                            if (TopButton_HomeIcon != null)
                                TopButton_HomeIcon.Foreground = homeBaseFg;
                        };

                        // Kept so UpdateHomeCursor and UpdateNavigationSelection can update the
                        // border's cursor and background later.
                        _homeIconOnlyBorder = homeBorder;
                        homeParent.Children.Insert(homeIndex, homeBorder);
                    }
                }

                // Collect all navigation link definitions
                var allLinks = new List<(string Label, string Url, bool IsEnabled, bool ShowInNav, string NavColor, string Icon, bool IconOnly)>
                {
                    (DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Website), configService.WebpageUrl, configService.EnableWebsiteUrl, configService.WebsiteShowInNavigation, configService.WebsiteNavigationColor, configService.WebsiteNavigationShowIcon || configService.WebsiteNavigationIconOnly ? "fa-globe" : "None", configService.WebsiteNavigationIconOnly),
                    (DesktopLocalization.Get(DesktopLocalizationID.Desktop_Menu_Forums), configService.ForumsUrl, configService.EnableForumsUrl, configService.ForumsShowInNavigation, configService.ForumsNavigationColor, configService.ForumsNavigationShowIcon || configService.ForumsNavigationIconOnly ? "fa-comments" : "None", configService.ForumsNavigationIconOnly),
                    (DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Support), configService.SupportUrl, configService.EnableSupportUrl, configService.SupportShowInNavigation, configService.SupportNavigationColor, configService.SupportNavigationShowIcon || configService.SupportNavigationIconOnly ? "fa-question-circle" : "None", configService.SupportNavigationIconOnly),
                    (DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_ReportBug), configService.ReportBugUrl, configService.EnableReportBugUrl, configService.ReportBugShowInNavigation, configService.ReportBugNavigationColor, configService.ReportBugNavigationShowIcon || configService.ReportBugNavigationIconOnly ? "fa-bug" : "None", configService.ReportBugNavigationIconOnly),
                    (DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_PrivacyPolicy), configService.PrivacyPolicyUrl, configService.EnablePrivacyPolicyUrl, configService.PrivacyPolicyShowInNavigation, configService.PrivacyPolicyNavigationColor, configService.PrivacyPolicyNavigationShowIcon || configService.PrivacyPolicyNavigationIconOnly ? "fa-shield-halved" : "None", configService.PrivacyPolicyNavigationIconOnly),
                    (DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_TermsOfService), configService.TermsOfServiceUrl, configService.EnableTermsOfServiceUrl, configService.TermsOfServiceShowInNavigation, configService.TermsOfServiceNavigationColor, configService.TermsOfServiceNavigationShowIcon || configService.TermsOfServiceNavigationIconOnly ? "fa-file-contract" : "None", configService.TermsOfServiceNavigationIconOnly),
                    (DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_MyAccount), configService.MyAccountUrl, configService.EnableMyAccountUrl, configService.MyAccountShowInNavigation, configService.MyAccountNavigationColor, configService.MyAccountNavigationShowIcon || configService.MyAccountNavigationIconOnly ? "fa-user-circle" : "None", configService.MyAccountNavigationIconOnly),
                    (DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_PatchNotes), configService.PatchNotesUrl, configService.EnablePatchNotesUrl, configService.PatchNotesShowInNavigation, configService.PatchNotesNavigationColor, configService.PatchNotesNavigationShowIcon || configService.PatchNotesNavigationIconOnly ? "fa-file-lines" : "None", configService.PatchNotesNavigationIconOnly),
                    (DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Store), configService.StoreUrl, configService.EnableStoreUrl, configService.StoreShowInNavigation, configService.StoreNavigationColor, configService.StoreNavigationShowIcon || configService.StoreNavigationIconOnly ? "fa-store" : "None", configService.StoreNavigationIconOnly),
                    ("DLC", configService.DlcUrl, configService.EnableDlcUrl, configService.DlcShowInNavigation, configService.DlcNavigationColor, configService.DlcNavigationShowIcon || configService.DlcNavigationIconOnly ? "fa-puzzle-piece" : "None", configService.DlcNavigationIconOnly),
                    (string.IsNullOrEmpty(configService.CustomExternalLinkText) ? DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_CustomLink) : configService.CustomExternalLinkText, configService.CustomExternalLinkUrl, configService.EnableCustomExternalLinkUrl, configService.CustomExternalLinkShowInNavigation, configService.CustomExternalLinkNavigationColor, ResolveIconValue(configService.CustomExternalLinkIcon), configService.CustomExternalLinkNavigationIconOnly),
                    (string.IsNullOrEmpty(configService.CustomExternalLink2Text) ? "Custom Link 2" : configService.CustomExternalLink2Text, configService.CustomExternalLink2Url, configService.EnableCustomExternalLink2Url, configService.CustomExternalLink2ShowInNavigation, configService.CustomExternalLink2NavigationColor, ResolveIconValue(configService.CustomExternalLink2Icon), configService.CustomExternalLink2NavigationIconOnly),
                    (string.IsNullOrEmpty(configService.CustomExternalLink3Text) ? "Custom Link 3" : configService.CustomExternalLink3Text, configService.CustomExternalLink3Url, configService.EnableCustomExternalLink3Url, configService.CustomExternalLink3ShowInNavigation, configService.CustomExternalLink3NavigationColor, ResolveIconValue(configService.CustomExternalLink3Icon), configService.CustomExternalLink3NavigationIconOnly),
                    (string.IsNullOrEmpty(configService.CustomExternalLink4Text) ? "Custom Link 4" : configService.CustomExternalLink4Text, configService.CustomExternalLink4Url, configService.EnableCustomExternalLink4Url, configService.CustomExternalLink4ShowInNavigation, configService.CustomExternalLink4NavigationColor, ResolveIconValue(configService.CustomExternalLink4Icon), configService.CustomExternalLink4NavigationIconOnly),
                    (string.IsNullOrEmpty(configService.CustomExternalLink5Text) ? "Custom Link 5" : configService.CustomExternalLink5Text, configService.CustomExternalLink5Url, configService.EnableCustomExternalLink5Url, configService.CustomExternalLink5ShowInNavigation, configService.CustomExternalLink5NavigationColor, ResolveIconValue(configService.CustomExternalLink5Icon), configService.CustomExternalLink5NavigationIconOnly)
                };

                // Get Dosis font family for styling
                var dosisFontFamily = this.FindResource("DosisFontFamily") as FontFamily ?? FontFamily.Default;

                // Hover state for navigation links - light grey for pop effect
                var hoverBrush = new SolidColorBrush(Color.Parse("#D0D0D0"));

                // Add shown links in order
                foreach (var link in allLinks)
                {
                    // A link appears only when both its enable flag and its show-in-navigation
                    // flag are set; the list order above sets the left-to-right order.
                    if (!link.IsEnabled || !link.ShowInNav)
                        continue;

                    // Resolve nav link color
                    IBrush baseForeground = ResolveNavigationColor(link.NavColor);

                    string linkUrl = link.Url;
                    string label = link.Label;

                    // Resolve icon for the link. If icon-only is enabled but no icon is configured,
                    // fall back to a generic external-link icon so the user still has something to click.
                    string resolvedIcon = link.Icon;
                    // Example: a custom link with IconOnly set and no icon configured resolves to
                    // "None" and becomes "fa-link"; a built-in like Forums with neither ShowIcon
                    // nor IconOnly stays "None" and renders as text.
                    if (link.IconOnly && (string.IsNullOrWhiteSpace(resolvedIcon) || string.Equals(resolvedIcon, "None", StringComparison.OrdinalIgnoreCase)))
                    {
                        resolvedIcon = "fa-link";
                    }
                    // After the fallback, icon-only always has an icon, so the text-only branch is
                    // reached only when IconOnly is false.
                    bool hasIcon = !string.IsNullOrWhiteSpace(resolvedIcon) && !string.Equals(resolvedIcon, "None", StringComparison.OrdinalIgnoreCase);

                    // Three layouts follow: icon with label, icon-only inside a hover border, or a
                    // plain text link; all open the URL the same way.
                    if (hasIcon)
                    {
                        // Icon shown: host the icon (and the label unless icon-only) in a
                        // horizontal stack with the same 20px outer margin and 6px gap as text labels.
                        var iconControl = new Projektanker.Icons.Avalonia.Icon
                        {
                            Value = resolvedIcon,
                            FontSize = 16,
                            Foreground = baseForeground,
                            VerticalAlignment = VerticalAlignment.Center
                        };
                        var iconHost = new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Margin = new Thickness(20, 0, 20, 0),
                            VerticalAlignment = VerticalAlignment.Center,
                            Cursor = new Cursor(StandardCursorType.Hand),
                            Spacing = 6
                        };
                        iconHost.Children.Add(iconControl);

                        // With a label, the stack itself handles hover and clicks and both icon
                        // and label change colour together.
                        if (!link.IconOnly)
                        {
                            var iconLabel = new TextBlock
                            {
                                Text = label,
                                Classes = { "MainNavigationTextStyle" },
                                VerticalAlignment = VerticalAlignment.Center,
                                FontFamily = dosisFontFamily,
                                FontSize = 18,
                                FontWeight = FontWeight.Bold,
                                Foreground = baseForeground
                            };
                            iconHost.Children.Add(iconLabel);

                            // Add hover effects
                            iconHost.PointerEntered += (_, _) =>
                            {
                                iconLabel.Foreground = hoverBrush;
                                iconControl.Foreground = hoverBrush;
                            };
                            iconHost.PointerExited += (_, _) =>
                            {
                                iconLabel.Foreground = baseForeground;
                                iconControl.Foreground = baseForeground;
                            };

                            // Add click handler
                            iconHost.PointerPressed += (_, _) =>
                            {
                                try
                                {
                                    // OpenURL receives an analytics category, an element id
                                    // slugged from the label, and a readable name; an exception is
                                    // logged so a bad URL does not break the bar.
                                    Models.Utility.OpenURL(linkUrl, "nav-tab",
                                        "nav-link-" + Models.Utility.SlugifyElementId(label),
                                        "Nav Link: " + label);
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine($"[TopNavigationControl] Failed to open URL: {ex.Message}");
                                }
                            };

                            // The panel's null check ran at the top of the posted action, hence
                            // the null-forgiving operator.
                            NavigationLinksPanel!.Children.Add(iconHost);
                        }
                        else
                        {
                            // Icon-only: wrap in a Border with full button area
                            // click target + fade-in background on hover.
                            var iconHoverBg = new SolidColorBrush(Color.Parse("#30FFFFFF"));
                            // The border supplies 16px side padding, so the stack's margin shrinks
                            // to 4 to keep the overall spacing close to text links.
                            iconHost.Margin = new Thickness(4, 0, 4, 0);
                            var iconBorder = new Border
                            {
                                Background = Brushes.Transparent,
                                Padding = new Thickness(16, 6),
                                CornerRadius = new CornerRadius(6),
                                Cursor = new Cursor(StandardCursorType.Hand),
                                Child = iconHost,
                                Transitions = new Transitions
                                {
                                    new BrushTransition
                                    {
                                        Property = Border.BackgroundProperty,
                                        Duration = TimeSpan.FromMilliseconds(150)
                                    }
                                }
                            };
                            // The whole border is the hit target, so clicking the padding around
                            // the icon also opens the link.
                            iconBorder.PointerEntered += (_, _) =>
                            {
                                iconBorder.Background = iconHoverBg;
                                iconControl.Foreground = hoverBrush;
                            };
                            iconBorder.PointerExited += (_, _) =>
                            {
                                iconBorder.Background = Brushes.Transparent;
                                iconControl.Foreground = baseForeground;
                            };
                            iconBorder.PointerPressed += (_, _) =>
                            {
                                try
                                {
                                    Models.Utility.OpenURL(linkUrl, "nav-tab",
                                        "nav-link-" + Models.Utility.SlugifyElementId(label),
                                        "Nav Link: " + label);
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine($"[TopNavigationControl] Failed to open URL: {ex.Message}");
                                }
                            };

                            NavigationLinksPanel!.Children.Add(iconBorder);
                        }
                    }
                    else
                    {
                        // Text only: use TextBlock with hover effects
                        var navLink = new TextBlock
                        {
                            Text = label,
                            Classes = { "MainNavigationTextStyle" },
                            VerticalAlignment = VerticalAlignment.Center,
                            FontFamily = dosisFontFamily,
                            FontSize = 18,
                            FontWeight = FontWeight.Bold,
                            Foreground = baseForeground
                        };

                        // Apply 20px outer margin + Cursor.Hand directly
                        navLink.Margin = new Thickness(20, 0, 20, 0);
                        // Margin and hand cursor are set directly on the TextBlock since there is
                        // no wrapping container in this layout.
                        navLink.Cursor = new Cursor(StandardCursorType.Hand);
                        navLink.PointerEntered += (_, _) => navLink.Foreground = hoverBrush;
                        navLink.PointerExited += (_, _) => navLink.Foreground = baseForeground;

                        // The label and URL were copied into locals above so each handler keeps
                        // the values of its own link.
                        navLink.PointerPressed += (_, _) =>
                        {
                            try
                            {
                                Models.Utility.OpenURL(linkUrl, "nav-tab",
                                    "nav-link-" + Models.Utility.SlugifyElementId(label),
                                    "Nav Link: " + label);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine($"[TopNavigationControl] Failed to open URL: {ex.Message}");
                            }
                        };

                        NavigationLinksPanel!.Children.Add(navLink);
                    }
                }

                // ===== Dynamic navigation links from WebView panels =====
                AddWebViewPanelLinks(dosisFontFamily, hoverBrush);
                // Panel items are appended after the configured links, and the Mods tab last, so
                // they always sit at the right end of the row.
                AddModsTabLink(dosisFontFamily, hoverBrush);

                // If the current WebView panel was just hidden, jump back to home so the
                // user doesn't see a page for an item they can no longer reach.
                if (NavigationService.Instance.CurrentPage == NavigationPage.WebView &&
                    !string.IsNullOrEmpty(_activeWebViewPanelUrl))
                {
                    // Compared case-insensitively, matching how selection compares panel URLs.
                    var stillVisible = _webViewNavItems.Exists(i =>
                        string.Equals(i.PanelUrl, _activeWebViewPanelUrl, StringComparison.OrdinalIgnoreCase));
                    if (!stillVisible)
                    {
                        _activeWebViewPanelUrl = null;
                        // Clearing the URL before navigating means the following selection pass
                        // highlights Home rather than a stale panel.
                        NavigationService.Instance.NavigateTo(NavigationPage.PatchAndNews);
                    }
                }

                // Re-derive indicator visibility after the new items have entered the visual tree
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    // Loaded priority runs after layout, so the new items have real Bounds when
                    // GetGapToBarBottom sizes their indicators; before subscription the repaint is
                    // skipped because NavigationService may be unavailable.
                    if (_pageChangedSubscribed)
                        UpdateNavigationSelection(NavigationService.Instance.CurrentPage);
                }, Avalonia.Threading.DispatcherPriority.Loaded);

                Console.WriteLine($"[TopNavigationControl] Navigation links refreshed: {NavigationLinksPanel.Children.Count} links shown");
            });
        }

        /// <summary>
        /// Resolves a navigation color name to an IBrush. Default keeps the launcher's default white.
        /// </summary>
        private static IBrush ResolveNavigationColor(string navColor)
        {
            // Matching is case-sensitive: "Green" and "Orange" get their accent colours, while
            // "green", "Default" or anything else falls back to white.
            return navColor switch
            {
                "Green" => new SolidColorBrush(Color.Parse("#4ADE80")),
                "Orange" => new SolidColorBrush(Color.Parse("#FB923C")),
                _ => Brushes.White
            };
        }

        /// <summary>
        /// Normalises configured icon names: null or whitespace becomes "None", and a leading "fas
        /// ", "fab " or "far " is dropped, so "fas fa-globe" becomes "fa-globe"; any other value is
        /// returned unchanged.
        /// </summary>
        private static string ResolveIconValue(string? icon)
        {
            if (string.IsNullOrWhiteSpace(icon))
            {
                return "None";
            }

            // Strip "fas ", "fab " and "far " style prefixes.
            if (icon.StartsWith("fas ", StringComparison.Ordinal) ||
                icon.StartsWith("fab ", StringComparison.Ordinal) ||
                icon.StartsWith("far ", StringComparison.Ordinal))
            {
                // Each prefix is exactly four characters including the space, hence Substring(4).
                return icon.Substring(4);
            }

            return icon;
        }

        /// <summary>
        /// Adds dynamic navigation links from manifest WebView panels.
        /// </summary>
        private void AddWebViewPanelLinks(FontFamily dosisFontFamily, IBrush hoverBrush)
        {
            // Cleared even when no panels exist, so selection never refers to items removed by the
            // rebuild.
            _webViewNavItems.Clear();

            var panels = LauncherManifestFunctions.WebViewPanels;
            if (panels.Count == 0 || NavigationLinksPanel == null)
                return;

            // Manifest panels always show their icon, use the default colour and keep their label;
            // their click goes through OpenWebViewPanel.
            foreach (var panel in panels)
            {
                // Each iteration captures its own panel variable for the click lambda.
                var capturedPanel = panel;
                AddPanelNavItem(panel, dosisFontFamily, hoverBrush,
                    openAction: () => OpenWebViewPanel(capturedPanel),
                    navColor: "Default",
                    showIcon: true,
                    iconOnly: false);
            }
        }

        /// <summary>
        /// Adds the Mods tab link to the top navigation if Mod.io is enabled for the current app.
        /// The link opens a WebView panel with the app's EmbedHubUrl.
        /// </summary>
        private void AddModsTabLink(FontFamily dosisFontFamily, IBrush hoverBrush)
        {
            // Adds a Mods tab only when the current app has Mod.io enabled; the tab is a panel
            // built here, not one taken from the manifest.
            if (NavigationLinksPanel == null)
                return;

            // Resolve current app via the main window
            MainWindow? window = _mainWindow;
            // Before SetMainWindow, the main window is taken from the classic desktop lifetime;
            // without either the method returns when no current app is found.
            if (window == null)
            {
                var lifetime = Avalonia.Application.Current?.ApplicationLifetime
                               as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
                window = lifetime?.MainWindow as MainWindow;
            }

            var currentApp = window?.CurrentApp;
            // No current app, or Mod.io disabled for it, means no Mods tab is added on this
            // rebuild.
            if (currentApp?.App == null || !LauncherManifestFunctions.IsModioEnabledFor(currentApp.App))
                return;

            var modioSettings = currentApp.App.IntegrationsSettings.Modio;

            // Mod.io domains are always allowed; extra domains come from the app settings.
            var allowedDomains = new List<string> { "mod.io", "modcdn.io", "modapi.io" };
            // Extra domains come from a comma-separated setting; empty entries are dropped and
            // spaces trimmed, so "a.com, ,b.com" adds a.com and b.com after the three fixed
            // domains.
            foreach (var raw in (modioSettings.ExtraAllowedDomains ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                allowedDomains.Add(raw);

            // Created anew on each rebuild with Tab presentation, so its URL is what selection and
            // the active-panel check compare against.
            var modsPanel = new LauncherWebViewPanel
            {
                IsEnabled = true,
                Url = modioSettings.EmbedHubUrl,
                Title = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Mods_TabTitle),
                Icon = "fa-solid fa-puzzle-piece",
                Presentation = WebViewPresentation.Tab,
                AllowedDomains = allowedDomains
            };

            // Unlike manifest panels, the Mods item takes colour and icon options from the app's
            // Mod.io settings and opens through OpenModsPanel.
            AddPanelNavItem(modsPanel, dosisFontFamily, hoverBrush,
                openAction: () => OpenModsPanel(modsPanel, currentApp),
                navColor: modioSettings.NavigationColor,
                showIcon: modioSettings.NavigationShowIcon,
                iconOnly: modioSettings.NavigationIconOnly);
        }

        /// <summary>
        /// Adds a single nav item (icon, text, or icon+text) whose click triggers openAction.
        /// Used by both dynamic WebView panel links and the built-in Mods tab.
        /// </summary>
        private void AddPanelNavItem(LauncherWebViewPanel panel, FontFamily dosisFontFamily,
            IBrush hoverBrush, Action openAction, string navColor = "Default",
            bool showIcon = true, bool iconOnly = false)
        {
            // Builds one selectable panel item in a Grid, registers it in _webViewNavItems and
            // wires hover and click; openAction decides what the click does.
            if (NavigationLinksPanel == null)
                return;

            IBrush baseForeground = ResolveNavigationColor(navColor);
            bool hasIcon = false;
            string iconValue = ResolveIconValue(panel.Icon);
            // Icon-only with no usable icon falls back to "fa-link" so the item never ends up
            // empty.
            if (iconOnly && string.Equals(iconValue, "None", StringComparison.OrdinalIgnoreCase))
            {
                iconValue = "fa-link";
            }
            // An icon is shown when either flag asks for one and a real value exists; showIcon
            // false with iconOnly false gives text only.
            hasIcon = (showIcon || iconOnly) && !string.Equals(iconValue, "None", StringComparison.OrdinalIgnoreCase);

            // Build the icon+text container so we can highlight both in lockstep on hover.
            var container = new Grid
            {
                Margin = new Thickness(20, 0, 20, 0),
                VerticalAlignment = VerticalAlignment.Center,
                ClipToBounds = false,
                Cursor = new Cursor(StandardCursorType.Hand)
            };

            var stack = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = 6
            };

            Projektanker.Icons.Avalonia.Icon? iconControl = null;
            if (hasIcon)
            {
                iconControl = new Projektanker.Icons.Avalonia.Icon
                {
                    Value = iconValue,
                    FontSize = 16,
                    Foreground = baseForeground,
                    VerticalAlignment = VerticalAlignment.Center
                };
                stack.Children.Add(iconControl);
            }

            // Titles that are null or whitespace fall back to the label "Web".
            var textBlock = new TextBlock
            {
                Text = string.IsNullOrWhiteSpace(panel.Title) ? "Web" : panel.Title,
                Classes = { "MainNavigationTextStyle" },
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = dosisFontFamily,
                FontSize = 18,
                FontWeight = FontWeight.Bold,
                Foreground = baseForeground
            };

            // In icon-only mode the label is built but not shown; it is still stored in the nav
            // item for selection colouring.
            if (!iconOnly)
            {
                stack.Children.Add(textBlock);
            }

            // Selection highlight behind the item, hidden until the item is selected
            var indicator = new Border
            {
                Margin = new Thickness(-14, -6, -14, -16),
                CornerRadius = new CornerRadius(6, 6, 0, 0),
                IsHitTestVisible = false,
                Opacity = 0,
                Transitions = new Transitions
                {
                    new DoubleTransition
                    {
                        Property = Border.OpacityProperty,
                        Duration = TimeSpan.FromMilliseconds(200)
                    }
                }
            };

            // Added before the stack so the Grid draws the indicator behind the content;
            // IsHitTestVisible false keeps it from taking clicks.
            container.Children.Add(indicator);
            container.Children.Add(stack);

            // Track selectable item for nav-selection control
            var navItem = new NavSelectableItem
            {
                Root = container,
                Indicator = indicator,
                Text = textBlock,
                Icon = iconControl,
                BaseForeground = baseForeground,
                PanelUrl = panel.Url
            };
            // Registering the item here is what lets UpdateNavigationSelection find it by URL.
            _webViewNavItems.Add(navItem);

            // PointerEntered/PointerExited only on the container (no stack.PointerEntered) to prevent
            // flickering when hovering inside the container
            // Only apply hover effects if this item is NOT currently selected
            container.PointerEntered += (_, _) =>
            {
                // Selected items keep their selection colours; hover recolouring would otherwise
                // replace them.
                if (navItem.IsSelected)
                    return;

                textBlock.Foreground = hoverBrush;
                if (iconControl != null)
                    iconControl.Foreground = hoverBrush;
            };
            container.PointerExited += (_, _) =>
            {
                if (navItem.IsSelected)
                    return;

                textBlock.Foreground = baseForeground;
                if (iconControl != null)
                    iconControl.Foreground = baseForeground;
            };

            container.PointerPressed += (_, _) =>
            {
                // Resets to the base colour before opening, since the opened page triggers a
                // selection pass that repaints the item anyway.
                textBlock.Foreground = baseForeground;
                if (iconControl != null)
                    iconControl.Foreground = baseForeground;
                openAction();
            };

            NavigationLinksPanel!.Children.Add(container);
        }

        /// <summary>
        /// Loads the Mods hub into the embedded WebView page and navigates there; a second click
        /// while it is already showing does nothing.
        /// </summary>
        private void OpenModsPanel(LauncherWebViewPanel panel, Models.App.AppInfo appInfo)
        {
            try
            {
                AnalyticsService.TrackUiClick("nav-tab", "mods-panel", "Mods: " + appInfo.App?.Title,
                    panel.Url);

                // If already showing Mods, don't reload so the page keeps its own
                // in-page navigation history.
                if (NavigationService.Instance.CurrentPage == NavigationPage.WebView
                    && string.Equals(_activeWebViewPanelUrl, panel.Url, StringComparison.OrdinalIgnoreCase))
                    return;

                // Same window resolution as the other panel paths: the stored window first, then
                // the desktop lifetime's main window.
                MainWindow? window = _mainWindow;
                if (window == null)
                {
                    var lifetime = Avalonia.Application.Current?.ApplicationLifetime
                                   as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
                    window = lifetime?.MainWindow as MainWindow;
                }

                var webPanel = window?.WebViewPageContent;
                webPanel?.LoadModsPanel(panel, appInfo);

                // The URL is recorded before NavigateTo so the selection pass triggered by
                // PageChanged sees the Mods item as active.
                _activeWebViewPanelUrl = panel.Url;
                NavigationService.Instance.NavigateTo(NavigationPage.WebView);
                // Also repaints directly, because the PageChanged repaint is posted and would run
                // later.
                UpdateNavigationSelection(NavigationService.Instance.CurrentPage);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[TopNavigationControl] Failed to open Mods panel: {ex.Message}");
            }
        }

        /// <summary>
        /// Opens the given web panel in its own window, or loads it into the existing WebView
        /// control and navigates to it.
        /// </summary>
        private void OpenWebViewPanel(LauncherWebViewPanel panel)
        {
            // Window panels open in a separate window, one per URL; Tab panels load into the
            // embedded WebView page. Errors are logged and the click is dropped.
            try
            {
                AnalyticsService.TrackUiClick("nav-tab",
                    "webview-panel-" + Models.Utility.SlugifyElementId(panel.Title),
                    "Panel: " + panel.Title, panel.Url);

                // Window presentation bypasses the embedded page entirely, so it never changes
                // _activeWebViewPanelUrl or navigation.
                if (panel.Presentation == WebViewPresentation.Window)
                {
                    // If this panel is already open, just focus it instead of opening a duplicate
                    if (_openWebViewWindows.TryGetValue(panel.Url, out var existing) && existing.IsVisible)
                    {
                        // A hidden or closed window for the same URL is replaced by a new one
                        // rather than reactivated.
                        existing.Activate();
                        return;
                    }

                    // The static map lets a recreated control still find windows opened earlier;
                    // the Closed handler removes the entry so a later click opens a fresh window.
                    var window = new WebViewWindow(panel);
                    _openWebViewWindows[panel.Url] = window;
                    window.Closed += (_, _) => _openWebViewWindows.Remove(panel.Url);
                    window.Show();
                    return;
                }

                // Tab presentation: if already showing this URL, don't reload so the page
                // keeps its own in-page navigation.
                if (NavigationService.Instance.CurrentPage == NavigationPage.WebView
                    && string.Equals(_activeWebViewPanelUrl, panel.Url, StringComparison.OrdinalIgnoreCase))
                    return;

                // Tab: load in existing WebView
                MainWindow? window2 = _mainWindow;
                if (window2 == null)
                {
                    var lifetime = Avalonia.Application.Current?.ApplicationLifetime
                                   as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
                    window2 = lifetime?.MainWindow as MainWindow;
                }

                var webPanel = window2?.WebViewPageContent;
                webPanel?.LoadPanel(panel);

                // Same ordering as in OpenModsPanel: record the URL, navigate, then repaint
                // immediately.
                _activeWebViewPanelUrl = panel.Url;
                NavigationService.Instance.NavigateTo(NavigationPage.WebView);
                UpdateNavigationSelection(NavigationService.Instance.CurrentPage);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[TopNavigationControl] Failed to open WebView panel: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores the selection style on the UI thread and repaints; null or whitespace resets to
        /// Letters, while other unknown names behave as Letters too.
        /// </summary>
        public void ApplyNavSelectionStyle(string style)
        {
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                _navSelectionStyle = string.IsNullOrWhiteSpace(style) ? NavSelectionStyleLetters : style;
                if (_pageChangedSubscribed)
                {
                    UpdateNavigationSelection(NavigationService.Instance.CurrentPage);
                }
                Console.WriteLine("[TopNavigationControl] Applied NavSelectionStyle: " + _navSelectionStyle);
            });
        }

        /// <summary>
        /// Changes only the cursor immediately; hover handlers read the flag at the next pointer
        /// event.
        /// </summary>
        public void SetHomeActsAsBack(bool actsAsBack)
        {
            _homeActsAsBack = actsAsBack;
            UpdateHomeCursor();
        }

        /// <summary>
        /// Updates the Home item's cursor based on whether the Patch & News page is active and
        /// whether the user has opted into the back-arrow behavior. When the current page is
        /// Patch & News, the Home button is a no-op and the hand cursor is misleading.
        /// </summary>
        private void UpdateHomeCursor()
        {
            // Hand unless Home is selected and not acting as back: selected plain Home gets Arrow
            // because clicking it does nothing new.
            var cursorType = (!_isHomeSelected || _homeActsAsBack)
                ? StandardCursorType.Hand
                : StandardCursorType.Arrow;
            var cursor = new Cursor(cursorType);
            if (TopButton_HomeRoot != null)
            {
                TopButton_HomeRoot.Cursor = cursor;
            }
            if (_homeIconOnlyBorder != null)
            {
                _homeIconOnlyBorder.Cursor = cursor;
            }
        }

        /// <summary>
        /// Repaints every selectable item for the page: Home, each panel item and the Downloads
        /// button, according to the style and the theme accent.
        /// </summary>
        private void UpdateNavigationSelection(NavigationPage page)
        {
            var accent = GetSelectionAccentColor();
            bool isGradientStyle = string.Equals(_navSelectionStyle, NavSelectionStyleGradient, StringComparison.OrdinalIgnoreCase);
            bool isUnderlineStyle = string.Equals(_navSelectionStyle, NavSelectionStyleUnderline, StringComparison.OrdinalIgnoreCase);
            bool isGlowStyle = string.Equals(_navSelectionStyle, NavSelectionStyleGlow, StringComparison.OrdinalIgnoreCase);
            // Glow falls in here: it is a Letters variant that only changes the letter brush and
            // adds an effect.
            bool isLettersStyle = !isGradientStyle && !isUnderlineStyle;
            // Glow colours selected letters with the accent, plain Letters with the shaded grey.
            var selectedLetterBrush = isGlowStyle
                ? (IBrush)new SolidColorBrush(accent)
                : new SolidColorBrush(ShadedLetterColor);

            // Home / Patch & News
            _isHomeSelected = page == NavigationPage.PatchAndNews;

            // Indicators are used only by Gradient and Underline; in Letters styles they stay at
            // opacity 0.
            if (TopButton_HomeIndicator != null)
            {
                if (!isLettersStyle)
                {
                    ConfigureSelectionIndicator(TopButton_HomeIndicator,
                        (Control?)TopButton_HomeRoot ?? TopButton_HomeIndicator, accent);
                }

                // Opacity changes animate only where a transition is set up, as on the panel
                // indicators.
                TopButton_HomeIndicator.Opacity =
                    !isLettersStyle && _isHomeSelected
                        ? 1
                        : 0;
            }

            // Keep Home's cursor + background in sync with the new selection state.
            UpdateHomeCursor();
            // Clears any hover background left on the icon-only Home border once it becomes
            // selected.
            if (_homeIconOnlyBorder != null && _isHomeSelected)
            {
                // When the Home item is rendered as a bare icon, clear the hover background
                // while it is selected.
                _homeIconOnlyBorder.Background = Brushes.Transparent;
            }

            // Toggle the "nav-selected" class on the Home text element.
            if (TopButton_HomeText != null)
            {
                if (_isHomeSelected)
                {
                    if (!TopButton_HomeText.Classes.Contains("nav-selected"))
                        TopButton_HomeText.Classes.Add("nav-selected");
                }
                else
                {
                    TopButton_HomeText.Classes.Remove("nav-selected");
                }

                // For Letters style, set foreground directly
                if (isLettersStyle && _isHomeSelected)
                {
                    // Letters styles colour the text directly; other styles rely on the indicator
                    // and the nav-selected class.
                    TopButton_HomeText.Foreground = selectedLetterBrush;
                    TopButton_HomeText.Effect = isGlowStyle ? CreateSelectionGlowEffect(accent) : null;
                }
                else
                {
                    // Clear the direct local foreground so styles resume control
                    TopButton_HomeText.ClearValue(TextBlock.ForegroundProperty);
                    TopButton_HomeText.Effect = null;
                }
            }

            // Sync the Home icon with the text.
            if (TopButton_HomeIcon != null)
            {
                // Home icon is white unless a Letters style marks it selected, in which case it
                // matches the text.
                TopButton_HomeIcon.Foreground = (isLettersStyle && _isHomeSelected) ? selectedLetterBrush : Brushes.White;
            }

            // WebView panel items
            foreach (var item in _webViewNavItems)
            {
                // A panel item is selected only on the WebView page and only when its URL matches
                // the active panel URL, so Window panels never show selected.
                bool selected = page == NavigationPage.WebView &&
                                string.Equals(item.PanelUrl, _activeWebViewPanelUrl, StringComparison.OrdinalIgnoreCase);
                item.IsSelected = selected;

                if (!isLettersStyle)
                {
                    ConfigureSelectionIndicator(item.Indicator, item.Root, accent);
                }

                item.Indicator.Opacity = !isLettersStyle && selected ? 1 : 0;
                // Selected items get an arrow cursor since clicking them again does not reload.
                item.Root.Cursor = new Cursor(selected ? StandardCursorType.Arrow : StandardCursorType.Hand);

                if (isLettersStyle && selected)
                {
                    item.Text.Foreground = selectedLetterBrush;
                    item.Text.Effect = isGlowStyle ? CreateSelectionGlowEffect(accent) : null;
                    if (item.Icon != null)
                        item.Icon.Foreground = selectedLetterBrush;
                }
                else
                {
                    // Unselected items, and all items in indicator styles, go back to their
                    // configured colour with no glow.
                    item.Text.Foreground = item.BaseForeground;
                    item.Text.Effect = null;
                    if (item.Icon != null)
                        item.Icon.Foreground = item.BaseForeground;
                }
            }

            // Downloads selection is refreshed last, reusing the same style rules.
            _isDownloadsSelected = page == NavigationPage.Downloads;
            ApplyDownloadsButtonVisualStyle();
        }

        /// <summary>
        /// Configures a selection indicator border to either a filled highlight behind the item
        /// or an underline below the item, depending on the selected style.
        /// </summary>
        private void ConfigureSelectionIndicator(Border indicator, Control itemRoot, Color accent)
        {
            // Underline draws a 3px accent bar with a soft shadow just below the item; any other
            // indicator style draws a gradient highlight reaching the bar's bottom.
            if (string.Equals(_navSelectionStyle, NavSelectionStyleUnderline, StringComparison.OrdinalIgnoreCase))
            {
                indicator.Height = 3;
                indicator.Margin = new Thickness(0, 0, 0, -9);
                indicator.HorizontalAlignment = HorizontalAlignment.Stretch;
                indicator.VerticalAlignment = VerticalAlignment.Bottom;
                indicator.CornerRadius = new CornerRadius(1.5);
                indicator.Background = new SolidColorBrush(accent);
                indicator.BoxShadow = new BoxShadows(new BoxShadow
                {
                    Blur = 10,
                    Color = Color.FromArgb(0x80, accent.R, accent.G, accent.B)
                });
            }
            else
            {
                // Height stretches to match the container
                indicator.Height = double.NaN;
                // Extend past the item root so the highlight reaches down to the bottom of the bar.
                indicator.Margin = new Thickness(-14, -6, -14, -GetGapToBarBottom(itemRoot));
                indicator.HorizontalAlignment = HorizontalAlignment.Stretch;
                indicator.VerticalAlignment = VerticalAlignment.Stretch;
                indicator.CornerRadius = new CornerRadius(6, 6, 0, 0);
                indicator.Background = CreateSelectionHighlightBrush();
                indicator.BoxShadow = new BoxShadows();
            }
        }

        // Reads the live DockPanel height from the visual tree to compute the distance from
        // the item root's bottom edge to the DockPanel's bottom, so the indicator always
        // reaches the bar's bottom regardless of the current resolution.
        private double GetGapToBarBottom(Control itemRoot)
        {
            // Falls back to 16, the default bottom margin of a new indicator, when the bar or item
            // has not been laid out.
            var dockPanel = Topside;
            if (dockPanel == null || dockPanel.Bounds.Height <= 0 || itemRoot.Bounds.Height <= 0)
                return 16;

            // Converts the item's bottom edge into bar coordinates; a null result means the two
            // are not in the same visual tree.
            var rootBottomInDockPanel = itemRoot.TranslatePoint(
                new Point(0, itemRoot.Bounds.Height), dockPanel);
            if (!rootBottomInDockPanel.HasValue)
                return 16;

            // Example: bar height 60 and item bottom at 44 gives 16; an item reaching past the
            // bar's bottom clamps to 0.
            double gap = dockPanel.Bounds.Height - rootBottomInDockPanel.Value.Y;
            return gap > 0 ? gap : 0;
        }

        /// <summary>
        /// Zero offset makes the shadow a centred halo around the text in the accent colour.
        /// </summary>
        private static DropShadowEffect CreateSelectionGlowEffect(Color accent)
        {
            return new DropShadowEffect
            {
                BlurRadius = 12,
                Color = accent,
                Opacity = 0.8,
                OffsetX = 0,
                OffsetY = 0
            };
        }

        /// <summary>
        /// Colours the Downloads button for the current style: Gradient and Underline change its
        /// background or border when selected, while Letters styles only change the icon.
        /// </summary>
        private void ApplyDownloadsButtonVisualStyle()
        {
            if (DownloadsButton == null) return;

            var accent = GetSelectionAccentColor();
            bool isGradientStyle = string.Equals(_navSelectionStyle, NavSelectionStyleGradient, StringComparison.OrdinalIgnoreCase);
            bool isUnderlineStyle = string.Equals(_navSelectionStyle, NavSelectionStyleUnderline, StringComparison.OrdinalIgnoreCase);
            bool isGlowStyle = string.Equals(_navSelectionStyle, NavSelectionStyleGlow, StringComparison.OrdinalIgnoreCase);

            // Icon foreground mirrors the text-link style selection
            if (DownloadsButtonIcon != null)
            {
                // Unselected or Gradient: white icon; Glow or Underline: accent icon; plain
                // Letters or an unknown style: shaded grey.
                if (!_isDownloadsSelected || isGradientStyle)
                    DownloadsButtonIcon.Foreground = Brushes.White;
                else if (isGlowStyle || isUnderlineStyle)
                    DownloadsButtonIcon.Foreground = new SolidColorBrush(accent);
                else
                    DownloadsButtonIcon.Foreground = new SolidColorBrush(ShadedLetterColor);
            }

            // Background
            if (_isDownloadsSelected)
            {
                // Gradient selection replaces the background with the highlight gradient and
                // returns before the regular background is applied.
                if (isGradientStyle)
                {
                    DownloadsButton.Background = CreateSelectionHighlightBrush();
                    DownloadsButton.BorderBrush = new SolidColorBrush(Color.FromArgb(0x60, accent.R, accent.G, accent.B));
                    return;
                }

                if (isUnderlineStyle)
                {
                    ApplyDownloadsButtonBackground();
                    DownloadsButton.BorderBrush = new SolidColorBrush(Color.FromArgb(0xB0, accent.R, accent.G, accent.B));
                    return;
                }
            }

            // Unselected, and Letters styles even when selected, use the configured background.
            ApplyDownloadsButtonBackground();
        }

        private void ApplyDownloadsButtonBackground()
        {
            if (DownloadsButton == null) return;

            // Theme uses the theme colour at alpha 0x40 for fill and 0x50 for border; "None" is
            // transparent; any other value, including "Glass", gets the glass brushes.
            switch (_downloadsButtonBackgroundStyle)
            {
                case "Theme":
                    var theme = PanelThemeConfig.ThemePrimaryColor;
                    DownloadsButton.Background = new SolidColorBrush(Color.FromArgb(0x40, theme.R, theme.G, theme.B));
                    DownloadsButton.BorderBrush = new SolidColorBrush(Color.FromArgb(0x50, theme.R, theme.G, theme.B));
                    break;
                case "None":
                    DownloadsButton.Background = Brushes.Transparent;
                    DownloadsButton.BorderBrush = Brushes.Transparent;
                    break;
                default: // "Glass"
                    DownloadsButton.Background = new SolidColorBrush(Color.Parse("#20FFFFFF"));
                    DownloadsButton.BorderBrush = new SolidColorBrush(Color.Parse("#30FFFFFF"));
                    break;
            }
        }

        /// <summary>
        /// Vertical gradient from accent at alpha 0x3C at the bottom to fully transparent at the
        /// top, so the highlight fades upward from the bar edge.
        /// </summary>
        private static LinearGradientBrush CreateSelectionHighlightBrush()
        {
            var accent = GetSelectionAccentColor();
            return new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0.5, 1, RelativeUnit.Relative),
                EndPoint = new RelativePoint(0.5, 0, RelativeUnit.Relative),
                GradientStops =
                {
                    new GradientStop(Color.FromArgb(0x3C, accent.R, accent.G, accent.B), 0),
                    new GradientStop(Color.FromArgb(0x00, accent.R, accent.G, accent.B), 1)
                }
            };
        }

        /// <summary>
        /// Returns the theme primary colour, or white when it is grey; example: (128,128,128) gives
        /// white, while (200,120,40) is returned as is.
        /// </summary>
        private static Color GetSelectionAccentColor()
        {
            // Use the configured panel theme for consistent branding.
            var accent = PanelThemeConfig.ThemePrimaryColor;

            // Keep selection states neutral whenever theme primary is grayscale.
            if (accent.R == accent.G && accent.G == accent.B)
                return Colors.White;

            return accent;
        }

        // ===== OFFLINE INDICATOR =====

        private async void OfflineStatusIndicator_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Refreshes offline status when the service is registered, then opens the Diagnostics
            // window; being async void, all errors must be caught here.
            try
            {
                AnalyticsService.TrackUiClick("action-launcher", "offline-status", "Refresh Offline Status (Top Nav)");
                var offlineService = GameLauncher.App.ServiceProvider?.GetService(typeof(IOfflineModeService)) as IOfflineModeService;
                if (offlineService != null)
                {
                    // The refresh is awaited first, so the Diagnostics window opens after the
                    // status update.
                    await offlineService.RefreshStatusAsync();
                    GameLauncher.App.LogErrorToFile("[TopNavigationControl] Offline status refreshed by user click");
                }

                // Open the Diagnostics window so the user can see why the launcher is offline.
                var lifetime = Avalonia.Application.Current?.ApplicationLifetime
                               as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
                // Diagnostics still opens when the offline service is not registered.
                if (lifetime?.MainWindow is MainWindow mainWindow)
                {
                    mainWindow.OpenDiagnosticsWindow();
                }
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"[TopNavigationControl] Error refreshing offline status: {ex.Message}");
            }
        }

        // ===== UPDATE BADGE LOGIC =====

        private void OnUpdateServicePropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Service events may arrive on any thread, so the badge update is posted to the UI
            // thread.
            Avalonia.Threading.Dispatcher.UIThread.Post(UpdateLogoUpdateBadge);
        }

        private void UpdateLogoUpdateBadge()
        {
            if (LogoUpdateBadge == null)
                return;

            // The badge shows for any update state that needs attention: available, ready to
            // install, downloading or failed; no service means hidden.
            bool shouldShow = _updateService != null && (
                _updateService.IsUpdateAvailable ||
                _updateService.IsUpdateReadyToInstall ||
                _updateService.IsDownloading ||
                _updateService.HasUpdateError);

            LogoUpdateBadge.IsVisible = shouldShow;
        }

        /// <summary>
        /// Applies Downloads button options on the UI thread: stores the modes, repaints, sets
        /// visibility, then moves the button between the left panel and the top bar if needed.
        /// </summary>
        public void ApplyDownloadsButtonSettings(string position, string background, string visibility)
        {
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                if (DownloadsButton == null)
                    return;

                // Stored before the repaint so ApplyDownloadsButtonVisualStyle picks up the new
                // background mode.
                _downloadsButtonVisibilityMode = visibility;
                _downloadsButtonBackgroundStyle = background;
                ApplyDownloadsButtonVisualStyle();

                // Resolve visibility
                if (string.Equals(visibility, "ActiveOnly", StringComparison.OrdinalIgnoreCase))
                {
                    // In ActiveOnly mode visibility follows the current badge, so the button
                    // appears only while a download is active.
                    DownloadsButton.IsVisible = DownloadBadge?.IsVisible ?? false;
                }
                else
                {
                    DownloadsButton.IsVisible = true;
                }

                // Resolve position — remove from current parent and re-add
                var currentParent = DownloadsButton.Parent as Panel;
                if (currentParent == null)
                    return;

                // Only "Right" (any case) means right; every other value is treated as left.
                bool wantRight = string.Equals(position, "Right", StringComparison.OrdinalIgnoreCase);
                bool isLeft = currentParent == LeftNavigationPanel;

                if (wantRight && isLeft)
                {
                    // Move from left to right (next to SocialMediaLinks in Topside)
                    LeftNavigationPanel!.Children.Remove(DownloadsButton);
                    // Right-side placement docks to the right of the DockPanel, and its margin
                    // flips to the left side's inverse spacing.
                    DownloadsButton.Margin = new Thickness(0, 0, 12, 0);

                    // Set DockPanel docking mode in Topside
                    DockPanel.SetDock(DownloadsButton, Dock.Right);

                    // Insert next to SocialMediaLinks
                    var topside = this.FindControl<DockPanel>("Topside");
                    if (topside != null && SocialMediaLinks != null)
                    {
                        // DockPanel lays out in child order, so inserting right after
                        // SocialMediaLinks fixes the button's place among right-docked items.
                        var socialIndex = topside.Children.IndexOf(SocialMediaLinks);
                        if (socialIndex >= 0)
                            topside.Children.Insert(socialIndex + 1, DownloadsButton);
                        else
                            topside.Children.Add(DownloadsButton);
                    }
                }
                else if (!wantRight && !isLeft)
                {
                    // Move from Topside back to LeftNavigationPanel
                    currentParent.Children.Remove(DownloadsButton);
                    // When the button is already on the requested side, neither branch runs and
                    // only visibility and colours change.
                    DownloadsButton.Margin = new Thickness(12, 0, 0, 0);

                    // Insert before CompactUpdateButton in LeftNavigationPanel
                    var updateIndex = LeftNavigationPanel!.Children.IndexOf(CompactUpdateButton!);
                    // Placed before CompactUpdateButton when it is present, otherwise appended at
                    // the end of the left panel.
                    if (updateIndex >= 0)
                        LeftNavigationPanel.Children.Insert(updateIndex, DownloadsButton);
                    else
                        LeftNavigationPanel.Children.Add(DownloadsButton);
                }

                Console.WriteLine($"[TopNavigationControl] Applied DownloadsButton settings - Position: {position}, Background: {background}, Visibility: {visibility}");
            });
        }

        /// <summary>
        /// Shows the news alert in the bar for location "NavBar" or "Both" (any case), applies its
        /// background and animation, and keeps it before the Downloads button when it sits on the
        /// left.
        /// </summary>
        public void ApplyAlertDisplaySettings(string location, string navBarPosition, string background, string animation)
        {
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                if (NavBarNewsAlert == null)
                    return;

                // Any other location hides the alert and skips the styling and placement steps.
                bool showInNavBar = string.Equals(location, "NavBar", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(location, "Both", StringComparison.OrdinalIgnoreCase);

                NavBarNewsAlert.IsVisible = showInNavBar;

                if (!showInNavBar)
                    return;

                // Apply background and animation settings
                NavBarNewsAlert.ApplyBackground(background);
                NavBarNewsAlert.ApplyAnimation(animation);

                // Move before DownloadsButton in LeftNavigationPanel when placed on the left
                var currentParent = NavBarNewsAlert.Parent as Panel;
                if (currentParent == null)
                    return;

                // Repositioning happens only when the alert is already in the left panel and Left
                // is requested; other combinations leave it where it is.
                bool wantLeft = string.Equals(navBarPosition, "Left", StringComparison.OrdinalIgnoreCase);
                bool isLeft = currentParent == LeftNavigationPanel;

                if (wantLeft && isLeft)
                {
                    LeftNavigationPanel!.Children.Remove(NavBarNewsAlert);
                    // Insert before DownloadsButton in LeftNavigationPanel
                    var downloadsIndex = LeftNavigationPanel.Children.IndexOf(DownloadsButton!);
                    if (downloadsIndex >= 0)
                        LeftNavigationPanel.Children.Insert(downloadsIndex, NavBarNewsAlert);
                    else
                        LeftNavigationPanel.Children.Add(NavBarNewsAlert);
                }

                Console.WriteLine($"[TopNavigationControl] Applied AlertDisplay settings - Location: {location}, NavBarPosition: {navBarPosition}, Background: {background}");
            });
        }

        /// <summary>
        /// Unhooks the update service and navigation events so a detached control is not repainted,
        /// then unregisters from localization.
        /// </summary>
        protected override void OnDetachedFromLogicalTree(LogicalTreeAttachmentEventArgs e)
        {
            if (_updateService != null)
            {
                _updateService.PropertyChanged -= OnUpdateServicePropertyChanged;
            }

            if (_pageChangedSubscribed)
            {
                try
                {
                    // NavigationService.Instance can throw during shutdown, which is caught so
                    // detach still completes.
                    NavigationService.Instance.PageChanged -= OnNavigationPageChanged;
                }
                catch (InvalidOperationException)
                {
                    // NavigationService may be reset; ignore during shutdown.
                }
                // Reset so a later SetMainWindow on a reattached control subscribes again.
                _pageChangedSubscribed = false;
            }

            base.OnDetachedFromLogicalTree(e);
            // Unregistered after the base call; localization updates stop reaching this control
            // once it is detached.
            LocalizationManager.Unregister(this);
        }
    }
}
