/*
 * Drives the logo dropdown menu. At construction it binds a view model as DataContext, applies
 * localized labels and, when the running App exposes a self-update service, listens to that
 * service's property changes to keep the update entry current. UpdateVisibility reads a launcher
 * configuration service and turns each link's enable flag and URL into a view-model visibility
 * flag. It then derives the group and separator flags from those item flags. RefreshLocalization
 * and RefreshLogoutVisibility reapply labels or logout state later. Click handlers close the menu,
 * then open a URL, open the settings view, or run whichever update step the service state calls
 * for.
 */
using System;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Microsoft.Extensions.DependencyInjection;
using GameLauncher.Localization;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.ViewModels.Navigation;
using GameLauncher.Services.Configuration;
using GameLauncher.Services.Session;
using GameLauncher.Services.Update;
using GameLauncher.Services.Analytics;
using AvaloniaBrireTro.Helpers;

namespace GameLauncher.Views.Navigation;
using App = global::GameLauncher.App;

public partial class LogoDropdownMenuControl : Avalonia.Controls.UserControl, ILocalizable
{
    /// <summary>
    /// Created once in the constructor and set as DataContext. Every visibility, label and icon
    /// change in this control goes through it, so the XAML bindings pick the values up.
    /// </summary>
    private readonly LogoDropdownMenuViewModel _viewModel;
    /// <summary>
    /// Set only when the running App exposes a self-update service at construction. Otherwise it
    /// stays null and the control never subscribes to update state changes.
    /// </summary>
    private LauncherSelfUpdateService? _updateService;
    private string? _customUpdateColor = null;

    /// <summary>
    /// Order matters here. InitializeComponent must run before LoadDefaultIconImage, which writes
    /// to the DefaultIconImage control created from XAML. The view model must exist before
    /// RefreshLocalization, which pushes labels into it.
    /// </summary>
    public LogoDropdownMenuControl()
    {
        InitializeComponent();
        LocalizationManager.Register(this);
        LoadDefaultIconImage();
        _viewModel = new LogoDropdownMenuViewModel();
        DataContext = _viewModel;
        RefreshLocalization();
        
        // The update service is read from the App instance, not from the service provider. If it
        // is absent, no PropertyChanged subscription is made.
        if (Avalonia.Application.Current is App app && app.LauncherSelfUpdateService != null)
        {
            _updateService = app.LauncherSelfUpdateService;
            _updateService.PropertyChanged += OnUpdateServicePropertyChanged;
            // Applied once right away so the update item reflects the service's current state
            // instead of waiting for the first PropertyChanged event.
            UpdateLauncherUpdateUIState();
        }
    }

