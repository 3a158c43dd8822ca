/*
 * An Avalonia user control that shows a set of external link buttons and opens the matching URL
 * when one is pressed. It starts without a main window, so until SetMainWindow is called,
 * visibility, button size and accent colour use launcher defaults or built-in values. Each press
 * handler prefers the current app's URL and otherwise uses the launcher-wide configured URL. It
 * passes that URL to a shared utility with a fixed id, a display name and the app id. Label text
 * comes from the view model, which is also the DataContext.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Platform;
using GameLauncher.Localization;
using GameLauncher.ViewModels.UI;

namespace GameLauncher.Views.UI;

public partial class AppLinksControl : UserControl, ILocalizable
{
    /// <summary>
    /// Null until SetMainWindow runs. Every read goes through null-conditional access, so the
    /// control works before a window is attached.
    /// </summary>
    private MainWindow? _mainWindow;
    private readonly AppLinksViewModel _viewModel;
    /// <summary>
    /// Set by UpdateVisibility: the current app's setting wins whenever that app has URL settings,
    /// then the launcher config, then false.
    /// </summary>
    private bool _useLargeButtons;

    public AppLinksControl()
    {
        // InitializeComponent must run first so that UpdateAccentColor can find the brush
        // resources declared in XAML.
        InitializeComponent();
        LocalizationManager.Register(this);
        _viewModel = new AppLinksViewModel();
        // The DataContext is assigned before the refresh calls so that bindings see the view
        // model's updated visibility and text.
        DataContext = _viewModel;
        UpdateVisibility();
        UpdateAccentColor();
        RefreshLocalization();
    }

    public void SetMainWindow(MainWindow mainWindow)
    {
        _mainWindow = mainWindow;
        // Only visibility is recomputed here. The accent colour keeps its default until
        // RefreshVisibility is called.
        _viewModel.SetMainWindow(mainWindow);
        UpdateVisibility();
    }

    private void UpdateVisibility()
    {
        _viewModel.UpdateVisibility();

        var currentApp = _mainWindow?.CurrentApp;
        // For example, if the app has URL settings with large buttons off, the result is false
        // even when the launcher config turns them on.
        if (currentApp?.App?.URLSettings != null)
        {
            _useLargeButtons = currentApp.App.URLSettings.EnableLargeLinkButtons;
        }
        else
        {
            _useLargeButtons = _mainWindow?.LauncherConfigService?.EnableLargeLinkButtons ?? false;
        }
    }

    private void UpdateAccentColor()
    {
        var currentApp = _mainWindow?.CurrentApp;
        Avalonia.Media.Color accentColor;

        // An empty or missing app colour uses the default. A string that Color.Parse rejects
        // throws, and the catch also falls back to the default.
        if (currentApp?.App?.AppearanceSettings != null && 
            !string.IsNullOrEmpty(currentApp.App.AppearanceSettings.AccentColor))
        {
            try
            {
                accentColor = Avalonia.Media.Color.Parse(currentApp.App.AppearanceSettings.AccentColor);
            }
            catch
            {
                accentColor = Avalonia.Media.Color.Parse("#00A8FF");
            }
        }
        else
        {
            accentColor = Avalonia.Media.Color.Parse("#00A8FF"); // Default
        }

        var accentBrush = new Avalonia.Media.SolidColorBrush(accentColor);
        // A horizontal gradient running from the left edge to the right edge of the target.
        var hoverGradientBrush = new Avalonia.Media.LinearGradientBrush
        {
            StartPoint = new Avalonia.RelativePoint(0, 0, Avalonia.RelativeUnit.Relative),
            EndPoint = new Avalonia.RelativePoint(1, 0, Avalonia.RelativeUnit.Relative)
        };
        // Alpha 0x1A is 26 of 255, about 10% opacity, rising to 0x33, 51 of 255, about 20%. This
        // gives a faint hover tint in the accent hue.
        hoverGradientBrush.GradientStops.Add(new Avalonia.Media.GradientStop(Avalonia.Media.Color.FromArgb(0x1A, accentColor.R, accentColor.G, accentColor.B), 0));
        hoverGradientBrush.GradientStops.Add(new Avalonia.Media.GradientStop(Avalonia.Media.Color.FromArgb(0x33, accentColor.R, accentColor.G, accentColor.B), 1));

        // A brush is replaced only if the key already exists in this control's resources. If a key
        // is missing, nothing is written and that brush keeps its XAML value.
        if (Resources.TryGetResource("DynamicAccentBrush", null, out _))
        {
            Resources["DynamicAccentBrush"] = accentBrush;
        }
        if (Resources.TryGetResource("DynamicAccentHoverBrush", null, out _))
        {
            Resources["DynamicAccentHoverBrush"] = hoverGradientBrush;
        }
    }

    /// <summary>
    /// Entry point for the owner after the current app changes. It reapplies both the button
    /// settings and the accent brushes.
    /// </summary>
    public void RefreshVisibility()
    {
        UpdateVisibility();
        UpdateAccentColor();
    }

    public void RefreshLocalization()
    {
        // Flow direction is set before the view model's text refresh, so right-to-left languages
        // mirror the layout.
        FlowDirection = DesktopLocalization.CurrentFlowDirection;
        _viewModel.RefreshLocalization();
    }

    /// <summary>
    /// Pass-through label properties read straight from the view model, so they always reflect its
    /// latest refresh.
    /// </summary>
    public string WebsiteText => _viewModel.WebsiteText;
    public string PatchNotesText => _viewModel.PatchNotesText;
    public string SupportText => _viewModel.SupportText;
    public string MyAccountText => _viewModel.MyAccountText;
    public string ReportBugText => _viewModel.ReportBugText;
    public string ForumsText => _viewModel.ForumsText;
    public string PrivacyPolicyText => _viewModel.PrivacyPolicyText;
    public string TermsOfServiceText => _viewModel.TermsOfServiceText;

    private void OpenAppLink(string elementId, string elementName, string? gameUrl, string? fallbackUrl)
    {
        var currentApp = _mainWindow?.CurrentApp;
        // An empty app URL counts as missing, just like null. If both URLs are null or empty, that
        // value is still passed on.
        var url = !string.IsNullOrEmpty(gameUrl) ? gameUrl : fallbackUrl;
        Models.Utility.OpenURL(url, "link-mini", elementId, elementName, currentApp?.App?.Id);
    }

    /// <summary>
    /// Each handler follows one pattern: a tracking id, a display name, the app-specific URL, then
    /// the launcher-wide fallback URL.
    /// </summary>
    private void WebsiteLink_MouseDown(object sender, PointerPressedEventArgs e) =>
        OpenAppLink("website", "Website", _mainWindow?.CurrentApp?.App?.URLSettings?.WebsiteUrl, _mainWindow?.LauncherConfigService?.WebpageUrl);

    private void PatchNotesLink_MouseDown(object sender, PointerPressedEventArgs e) =>
        OpenAppLink("patch-notes", "Patch Notes", _mainWindow?.CurrentApp?.App?.URLSettings?.PatchNotesUrl, _mainWindow?.LauncherConfigService?.PatchNotesUrl);

    private void SupportLink_MouseDown(object sender, PointerPressedEventArgs e) =>
        OpenAppLink("support", "Support", _mainWindow?.CurrentApp?.App?.URLSettings?.SupportUrl, _mainWindow?.LauncherConfigService?.SupportUrl);

    private void MyAccountLink_MouseDown(object sender, PointerPressedEventArgs e) =>
        OpenAppLink("my-account", "My Account", _mainWindow?.CurrentApp?.App?.URLSettings?.MyAccountUrl, _mainWindow?.LauncherConfigService?.MyAccountUrl);

    private void ReportBugLink_MouseDown(object sender, PointerPressedEventArgs e) =>
        OpenAppLink("report-bug", "Report Bug", _mainWindow?.CurrentApp?.App?.URLSettings?.ReportBugUrl, _mainWindow?.LauncherConfigService?.ReportBugUrl);

    private void ForumsLink_MouseDown(object sender, PointerPressedEventArgs e) =>
        OpenAppLink("forums", "Forums", _mainWindow?.CurrentApp?.App?.URLSettings?.ForumsUrl, _mainWindow?.LauncherConfigService?.ForumsUrl);

    private void PrivacyPolicyLink_MouseDown(object sender, PointerPressedEventArgs e) =>
        OpenAppLink("privacy", "Privacy Policy", _mainWindow?.CurrentApp?.App?.URLSettings?.PrivacyPolicyUrl, _mainWindow?.LauncherConfigService?.PrivacyPolicyUrl);

    private void TermsOfServiceLink_MouseDown(object sender, PointerPressedEventArgs e) =>
        OpenAppLink("terms", "Terms of Service", _mainWindow?.CurrentApp?.App?.URLSettings?.TermsOfServiceUrl, _mainWindow?.LauncherConfigService?.TermsOfServiceUrl);

    private void StoreLink_MouseDown(object sender, PointerPressedEventArgs e) =>
        OpenAppLink("store", "Store", _mainWindow?.CurrentApp?.App?.URLSettings?.StoreUrl, _mainWindow?.LauncherConfigService?.StoreUrl);

    /// <summary>
    /// The five custom link handlers differ only in the number in their id, name and settings
    /// properties.
    /// </summary>
    private void CustomExternalLinkLink_MouseDown(object sender, PointerPressedEventArgs e) =>
        OpenAppLink("custom-link-1", "Custom Link 1", _mainWindow?.CurrentApp?.App?.URLSettings?.CustomExternalLinkUrl, _mainWindow?.LauncherConfigService?.CustomExternalLinkUrl);

    private void CustomExternalLink2Link_MouseDown(object sender, PointerPressedEventArgs e) =>
        OpenAppLink("custom-link-2", "Custom Link 2", _mainWindow?.CurrentApp?.App?.URLSettings?.CustomExternalLink2Url, _mainWindow?.LauncherConfigService?.CustomExternalLink2Url);

    private void CustomExternalLink3Link_MouseDown(object sender, PointerPressedEventArgs e) =>
        OpenAppLink("custom-link-3", "Custom Link 3", _mainWindow?.CurrentApp?.App?.URLSettings?.CustomExternalLink3Url, _mainWindow?.LauncherConfigService?.CustomExternalLink3Url);

    private void CustomExternalLink4Link_MouseDown(object sender, PointerPressedEventArgs e) =>
        OpenAppLink("custom-link-4", "Custom Link 4", _mainWindow?.CurrentApp?.App?.URLSettings?.CustomExternalLink4Url, _mainWindow?.LauncherConfigService?.CustomExternalLink4Url);

    private void CustomExternalLink5Link_MouseDown(object sender, PointerPressedEventArgs e) =>
        OpenAppLink("custom-link-5", "Custom Link 5", _mainWindow?.CurrentApp?.App?.URLSettings?.CustomExternalLink5Url, _mainWindow?.LauncherConfigService?.CustomExternalLink5Url);
}
