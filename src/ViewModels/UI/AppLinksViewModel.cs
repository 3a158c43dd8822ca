/*
 * A view model holding the display state for a row of navigation link buttons: whether each link
 * shows, its caption, its icon name, its text brush, and a maximum height that follows the button
 * size. UpdateVisibility fills this state from the current app's URL settings when it has them,
 * and otherwise from the launcher config service. It reaches both through the main window given to
 * SetMainWindow, so that call must come first. RefreshLocalization reloads the translated
 * captions, and three static helpers normalize colour names, icon names and caption length before
 * assignment.
 */
using System;
using Avalonia;
using Avalonia.Media;
using ReactiveUI;
using GameLauncher.Localization;
using GameLauncher.Services.Configuration;

namespace GameLauncher.ViewModels.UI;

/// <summary>
/// Every public property raises change notifications through ReactiveUI, so a bound view redraws
/// when UpdateVisibility or RefreshLocalization reassigns state.
/// </summary>
public class AppLinksViewModel : ReactiveObject
{
    /// <summary>
    /// Stays null until SetMainWindow runs. While it is null, UpdateVisibility finds neither URL
    /// settings nor config and hides every link.
    /// </summary>
    private MainWindow? _mainWindow;

    /// <summary>
    /// These start-up defaults show the first five links and hide the rest. They last only until
    /// UpdateVisibility overwrites every flag from settings, or until the designer run, which skips
    /// that update.
    /// </summary>
    private bool _websiteVisible = true;
    private bool _patchNotesVisible = true;
    private bool _supportVisible = true;
    private bool _myAccountVisible = true;
    private bool _reportBugVisible = true;
    private bool _forumsVisible;
    private bool _privacyPolicyVisible;
    private bool _termsOfServiceVisible;
    private bool _storeVisible;
    private bool _dlcVisible;
    private bool _customExternalLinkVisible;
    private bool _customExternalLink2Visible;
    private bool _customExternalLink3Visible;
    private bool _customExternalLink4Visible;
    private bool _customExternalLink5Visible;
    private bool _useLargeButtons;

    /// <summary>
    /// 128 + 32 + 4 = 164 is used only before UseLargeButtons is first assigned. After any
    /// UpdateVisibility call the setter replaces it with 160 or 156.
    /// </summary>
    private double _linksMaxHeight = 128 + 32 + 4;