    /// <summary>
    /// Loads the bundled default icon into the DefaultIconImage control. A failed resource load is
    /// only written to the console, leaving the image empty rather than aborting construction.
    /// </summary>
    private void LoadDefaultIconImage()
    {
        try
        {
            var defaultIcon = ImageHelper.LoadFromResource("/Assets/Images/Examples/example_icon_game_launcher.png");
            if (DefaultIconImage != null)
            {
                DefaultIconImage.Source = defaultIcon;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Failed to load default icon image: {ex.Message}");
        }
    }

    /// <summary>
    /// Resolved again on every access. It returns the main window's instance when the desktop
    /// lifetime's MainWindow is a MainWindow, otherwise the one registered in App.ServiceProvider,
    /// and null when neither is available. Because nothing is cached, the click handlers use
    /// whichever instance is current at click time.
    /// </summary>
    private ILauncherConfigurationService? LauncherConfigService
    {
        get
        {
            if (Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop &&
                desktop.MainWindow is MainWindow mainWindow)
            {
                return mainWindow.LauncherConfigService;
            }
            return App.ServiceProvider?.GetService<ILauncherConfigurationService>();
        }
    }

    /// <summary>
    /// Updates menu item visibility based on manifest config values
    /// </summary>
    public void UpdateVisibility(ILauncherConfigurationService? configService = null)
    {
        // A service passed in by the caller takes precedence over the property lookup. With
        // neither, the method logs and returns, leaving every flag at its previous value.
        var config = configService ?? LauncherConfigService;
        if (config == null) 
        {
            Console.WriteLine("[LogoDropdownMenu] UpdateVisibility - LauncherConfigService is null");
            return;
        }

        Console.WriteLine($"[LogoDropdownMenu] UpdateVisibility started");
        Console.WriteLine($"[LogoDropdownMenu] MyAccount - Enable: {config.EnableMyAccountUrl}, URL: '{config.MyAccountUrl}'");
        Console.WriteLine($"[LogoDropdownMenu] Support - Enable: {config.EnableSupportUrl}, URL: '{config.SupportUrl}'");
        Console.WriteLine($"[LogoDropdownMenu] Forums - Enable: {config.EnableForumsUrl}, URL: '{config.ForumsUrl}'");
        Console.WriteLine($"[LogoDropdownMenu] Website - Enable: {config.EnableWebsiteUrl}, URL: '{config.WebpageUrl}'");
        Console.WriteLine($"[LogoDropdownMenu] ReportBug - Enable: {config.EnableReportBugUrl}, URL: '{config.ReportBugUrl}'");
        Console.WriteLine($"[LogoDropdownMenu] PatchNotes - Enable: {config.EnablePatchNotesUrl}, URL: '{config.PatchNotesUrl}'");
        Console.WriteLine($"[LogoDropdownMenu] PrivacyPolicy - Enable: {config.EnablePrivacyPolicyUrl}, URL: '{config.PrivacyPolicyUrl}'");
        Console.WriteLine($"[LogoDropdownMenu] TermsOfService - Enable: {config.EnableTermsOfServiceUrl}, URL: '{config.TermsOfServiceUrl}'");
        Console.WriteLine($"[LogoDropdownMenu] Discord - Enable: {config.EnableDiscordUrl}, URL: '{config.DiscordUrl}'");
        Console.WriteLine($"[LogoDropdownMenu] X - Enable: {config.EnableXUrl}, URL: '{config.XUrl}'");
        Console.WriteLine($"[LogoDropdownMenu] Instagram - Enable: {config.EnableInstagramUrl}, URL: '{config.InstagramUrl}'");
        Console.WriteLine($"[LogoDropdownMenu] Facebook - Enable: {config.EnableFacebookUrl}, URL: '{config.FacebookUrl}'");
        Console.WriteLine($"[LogoDropdownMenu] YouTube - Enable: {config.EnableYouTubeUrl}, URL: '{config.YouTubeUrl}'");
        Console.WriteLine($"[LogoDropdownMenu] Twitch - Enable: {config.EnableTwitchUrl}, URL: '{config.TwitchUrl}'");
        Console.WriteLine($"[LogoDropdownMenu] TikTok - Enable: {config.EnableTikTokUrl}, URL: '{config.TikTokUrl}'");
        Console.WriteLine($"[LogoDropdownMenu] Threads - Enable: {config.EnableThreadsUrl}, URL: '{config.ThreadsUrl}'");
        Console.WriteLine($"[LogoDropdownMenu] Bluesky - Enable: {config.EnableBlueskyUrl}, URL: '{config.BlueskyUrl}'");

        // Main menu items
        _viewModel.IsAccountVisible = config.EnableMyAccountUrl && !string.IsNullOrWhiteSpace(config.MyAccountUrl);
        // Each item uses the same rule: its enable flag must be true and its URL must contain a
        // non-whitespace character. For example, EnableSupportUrl true with SupportUrl of three
        // spaces gives false, so an enabled entry with a blank address stays hidden.
        _viewModel.IsSupportVisible = config.EnableSupportUrl && !string.IsNullOrWhiteSpace(config.SupportUrl);
        _viewModel.IsWebsiteVisible = config.EnableWebsiteUrl && !string.IsNullOrWhiteSpace(config.WebpageUrl);

        _viewModel.IsForumsVisible = config.EnableForumsUrl && !string.IsNullOrWhiteSpace(config.ForumsUrl);
        _viewModel.IsReportBugVisible = config.EnableReportBugUrl && !string.IsNullOrWhiteSpace(config.ReportBugUrl);

        // Info group
        _viewModel.IsPatchNotesVisible = config.EnablePatchNotesUrl && !string.IsNullOrWhiteSpace(config.PatchNotesUrl);
        _viewModel.IsPrivacyPolicyVisible = config.EnablePrivacyPolicyUrl && !string.IsNullOrWhiteSpace(config.PrivacyPolicyUrl);
        _viewModel.IsTermsOfServiceVisible = config.EnableTermsOfServiceUrl && !string.IsNullOrWhiteSpace(config.TermsOfServiceUrl);

        // Social Media group
        _viewModel.IsDiscordVisible = config.EnableDiscordUrl && !string.IsNullOrWhiteSpace(config.DiscordUrl);
        _viewModel.IsXVisible = config.EnableXUrl && !string.IsNullOrWhiteSpace(config.XUrl);
        _viewModel.IsInstagramVisible = config.EnableInstagramUrl && !string.IsNullOrWhiteSpace(config.InstagramUrl);
        _viewModel.IsFacebookVisible = config.EnableFacebookUrl && !string.IsNullOrWhiteSpace(config.FacebookUrl);
        _viewModel.IsYouTubeVisible = config.EnableYouTubeUrl && !string.IsNullOrWhiteSpace(config.YouTubeUrl);
        _viewModel.IsTwitchVisible = config.EnableTwitchUrl && !string.IsNullOrWhiteSpace(config.TwitchUrl);
        _viewModel.IsTikTokVisible = config.EnableTikTokUrl && !string.IsNullOrWhiteSpace(config.TikTokUrl);
        _viewModel.IsPatreonVisible = config.EnablePatreonUrl && !string.IsNullOrWhiteSpace(config.PatreonUrl);
        _viewModel.IsKickstarterVisible = config.EnableKickstarterUrl && !string.IsNullOrWhiteSpace(config.KickstarterUrl);
        
        // Custom Link with text and icon
        _viewModel.IsCustomLinkVisible = config.EnableCustomLinkUrl && !string.IsNullOrWhiteSpace(config.CustomLinkUrl);
        // The ?? fallback replaces only a null text. An empty string from the config is kept and
        // shows as an empty label. The icon value passes through ResolveIconValue before reaching
        // the view model.
        _viewModel.CustomLinkText = config.CustomLinkText ?? "Custom Link";
        _viewModel.CustomLinkIcon = ResolveIconValue(config.CustomLinkIcon);
        
        // Custom links 2 to 5 repeat the same three steps (visibility, text with its own fallback
        // label, resolved icon).
        _viewModel.IsCustomLink2Visible = config.EnableCustomLink2Url && !string.IsNullOrWhiteSpace(config.CustomLink2Url);
        _viewModel.CustomLink2Text = config.CustomLink2Text ?? "Custom Link 2";
        _viewModel.CustomLink2Icon = ResolveIconValue(config.CustomLink2Icon);
        
        _viewModel.IsCustomLink3Visible = config.EnableCustomLink3Url && !string.IsNullOrWhiteSpace(config.CustomLink3Url);
        _viewModel.CustomLink3Text = config.CustomLink3Text ?? "Custom Link 3";
        _viewModel.CustomLink3Icon = ResolveIconValue(config.CustomLink3Icon);
        
        _viewModel.IsCustomLink4Visible = config.EnableCustomLink4Url && !string.IsNullOrWhiteSpace(config.CustomLink4Url);
        _viewModel.CustomLink4Text = config.CustomLink4Text ?? "Custom Link 4";
        _viewModel.CustomLink4Icon = ResolveIconValue(config.CustomLink4Icon);
        
        _viewModel.IsCustomLink5Visible = config.EnableCustomLink5Url && !string.IsNullOrWhiteSpace(config.CustomLink5Url);
        _viewModel.CustomLink5Text = config.CustomLink5Text ?? "Custom Link 5";
        _viewModel.CustomLink5Icon = ResolveIconValue(config.CustomLink5Icon);
        // Reddit, Telegram, Threads and Bluesky are counted in IsSocialMediaVisible below, so they
        // belong to the social media group.
        _viewModel.IsRedditVisible = config.EnableRedditUrl && !string.IsNullOrWhiteSpace(config.RedditUrl);
        _viewModel.IsTelegramVisible = config.EnableTelegramUrl && !string.IsNullOrWhiteSpace(config.TelegramUrl);
        _viewModel.IsThreadsVisible = config.EnableThreadsUrl && !string.IsNullOrWhiteSpace(config.ThreadsUrl);
        _viewModel.IsBlueskyVisible = config.EnableBlueskyUrl && !string.IsNullOrWhiteSpace(config.BlueskyUrl);

        // Update group separator visibility based on actual item visibility
        _viewModel.IsSocialMediaVisible = 
            _viewModel.IsDiscordVisible || _viewModel.IsXVisible || _viewModel.IsInstagramVisible ||
            _viewModel.IsFacebookVisible || _viewModel.IsYouTubeVisible || _viewModel.IsTwitchVisible ||
            _viewModel.IsTikTokVisible || _viewModel.IsPatreonVisible || _viewModel.IsKickstarterVisible ||
            _viewModel.IsCustomLinkVisible || _viewModel.IsCustomLink2Visible || _viewModel.IsCustomLink3Visible ||
            _viewModel.IsCustomLink4Visible || _viewModel.IsCustomLink5Visible || _viewModel.IsRedditVisible ||
            _viewModel.IsTelegramVisible || _viewModel.IsThreadsVisible || _viewModel.IsBlueskyVisible;
            
        // Update separator visibility based on which groups will be rendered
        _viewModel.IsSeparatorAfterSettingsVisible = _viewModel.IsAccountVisible || _viewModel.IsSupportVisible || _viewModel.IsForumsVisible;
        // True only when both the account group and the website/info group have a visible item, so
        // this separator never sits next to an empty group. Example: with only Support and
        // PatchNotes enabled this is true; with only Support it is false. ReportBug takes part in
        // no separator flag.
        _viewModel.IsSeparatorAfterAccountGroupVisible = (_viewModel.IsAccountVisible || _viewModel.IsSupportVisible || _viewModel.IsForumsVisible) &&
                                                        (_viewModel.IsWebsiteVisible || 
                                                         _viewModel.IsPatchNotesVisible || _viewModel.IsPrivacyPolicyVisible || _viewModel.IsTermsOfServiceVisible);
        // Depends only on the website/info group, whatever the account group shows.
        _viewModel.IsSeparatorAfterWebsiteGroupVisible = _viewModel.IsWebsiteVisible || 
                                                        _viewModel.IsPatchNotesVisible || _viewModel.IsPrivacyPolicyVisible || _viewModel.IsTermsOfServiceVisible;
        // Mirrors the social media group flag, so the separator and the group appear and disappear
        // together.
        _viewModel.IsSeparatorBeforeSocialMediaVisible = _viewModel.IsSocialMediaVisible;
        
        // Update watermark visibility based on manifest config
        _viewModel.IsSettingsDropdownWatermarksVisible = config.ShowSettingsDropdownWatermarks;
        Console.WriteLine($"[LogoDropdownMenu] SettingsDropdownWatermark Visible: {_viewModel.IsSettingsDropdownWatermarksVisible}");

        // Logout menu item - only show if login system is enabled AND user has active session
        bool loginSystemEnabled = LauncherManifestFunctions.IsLoginSystemEnabled;
        // If the provider or the session service is missing, the ?? turns the null into false and
        // logout stays hidden.
        bool hasActiveSession = App.ServiceProvider?.GetService<IUserSessionService>()?.IsAuthenticated ?? false;
        _viewModel.IsLogoutVisible = loginSystemEnabled && hasActiveSession;
        
        // Update separator before logout button visibility
        _viewModel.IsSeparatorBeforeLogoutVisible = _viewModel.IsLogoutVisible;

        Console.WriteLine($"[LogoDropdownMenu] Logout Visibility - LoginSystemEnabled: {loginSystemEnabled}, HasActiveSession: {hasActiveSession}, IsLogoutVisible: {_viewModel.IsLogoutVisible}");

        Console.WriteLine($"[LogoDropdownMenu] Visibility Results - Account: {_viewModel.IsAccountVisible}, Support: {_viewModel.IsSupportVisible}, Website: {_viewModel.IsWebsiteVisible}, Forums: {_viewModel.IsForumsVisible}");
        Console.WriteLine($"[LogoDropdownMenu] Visibility Results - ReportBug: {_viewModel.IsReportBugVisible}, PatchNotes: {_viewModel.IsPatchNotesVisible}, PrivacyPolicy: {_viewModel.IsPrivacyPolicyVisible}, TermsOfService: {_viewModel.IsTermsOfServiceVisible}");
        Console.WriteLine($"[LogoDropdownMenu] Social Media Visibility - Discord: {_viewModel.IsDiscordVisible}, X: {_viewModel.IsXVisible}, Instagram: {_viewModel.IsInstagramVisible}, Facebook: {_viewModel.IsFacebookVisible}, YouTube: {_viewModel.IsYouTubeVisible}, Twitch: {_viewModel.IsTwitchVisible}, TikTok: {_viewModel.IsTikTokVisible}");
        Console.WriteLine($"[LogoDropdownMenu] Social Media Section Visible: {_viewModel.IsSocialMediaVisible}");
    }

    /// <summary>
    /// Sets the flow direction first, so right-to-left languages mirror the layout. It then passes
    /// fourteen localized strings to the view model by position; their order must match the
    /// parameter order of UpdateLocalization.
    /// </summary>
    public void RefreshLocalization()
    {
        FlowDirection = DesktopLocalization.CurrentFlowDirection;
        _viewModel.UpdateLocalization(
            DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Settings),
            DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Account),
            DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Support),
            DesktopLocalization.Get(DesktopLocalizationID.Desktop_Menu_Forums),
            DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Website),
            DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_PatchNotes),
            DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_PrivacyPolicy),
            DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_TermsOfService),
            DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_ReportBug),
            DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_About),
            DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Logout),
            DesktopLocalization.Get(DesktopLocalizationID.Desktop_Menu_Exit),
            DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_CreatedWith),
            DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_GameLauncherCloud));
        
        // Runs after the labels are refreshed. The first call comes from the constructor, before
        // _updateService has been assigned.
        UpdateLauncherUpdateUIState();
    }

    /// <summary>
    /// Refreshes logout visibility when session state changes
    /// </summary>
    public void RefreshLogoutVisibility()
    {
        // Recomputes only the logout flag and its separator, using the same rule as
        // UpdateVisibility, so a login or logout can be shown without rereading the configuration.
        // The two rules must be kept in step.
        bool loginSystemEnabled = LauncherManifestFunctions.IsLoginSystemEnabled;
        bool hasActiveSession = App.ServiceProvider?.GetService<IUserSessionService>()?.IsAuthenticated ?? false;
        _viewModel.IsLogoutVisible = loginSystemEnabled && hasActiveSession;
        _viewModel.IsSeparatorBeforeLogoutVisible = _viewModel.IsLogoutVisible;
        Console.WriteLine($"[LogoDropdownMenu] RefreshLogoutVisibility - LoginSystemEnabled: {loginSystemEnabled}, HasActiveSession: {hasActiveSession}, IsLogoutVisible: {_viewModel.IsLogoutVisible}");
    }

    private void MenuItem_LauncherSettings_Click(object? sender, RoutedEventArgs e)
    {
        // Track analytics before closing to ensure it completes
        AnalyticsService.TrackUiClick("action-launcher", "open-settings", "Launcher Settings (Menu)");
        // The menu is closed before the settings view is opened.
        CloseMenu();
        OpenLauncherSettings();
    }

    /// <summary>
    /// Because this handler is async void, an exception escaping it would be raised on the UI
    /// synchronization context. The whole update step is therefore wrapped, and failures go to the
    /// log file. The service is read from the App again at click time rather than taken from
    /// _updateService.
    /// </summary>
    private async void MenuItem_LauncherUpdate_Click(object? sender, RoutedEventArgs e)
    {
        // Track analytics before closing to ensure it completes
        AnalyticsService.TrackUiClick("action-launcher", "launcher-update", "Launcher Update (Menu)");
        CloseMenu();
        
        if (Avalonia.Application.Current is App app && app.LauncherSelfUpdateService != null)
        {
            var updateService = app.LauncherSelfUpdateService;
            try
            {
                // Branch order decides the action. A ready update is applied whether or not an
                // error is flagged. Only when nothing is ready to install does an available update
                // start downloading, and only if no download is already running. In any other
                // state the click does nothing beyond closing the menu.
                if (updateService.HasUpdateError && updateService.IsUpdateReadyToInstall)
                {
                    await updateService.ApplyUpdateAsync();
                    return;
                }
                else if (updateService.IsUpdateReadyToInstall)
                {
                    await updateService.ApplyUpdateAsync();
                }
                else if (updateService.IsUpdateAvailable && !updateService.IsDownloading)
                {
                    await updateService.DownloadUpdateAsync();
                }
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"LogoDropdownMenu: Error handling update: {ex.Message}");
            }
        }
    }

    private void MenuItem_Account_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        // The fixed fallback address is used only when the config service or its property is null.
        // A blank configured URL is passed to OpenUrl as it is, though UpdateVisibility hides the
        // item in that case. The remaining link handlers follow this pattern, each with its own
        // identifier and label.
        var url = LauncherConfigService?.MyAccountUrl ?? "https://portal.example/account";
        OpenUrl(url, "menu-account", "Account (Menu)");
    }

    private void MenuItem_Support_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        var url = LauncherConfigService?.SupportUrl ?? "https://portal.example/support";
        OpenUrl(url, "menu-support", "Support (Menu)");
    }

    private void MenuItem_Forums_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        var url = LauncherConfigService?.ForumsUrl ?? "https://portal.example/forums";
        OpenUrl(url, "menu-forums", "Forums (Menu)");
    }

    private void MenuItem_ReportBug_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        var url = LauncherConfigService?.ReportBugUrl ?? "https://portal.example/report-bug";
        OpenUrl(url, "menu-report-bug", "Report Bug (Menu)");
    }

    private void MenuItem_PatchNotes_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        var url = LauncherConfigService?.PatchNotesUrl ?? "https://portal.example/patch-notes";
        OpenUrl(url, "menu-patch-notes", "Patch Notes (Menu)");
    }

    private void MenuItem_Website_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        var url = LauncherConfigService?.WebpageUrl ?? "https://portal.example";
        OpenUrl(url, "menu-website", "Website (Menu)");
    }

    private void MenuItem_PrivacyPolicy_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        var url = LauncherConfigService?.PrivacyPolicyUrl ?? "https://portal.example/privacy";
        OpenUrl(url, "menu-privacy", "Privacy Policy (Menu)");
    }

    private void MenuItem_TermsOfService_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        var url = LauncherConfigService?.TermsOfServiceUrl ?? "https://portal.example/terms";
        OpenUrl(url, "menu-terms", "Terms of Service (Menu)");
    }

    private void MenuItem_About_Click(object? sender, RoutedEventArgs e)
    {
        // Track analytics before closing to ensure it completes
        AnalyticsService.TrackUiClick("action-launcher", "about", "About (Menu)");
        CloseMenu();
        // Opens the settings view with the "About" argument instead of the default used by the
        // settings item.
        OpenLauncherSettings("About");
    }
}
