/*
 * Keeps the launcher-wide appearance in static fields and pushes it into the main window and the
 * application resource dictionary. Initialize stores the window and applies the stored panel
 * theme, which is the gray/low default unless manifest values were stored first.
 * ApplyLauncherAppearanceAsync overwrites the stored fields and reapplies everything on the UI
 * thread. ApplyAppBackgroundAsync and ApplyStoredTransparencyMode read those stored fields, so
 * they reflect the manifest only after it has been applied.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using GameLauncher.API.Models.AppModel;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Views;

namespace GameLauncher.Models.Window;

/// <summary>
/// Applies the manifest's appearance to the main window: panel colours (PanelThemeConfig,
/// published as the Glass*/SolidButton* resources), transparency, background and layout flags.
/// </summary>
public static class ThemeManager
{
    /// <summary>
    /// Null until Initialize runs; window work is skipped while it is null, but the panel brushes
    /// are still published.
    /// </summary>
    private static MainWindow? _mainWindow;
    private static WindowTransparencyMode _transparencyMode = WindowTransparencyMode.AcrylicBlur;
    /// <summary>
    /// Launcher-level colour and transparency, kept so that Initialize and an app with an empty
    /// theme colour can fall back on them.
    /// </summary>
    private static string _launcherThemeColor = "Gray";
    private static string _launcherPanelTransparency = "Low";

    public static bool IsShowBottomGlassPanel { get; private set; }
    /// <summary>
    /// Starts as the glass style; only a BottomGlassPanelStyle of "Dark", in any case, sets it
    /// false.
    /// </summary>
    public static bool IsBottomGlassStyle { get; private set; } = true;
    public static bool IsPinSubNewsToBottom { get; private set; }
    public static bool IsMirroredPanel { get; private set; }

    public static void Initialize(MainWindow mainWindow)
    {
        _mainWindow = mainWindow;
        ApplyPanelTheme(_launcherThemeColor, _launcherPanelTransparency);
    }