    /// <summary>
    /// The eight built-in captions are read from localization once, when the view model is built.
    /// RefreshLocalization reads them again after a language change.
    /// </summary>
    private string _websiteText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Website);
    private string _patchNotesText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_PatchNotes);
    private string _supportText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Support);
    private string _myAccountText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_MyAccount);
    private string _reportBugText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_ReportBug);
    private string _forumsText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Menu_Forums);
    private string _privacyPolicyText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_PrivacyPolicy);
    private string _termsOfServiceText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_TermsOfService);
    /// <summary>
    /// The store and custom captions are fixed literals that RefreshLocalization never touches.
    /// UpdateVisibility replaces a custom caption only when that link is visible and configured
    /// with non-empty text. StoreText is not set anywhere in this class.
    /// </summary>
    private string _storeText = "Store";
    private string _customExternalLinkText = "Custom Link";
    private string _customExternalLink2Text = "Custom Link 2";
    private string _customExternalLink3Text = "Custom Link 3";
    private string _customExternalLink4Text = "Custom Link 4";
    private string _customExternalLink5Text = "Custom Link 5";

    /// <summary>
    /// "fa-link" matches what ResolveIconValue returns for a blank setting, so an unconfigured icon
    /// looks the same before and after an update.
    /// </summary>
    private string _customExternalLinkIcon = "fa-link";
    private string _customExternalLink2Icon = "fa-link";
    private string _customExternalLink3Icon = "fa-link";
    private string _customExternalLink4Icon = "fa-link";
    private string _customExternalLink5Icon = "fa-link";

    /// <summary>
    /// White matches the fallback in ResolveNavigationColor, so a link with no recognized colour
    /// keeps the same look after an update.
    /// </summary>
    private IBrush _websiteForeground = Brushes.White;
    private IBrush _patchNotesForeground = Brushes.White;
    private IBrush _supportForeground = Brushes.White;
    private IBrush _myAccountForeground = Brushes.White;
    private IBrush _reportBugForeground = Brushes.White;
    private IBrush _forumsForeground = Brushes.White;
    private IBrush _privacyPolicyForeground = Brushes.White;
    private IBrush _termsOfServiceForeground = Brushes.White;
    private IBrush _storeForeground = Brushes.White;
    private IBrush _customExternalLinkForeground = Brushes.White;
    private IBrush _customExternalLink2Foreground = Brushes.White;
    private IBrush _customExternalLink3Foreground = Brushes.White;
    private IBrush _customExternalLink4Foreground = Brushes.White;
    private IBrush _customExternalLink5Foreground = Brushes.White;

    /// <summary>
    /// RaiseAndSetIfChanged stores the value and notifies only when it differs from the current
    /// one. Assigning the same flag again from UpdateVisibility therefore causes no redraw.
    /// </summary>
    public bool WebsiteVisible
    {
        get => _websiteVisible;
        set => this.RaiseAndSetIfChanged(ref _websiteVisible, value);
    }

    public bool PatchNotesVisible
    {
        get => _patchNotesVisible;
        set => this.RaiseAndSetIfChanged(ref _patchNotesVisible, value);
    }

    public bool SupportVisible
    {
        get => _supportVisible;
        set => this.RaiseAndSetIfChanged(ref _supportVisible, value);
    }

    public bool MyAccountVisible
    {
        get => _myAccountVisible;
        set => this.RaiseAndSetIfChanged(ref _myAccountVisible, value);
    }

    public bool ReportBugVisible
    {
        get => _reportBugVisible;
        set => this.RaiseAndSetIfChanged(ref _reportBugVisible, value);
    }

    public bool ForumsVisible
    {
        get => _forumsVisible;
        set => this.RaiseAndSetIfChanged(ref _forumsVisible, value);
    }

    public bool PrivacyPolicyVisible
    {
        get => _privacyPolicyVisible;
        set => this.RaiseAndSetIfChanged(ref _privacyPolicyVisible, value);
    }

    public bool TermsOfServiceVisible
    {
        get => _termsOfServiceVisible;
        set => this.RaiseAndSetIfChanged(ref _termsOfServiceVisible, value);
    }

    public bool StoreVisible
    {
        get => _storeVisible;
        set => this.RaiseAndSetIfChanged(ref _storeVisible, value);
    }

    /// <summary>
    /// Only visibility is tracked for this link; this class has no caption or brush property for
    /// it.
    /// </summary>
    public bool DlcVisible
    {
        get => _dlcVisible;
        set => this.RaiseAndSetIfChanged(ref _dlcVisible, value);
    }

    /// <summary>
    /// The five custom link slots share one pattern: visibility, caption, icon and brush, each
    /// filled by UpdateVisibility from its own numbered settings.
    /// </summary>
    public bool CustomExternalLinkVisible
    {
        get => _customExternalLinkVisible;
        set => this.RaiseAndSetIfChanged(ref _customExternalLinkVisible, value);
    }

    public bool CustomExternalLink2Visible
    {
        get => _customExternalLink2Visible;
        set => this.RaiseAndSetIfChanged(ref _customExternalLink2Visible, value);
    }

    public bool CustomExternalLink3Visible
    {
        get => _customExternalLink3Visible;
        set => this.RaiseAndSetIfChanged(ref _customExternalLink3Visible, value);
    }

    public bool CustomExternalLink4Visible
    {
        get => _customExternalLink4Visible;
        set => this.RaiseAndSetIfChanged(ref _customExternalLink4Visible, value);
    }

    public bool CustomExternalLink5Visible
    {
        get => _customExternalLink5Visible;
        set => this.RaiseAndSetIfChanged(ref _customExternalLink5Visible, value);
    }

    public bool UseLargeButtons
    {
        get => _useLargeButtons;
        // The height is assigned even when the flag does not change, so every assignment of
        // UseLargeButtons, including the first false one, moves LinksMaxHeight off its 164 start
        // value.
        set
        {
            this.RaiseAndSetIfChanged(ref _useLargeButtons, value);
            // Large buttons give 160 and normal buttons give 156. For example,
            // EnableLargeLinkButtons = true yields LinksMaxHeight = 160.
            LinksMaxHeight = value ? 160 : 156;
        }
    }

    /// <summary>
    /// Usually written only by the UseLargeButtons setter, but it is public, so a direct write
    /// lasts until UseLargeButtons is assigned again.
    /// </summary>
    public double LinksMaxHeight
    {
        get => _linksMaxHeight;
        set => this.RaiseAndSetIfChanged(ref _linksMaxHeight, value);
    }

    /// <summary>
    /// The built-in captions change only through RefreshLocalization or a direct write; settings
    /// never supply them.
    /// </summary>
    public string WebsiteText
    {
        get => _websiteText;
        set => this.RaiseAndSetIfChanged(ref _websiteText, value);
    }

    public string PatchNotesText
    {
        get => _patchNotesText;
        set => this.RaiseAndSetIfChanged(ref _patchNotesText, value);
    }

    public string SupportText
    {
        get => _supportText;
        set => this.RaiseAndSetIfChanged(ref _supportText, value);
    }

    public string MyAccountText
    {
        get => _myAccountText;
        set => this.RaiseAndSetIfChanged(ref _myAccountText, value);
    }

    public string ReportBugText
    {
        get => _reportBugText;
        set => this.RaiseAndSetIfChanged(ref _reportBugText, value);
    }

    public string ForumsText
    {
        get => _forumsText;
        set => this.RaiseAndSetIfChanged(ref _forumsText, value);
    }

    public string PrivacyPolicyText
    {
        get => _privacyPolicyText;
        set => this.RaiseAndSetIfChanged(ref _privacyPolicyText, value);
    }

    public string TermsOfServiceText
    {
        get => _termsOfServiceText;
        set => this.RaiseAndSetIfChanged(ref _termsOfServiceText, value);
    }

    public string StoreText
    {
        get => _storeText;
        set => this.RaiseAndSetIfChanged(ref _storeText, value);
    }

    /// <summary>
    /// UpdateVisibility writes this caption after TruncateText, so settings text longer than 35
    /// characters arrives shortened with "..." appended.
    /// </summary>
    public string CustomExternalLinkText
    {
        get => _customExternalLinkText;
        set => this.RaiseAndSetIfChanged(ref _customExternalLinkText, value);
    }

    public string CustomExternalLink2Text
    {
        get => _customExternalLink2Text;
        set => this.RaiseAndSetIfChanged(ref _customExternalLink2Text, value);
    }

    public string CustomExternalLink3Text
    {
        get => _customExternalLink3Text;
        set => this.RaiseAndSetIfChanged(ref _customExternalLink3Text, value);
    }

    public string CustomExternalLink4Text
    {
        get => _customExternalLink4Text;
        set => this.RaiseAndSetIfChanged(ref _customExternalLink4Text, value);
    }

    public string CustomExternalLink5Text
    {
        get => _customExternalLink5Text;
        set => this.RaiseAndSetIfChanged(ref _customExternalLink5Text, value);
    }

    /// <summary>
    /// After an update this holds a bare icon name such as "fa-gear". A leading "fas ", "fab " or
    /// "far " style prefix from settings has already been removed.
    /// </summary>
    public string CustomExternalLinkIcon
    {
        get => _customExternalLinkIcon;
        set => this.RaiseAndSetIfChanged(ref _customExternalLinkIcon, value);
    }

    public string CustomExternalLink2Icon
    {
        get => _customExternalLink2Icon;
        set => this.RaiseAndSetIfChanged(ref _customExternalLink2Icon, value);
    }

    public string CustomExternalLink3Icon
    {
        get => _customExternalLink3Icon;
        set => this.RaiseAndSetIfChanged(ref _customExternalLink3Icon, value);
    }

    public string CustomExternalLink4Icon
    {
        get => _customExternalLink4Icon;
        set => this.RaiseAndSetIfChanged(ref _customExternalLink4Icon, value);
    }

    public string CustomExternalLink5Icon
    {
        get => _customExternalLink5Icon;
        set => this.RaiseAndSetIfChanged(ref _customExternalLink5Icon, value);
    }

    /// <summary>
    /// After an update each brush is either white or one of the two colours that
    /// ResolveNavigationColor recognizes.
    /// </summary>
    public IBrush WebsiteForeground
    {
        get => _websiteForeground;
        set => this.RaiseAndSetIfChanged(ref _websiteForeground, value);
    }

    public IBrush PatchNotesForeground
    {
        get => _patchNotesForeground;
        set => this.RaiseAndSetIfChanged(ref _patchNotesForeground, value);
    }

    public IBrush SupportForeground
    {
        get => _supportForeground;
        set => this.RaiseAndSetIfChanged(ref _supportForeground, value);
    }

    public IBrush MyAccountForeground
    {
        get => _myAccountForeground;
        set => this.RaiseAndSetIfChanged(ref _myAccountForeground, value);
    }

    public IBrush ReportBugForeground
    {
        get => _reportBugForeground;
        set => this.RaiseAndSetIfChanged(ref _reportBugForeground, value);
    }

    public IBrush ForumsForeground
    {
        get => _forumsForeground;
        set => this.RaiseAndSetIfChanged(ref _forumsForeground, value);
    }

    public IBrush PrivacyPolicyForeground
    {
        get => _privacyPolicyForeground;
        set => this.RaiseAndSetIfChanged(ref _privacyPolicyForeground, value);
    }

    public IBrush TermsOfServiceForeground
    {
        get => _termsOfServiceForeground;
        set => this.RaiseAndSetIfChanged(ref _termsOfServiceForeground, value);
    }

    public IBrush StoreForeground
    {
        get => _storeForeground;
        set => this.RaiseAndSetIfChanged(ref _storeForeground, value);
    }

    public IBrush CustomExternalLinkForeground
    {
        get => _customExternalLinkForeground;
        set => this.RaiseAndSetIfChanged(ref _customExternalLinkForeground, value);
    }

    public IBrush CustomExternalLink2Foreground
    {
        get => _customExternalLink2Foreground;
        set => this.RaiseAndSetIfChanged(ref _customExternalLink2Foreground, value);
    }

    public IBrush CustomExternalLink3Foreground
    {
        get => _customExternalLink3Foreground;
        set => this.RaiseAndSetIfChanged(ref _customExternalLink3Foreground, value);
    }

    public IBrush CustomExternalLink4Foreground
    {
        get => _customExternalLink4Foreground;
        set => this.RaiseAndSetIfChanged(ref _customExternalLink4Foreground, value);
    }

    public IBrush CustomExternalLink5Foreground
    {
        get => _customExternalLink5Foreground;
        set => this.RaiseAndSetIfChanged(ref _customExternalLink5Foreground, value);
    }

    /// <summary>
    /// Stores the window used for later lookups. It has no effect on the current state until
    /// UpdateVisibility is called again.
    /// </summary>
    public void SetMainWindow(MainWindow mainWindow)
    {
        _mainWindow = mainWindow;
    }

    /// <summary>
    /// Recomputes every link's visibility, custom caption, icon, brush and button size from one of
    /// two sources. Per-app URL settings win when present; otherwise the launcher-wide config is
    /// used. It can be called repeatedly, for example after the current app changes.
    /// </summary>
    public void UpdateVisibility()
    {
        // In the designer there is no main window, so running on would take the fallback branch
        // and hide every link. Returning early keeps the field defaults visible in previews.
        if (Avalonia.Controls.Design.IsDesignMode)
            return;

        // The null-conditional chain yields null if the window, the current app, its App or its
        // URLSettings is missing. Any of these sends control to the config fallback.
        var appInfo = _mainWindow?.CurrentApp;
        var urlSettings = appInfo?.App?.URLSettings;

        if (urlSettings != null)
        {
            // With URL settings a link shows only when its Enable flag and its ShowInNavigation
            // flag are both true. For example, an enabled website URL that is not marked for
            // navigation stays hidden.
            WebsiteVisible = urlSettings.EnableWebsiteUrl && urlSettings.WebsiteShowInNavigation;
            PatchNotesVisible = urlSettings.EnablePatchNotesUrl && urlSettings.PatchNotesShowInNavigation;
            SupportVisible = urlSettings.EnableSupportUrl && urlSettings.SupportShowInNavigation;
            MyAccountVisible = urlSettings.EnableMyAccountUrl && urlSettings.MyAccountShowInNavigation;
            ReportBugVisible = urlSettings.EnableReportBugUrl && urlSettings.ReportBugShowInNavigation;
            ForumsVisible = urlSettings.EnableForumsUrl && urlSettings.ForumsShowInNavigation;
            PrivacyPolicyVisible = urlSettings.EnablePrivacyPolicyUrl && urlSettings.PrivacyPolicyShowInNavigation;
            TermsOfServiceVisible = urlSettings.EnableTermsOfServiceUrl && urlSettings.TermsOfServiceShowInNavigation;
            StoreVisible = urlSettings.EnableStoreUrl && urlSettings.StoreShowInNavigation;
            DlcVisible = urlSettings.EnableDlcUrl && urlSettings.DlcShowInNavigation;
            CustomExternalLinkVisible = urlSettings.EnableCustomExternalLinkUrl && urlSettings.CustomExternalLinkShowInNavigation;
            // The caption is replaced only when the link is visible and the settings give
            // non-empty text. Otherwise the caption keeps whatever value it held before, possibly
            // one set for an earlier app.
            if (CustomExternalLinkVisible && !string.IsNullOrEmpty(urlSettings.CustomExternalLinkText))
                CustomExternalLinkText = TruncateText(urlSettings.CustomExternalLinkText);
            // The icon is resolved whether or not the link is visible, so a hidden link still has
            // its icon normalized.
            CustomExternalLinkIcon = ResolveIconValue(urlSettings.CustomExternalLinkIcon);
            CustomExternalLink2Visible = urlSettings.EnableCustomExternalLink2Url && urlSettings.CustomExternalLink2ShowInNavigation;
            if (CustomExternalLink2Visible && !string.IsNullOrEmpty(urlSettings.CustomExternalLink2Text))
                CustomExternalLink2Text = TruncateText(urlSettings.CustomExternalLink2Text);
            CustomExternalLink2Icon = ResolveIconValue(urlSettings.CustomExternalLink2Icon);
            CustomExternalLink3Visible = urlSettings.EnableCustomExternalLink3Url && urlSettings.CustomExternalLink3ShowInNavigation;
            if (CustomExternalLink3Visible && !string.IsNullOrEmpty(urlSettings.CustomExternalLink3Text))
                CustomExternalLink3Text = TruncateText(urlSettings.CustomExternalLink3Text);
            CustomExternalLink3Icon = ResolveIconValue(urlSettings.CustomExternalLink3Icon);
            CustomExternalLink4Visible = urlSettings.EnableCustomExternalLink4Url && urlSettings.CustomExternalLink4ShowInNavigation;
            if (CustomExternalLink4Visible && !string.IsNullOrEmpty(urlSettings.CustomExternalLink4Text))
                CustomExternalLink4Text = TruncateText(urlSettings.CustomExternalLink4Text);
            CustomExternalLink4Icon = ResolveIconValue(urlSettings.CustomExternalLink4Icon);
            CustomExternalLink5Visible = urlSettings.EnableCustomExternalLink5Url && urlSettings.CustomExternalLink5ShowInNavigation;
            if (CustomExternalLink5Visible && !string.IsNullOrEmpty(urlSettings.CustomExternalLink5Text))
                CustomExternalLink5Text = TruncateText(urlSettings.CustomExternalLink5Text);
            CustomExternalLink5Icon = ResolveIconValue(urlSettings.CustomExternalLink5Icon);
            // This assignment also sets LinksMaxHeight through the UseLargeButtons setter, to 160
            // for large buttons or 156 otherwise.
            UseLargeButtons = urlSettings.EnableLargeLinkButtons;
            // A colour name the resolver does not recognize, including null, becomes white, so
            // missing colour settings reset any earlier colour.
            WebsiteForeground = ResolveNavigationColor(urlSettings.WebsiteNavigationColor);
            PatchNotesForeground = ResolveNavigationColor(urlSettings.PatchNotesNavigationColor);
            SupportForeground = ResolveNavigationColor(urlSettings.SupportNavigationColor);
            MyAccountForeground = ResolveNavigationColor(urlSettings.MyAccountNavigationColor);
            ReportBugForeground = ResolveNavigationColor(urlSettings.ReportBugNavigationColor);
            ForumsForeground = ResolveNavigationColor(urlSettings.ForumsNavigationColor);
            PrivacyPolicyForeground = ResolveNavigationColor(urlSettings.PrivacyPolicyNavigationColor);
            TermsOfServiceForeground = ResolveNavigationColor(urlSettings.TermsOfServiceNavigationColor);
            StoreForeground = ResolveNavigationColor(urlSettings.StoreNavigationColor);
            CustomExternalLinkForeground = ResolveNavigationColor(urlSettings.CustomExternalLinkNavigationColor);
            CustomExternalLink2Foreground = ResolveNavigationColor(urlSettings.CustomExternalLink2NavigationColor);
            CustomExternalLink3Foreground = ResolveNavigationColor(urlSettings.CustomExternalLink3NavigationColor);
            CustomExternalLink4Foreground = ResolveNavigationColor(urlSettings.CustomExternalLink4NavigationColor);
            CustomExternalLink5Foreground = ResolveNavigationColor(urlSettings.CustomExternalLink5NavigationColor);
        }
        else
        {
            // The launcher config has no Enable flags, so visibility depends on ShowInNavigation
            // alone. If the config service is null, every check below is false, every icon becomes
            // "fa-link" and every brush becomes white.
            var config = _mainWindow?.LauncherConfigService;
            WebsiteVisible = config != null && config.WebsiteShowInNavigation;
            PatchNotesVisible = config != null && config.PatchNotesShowInNavigation;
            SupportVisible = config != null && config.SupportShowInNavigation;
            MyAccountVisible = config != null && config.MyAccountShowInNavigation;
            ReportBugVisible = config != null && config.ReportBugShowInNavigation;
            ForumsVisible = config != null && config.ForumsShowInNavigation;
            PrivacyPolicyVisible = config != null && config.PrivacyPolicyShowInNavigation;
            TermsOfServiceVisible = config != null && config.TermsOfServiceShowInNavigation;
            StoreVisible = config != null && config.StoreShowInNavigation;
            DlcVisible = config != null && config.DlcShowInNavigation;
            CustomExternalLinkVisible = config != null && config.CustomExternalLinkShowInNavigation;
            // The direct access to config.CustomExternalLinkText is reached only when the link is
            // visible. That requires a non-null config, because the flag was computed with config
            // != null.
            if (CustomExternalLinkVisible && !string.IsNullOrEmpty(config?.CustomExternalLinkText))
                CustomExternalLinkText = TruncateText(config.CustomExternalLinkText);
            CustomExternalLinkIcon = ResolveIconValue(config?.CustomExternalLinkIcon);
            CustomExternalLink2Visible = config != null && config.CustomExternalLink2ShowInNavigation;
            if (CustomExternalLink2Visible && !string.IsNullOrEmpty(config?.CustomExternalLink2Text))
                CustomExternalLink2Text = TruncateText(config.CustomExternalLink2Text);
            CustomExternalLink2Icon = ResolveIconValue(config?.CustomExternalLink2Icon);
            CustomExternalLink3Visible = config != null && config.CustomExternalLink3ShowInNavigation;
            if (CustomExternalLink3Visible && !string.IsNullOrEmpty(config?.CustomExternalLink3Text))
                CustomExternalLink3Text = TruncateText(config.CustomExternalLink3Text);
            CustomExternalLink3Icon = ResolveIconValue(config?.CustomExternalLink3Icon);
            CustomExternalLink4Visible = config != null && config.CustomExternalLink4ShowInNavigation;
            if (CustomExternalLink4Visible && !string.IsNullOrEmpty(config?.CustomExternalLink4Text))
                CustomExternalLink4Text = TruncateText(config.CustomExternalLink4Text);
            CustomExternalLink4Icon = ResolveIconValue(config?.CustomExternalLink4Icon);
            CustomExternalLink5Visible = config != null && config.CustomExternalLink5ShowInNavigation;
            if (CustomExternalLink5Visible && !string.IsNullOrEmpty(config?.CustomExternalLink5Text))
                CustomExternalLink5Text = TruncateText(config.CustomExternalLink5Text);
            CustomExternalLink5Icon = ResolveIconValue(config?.CustomExternalLink5Icon);
            // A missing config counts as normal buttons, which gives LinksMaxHeight 156.
            UseLargeButtons = config?.EnableLargeLinkButtons ?? false;
            WebsiteForeground = ResolveNavigationColor(config?.WebsiteNavigationColor);
            PatchNotesForeground = ResolveNavigationColor(config?.PatchNotesNavigationColor);
            SupportForeground = ResolveNavigationColor(config?.SupportNavigationColor);
            MyAccountForeground = ResolveNavigationColor(config?.MyAccountNavigationColor);
            ReportBugForeground = ResolveNavigationColor(config?.ReportBugNavigationColor);
            ForumsForeground = ResolveNavigationColor(config?.ForumsNavigationColor);
            PrivacyPolicyForeground = ResolveNavigationColor(config?.PrivacyPolicyNavigationColor);
            TermsOfServiceForeground = ResolveNavigationColor(config?.TermsOfServiceNavigationColor);
            StoreForeground = ResolveNavigationColor(config?.StoreNavigationColor);
            CustomExternalLinkForeground = ResolveNavigationColor(config?.CustomExternalLinkNavigationColor);
            CustomExternalLink2Foreground = ResolveNavigationColor(config?.CustomExternalLink2NavigationColor);
            CustomExternalLink3Foreground = ResolveNavigationColor(config?.CustomExternalLink3NavigationColor);
            CustomExternalLink4Foreground = ResolveNavigationColor(config?.CustomExternalLink4NavigationColor);
            CustomExternalLink5Foreground = ResolveNavigationColor(config?.CustomExternalLink5NavigationColor);
        }
    }

    /// <summary>
    /// Reloads only the eight built-in captions. The store caption and the custom captions come
    /// from literals or settings, so a language change leaves them untouched.
    /// </summary>
    public void RefreshLocalization()
    {
        WebsiteText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Website);
        PatchNotesText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_PatchNotes);
        SupportText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Support);
        MyAccountText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_MyAccount);
        ReportBugText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_ReportBug);
        ForumsText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Menu_Forums);
        PrivacyPolicyText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_PrivacyPolicy);
        TermsOfServiceText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_TermsOfService);
    }

    /// <summary>
    /// The match is exact and case-sensitive: "Green" gives #4ADE80 and "Orange" gives #FB923C.
    /// Anything else, such as "green", an empty string or null, falls back to white. Each match
    /// builds a new brush.
    /// </summary>
    private static IBrush ResolveNavigationColor(string? navColor)
    {
        return navColor switch
        {
            "Green" => new SolidColorBrush(Color.Parse("#4ADE80")),
            "Orange" => new SolidColorBrush(Color.Parse("#FB923C")),
            _ => Brushes.White
        };
    }

    /// <summary>
    /// Turns a configured icon into the bare name the button uses. A null, empty or whitespace
    /// value becomes "fa-link". A leading "fas ", "fab " or "far " loses its first four characters,
    /// so "fab fa-discord" becomes "fa-discord". Any other value passes through unchanged, so
    /// "fa-solid fa-gear" stays as it is.
    /// </summary>
    private static string ResolveIconValue(string? icon)
    {
        if (string.IsNullOrWhiteSpace(icon))
            return "fa-link";
        // The ordinal comparison is case-sensitive and requires the trailing space, so "FAS
        // fa-gear" or "fas" alone passes through unchanged.
        if (icon.StartsWith("fas ", StringComparison.Ordinal) ||
            icon.StartsWith("fab ", StringComparison.Ordinal) ||
            icon.StartsWith("far ", StringComparison.Ordinal))
            return icon.Substring(4);
        return icon;
    }

    /// <summary>
    /// Keeps captions short enough for a button. Text of maxLength characters or fewer is returned
    /// as is, and longer text is cut to maxLength and gets "..." appended. With the default of 35,
    /// a 40-character caption becomes 35 characters plus "...", 38 in total.
    /// </summary>
    private static string TruncateText(string text, int maxLength = 35)
    {
        // Null or empty text is returned unchanged, so the slice below never runs on a null
        // string.
        if (string.IsNullOrEmpty(text) || text.Length <= maxLength)
            return text;
        return text[..maxLength] + "...";
    }
}