    /// <summary>
    /// Applies the launcher-wide appearance settings of the manifest.
    /// </summary>
    public static async Task ApplyLauncherAppearanceAsync(LauncherAppearanceSettings settings)
    {
        // The fields are stored before the UI-thread dispatch, so a call made before Initialize
        // still takes effect when Initialize applies the stored theme.
        IsShowBottomGlassPanel = settings.ShowBottomGlassPanel;
        IsBottomGlassStyle = !string.Equals(settings.BottomGlassPanelStyle, "Dark", StringComparison.OrdinalIgnoreCase);
        IsPinSubNewsToBottom = settings.PinSubNewsToBottom;
        IsMirroredPanel = settings.MirrorPanel;
        _transparencyMode = settings.WindowTransparencyMode;
        _launcherThemeColor = settings.ThemeColor;
        _launcherPanelTransparency = settings.PanelTransparency;

        // The delegate is async, so awaiting this also waits for the background image load inside
        // it.
        await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            ApplyPanelTheme(settings.ThemeColor, settings.PanelTransparency);
            ApplyStoredTransparencyMode();
            if (_mainWindow == null) return;

            bool showTop = settings.ShowTopGlassPanel;
            // Any style other than "Dark", including null, counts as glass; for example "dark"
            // with ShowTopGlassPanel true shows only TopDarkPanel, and ShowTopGlassPanel false
            // hides both.
            bool topGlass = !string.Equals(settings.TopGlassPanelStyle, "Dark", StringComparison.OrdinalIgnoreCase);
            _mainWindow.TopGlassPanel.IsVisible = showTop && topGlass;
            _mainWindow.TopDarkPanel.IsVisible = showTop && !topGlass;
            _mainWindow.BottomGlassPanel.IsVisible = IsShowBottomGlassPanel && IsBottomGlassStyle;
            _mainWindow.BottomDarkPanel.IsVisible = IsShowBottomGlassPanel && !IsBottomGlassStyle;
            // Opacities are passed through exactly as the manifest gives them.
            _mainWindow.LauncherBase.Opacity = settings.LauncherBaseOpacity;
            _mainWindow.BackgroundImage.Opacity = settings.BackgroundOpacity;
            _mainWindow.BackgroundOverlay.Opacity = settings.BackgroundOverlayOpacity;
            // Without a custom background or with a blank URL, the image already shown stays.
            if (settings.UseCustomBackground && !string.IsNullOrWhiteSpace(settings.BackgroundUrl))
            {
                await Utility.LoadImageAsync(settings.BackgroundUrl, _mainWindow.BackgroundImage);
            }
        });
    }

    /// <summary>
    /// Re-applies the manifest's window transparency (the fade-ins leave it at Transparent).
    /// </summary>
    public static void ApplyStoredTransparencyMode()
    {
        if (_mainWindow == null) return;
        // In AcrylicBlur mode, Transparent is listed as the second choice, used when acrylic is
        // not available; every other mode asks for Transparent only.
        _mainWindow.TransparencyLevelHint = _transparencyMode == WindowTransparencyMode.AcrylicBlur
            ? new[] { WindowTransparencyLevel.AcrylicBlur, WindowTransparencyLevel.Transparent }
            : new[] { WindowTransparencyLevel.Transparent };
    }

    public static Task PreloadBackgroundImageAsync(string url)
    {
        // Only warms the image through Utility; nothing on the window changes.
        return Utility.PreloadImageHighPriorityAsync(url);
    }

    /// <summary>
    /// Applies the selected app's background, accent and progress bar colours. An empty theme
    /// colour keeps the launcher's panel theme.
    /// </summary>
    public static async Task ApplyAppBackgroundAsync(string backgroundUrl, bool useCustomBackground, string themeColor,
        string accentColor, bool accentBlurEnabled, string progressBarPrimaryColor, string progressBarSecondaryColor,
        double accentColorOpacity)
    {
        await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            // Only the colour can be overridden per app; the transparency is always the
            // launcher's. For example, an empty themeColor with a stored "Gray" reapplies the gray
            // preset.
            ApplyPanelTheme(string.IsNullOrWhiteSpace(themeColor) ? _launcherThemeColor : themeColor, _launcherPanelTransparency);
            // An accent that does not parse leaves the previous AccentHoverBrush in place. With
            // blur off, the brush is fully opaque; with blur on, it takes accentColorOpacity, for
            // example 0.4.
            if (Color.TryParse(accentColor, out var accent))
            {
                double opacity = accentBlurEnabled ? accentColorOpacity : 1.0;
                SetResource("AccentHoverBrush", new SolidColorBrush(accent, opacity));
            }
            // These two resources receive a Color rather than a brush; colours that do not parse
            // keep the earlier value.
            if (Color.TryParse(progressBarPrimaryColor, out var primary)) SetResource("OverallProgressBarForegroundColor", primary);
            if (Color.TryParse(progressBarSecondaryColor, out var secondary)) SetResource("SingleProcessProgressBarForegroundColor", secondary);

            if (_mainWindow != null && useCustomBackground && !string.IsNullOrWhiteSpace(backgroundUrl))
            {
                await Utility.LoadImageAsync(backgroundUrl, _mainWindow.BackgroundImage);
            }
        });
    }

    /// <summary>
    /// Shows the bottom panel's progress host of the app's variant when its progress sits in the
    /// bottom panel (the bars' own view models still decide whether they show), and the play
    /// button's own settings menu when the app puts it there ("Integrated"/"Floating").
    /// </summary>
    public static void ApplyAppComponentVariants(AppAppearanceSettings settings)
    {
        if (_mainWindow == null) return;
        // Any position other than "BottomPanel" hides both bottom progress hosts; with
        // "BottomPanel", "Circular" picks the ring and any other variant picks the bar.
        bool bottom = string.Equals(settings.ProgressBarPosition, "BottomPanel", StringComparison.OrdinalIgnoreCase);
        bool circular = string.Equals(settings.ProgressBarVariant, "Circular", StringComparison.OrdinalIgnoreCase);
        _mainWindow.BottomPanelProgressBar.IsVisible = bottom && !circular;
        _mainWindow.BottomPanelCircularProgress.IsVisible = bottom && circular;
        if (_mainWindow.PlayButtonVM is { } playButton)
        {
            // Any mode other than "Integrated" or "Floating" clears both flags.
            playButton.AppSettingsIntegrated = string.Equals(settings.AppSettingsButtonMode, "Integrated", StringComparison.OrdinalIgnoreCase);
            playButton.AppSettingsFloating = string.Equals(settings.AppSettingsButtonMode, "Floating", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Picks the PanelThemeConfig preset (or a "#RRGGBB" custom colour), then the transparency
    /// level, and publishes the resulting brushes.
    /// </summary>
    private static void ApplyPanelTheme(string? themeColor, string? panelTransparency)
    {
        // Names are trimmed and matched case-insensitively. Null becomes empty and falls through
        // to gray; "#FF8800" goes to the custom theme, while an unknown name such as "Orange" gets
        // gray.
        string theme = (themeColor ?? "").Trim();
        switch (theme.ToLowerInvariant())
        {
            case "black": PanelThemeConfig.ApplyBlackTheme(); break;
            case "blue": PanelThemeConfig.ApplyBlueTheme(); break;
            case "purple": PanelThemeConfig.ApplyPurpleTheme(); break;
            case "pink": PanelThemeConfig.ApplyPinkTheme(); break;
            case "green": PanelThemeConfig.ApplyGreenTheme(); break;
            case "cyan": PanelThemeConfig.ApplyCyanTheme(); break;
            case "red": PanelThemeConfig.ApplyRedTheme(); break;
            case "amber": PanelThemeConfig.ApplyAmberTheme(); break;
            default:
                if (theme.StartsWith('#')) PanelThemeConfig.ApplyCustomTheme(theme);
                else PanelThemeConfig.ApplyGrayTheme();
                break;
        }
        // Runs after the preset is chosen, so the brushes below read the values left by both
        // steps.
        PanelThemeConfig.ApplyPanelTransparency(panelTransparency);

        var tint = PanelThemeConfig.PrimaryTintColor;
        // Only GlassBackground follows the transparency level; the 80 variant stays at 0.8
        // whatever level is set.
        SetResource("GlassBackground", new SolidColorBrush(tint, PanelThemeConfig.GlassPanelOpacity));
        SetResource("GlassBackground80Transparency", new SolidColorBrush(tint, 0.8));
        SetResource("GlassBackgroundSolid", new SolidColorBrush(PanelThemeConfig.SecondaryTintColor));
        SetResource("GlassBorder", new SolidColorBrush(PanelThemeConfig.BorderTintColor));
        // With themed solid buttons the theme's primary colour is used; otherwise the neutral
        // middle tint is used.
        SetResource("SolidButtonBackground", new SolidColorBrush(PanelThemeConfig.UseThemedSolidButtons
            ? PanelThemeConfig.ThemePrimaryColor
            : PanelThemeConfig.MiddleTintColor));
    }

    private static void SetResource(string key, object value)
    {
        // With no running Application, nothing is stored and the call is silently dropped.
        if (Application.Current != null)
        {
            Application.Current.Resources[key] = value;
        }
    }
}
