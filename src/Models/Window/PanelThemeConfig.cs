using Avalonia.Media;

namespace GameLauncher.Models.Window;

/// <summary>
/// Configuration for panel theming in the EvmeRo Launcher.
/// Default: Dark gray panels.
/// Switchable to: Black panels (via ApplyBlackTheme).
/// All panels (main, header, sidebar, bottom, server cards, etc.) perfectly match the login panel color when Black theme is active.
/// </summary>
public static class PanelThemeConfig
{
    /// <summary>
    /// Apply the default dark gray panel theme to the launcher.
    /// </summary>
    public static void ApplyDefaultTheme()
    {
        // Gray is the default, so resetting to default and applying gray give identical settings.
        ApplyGrayTheme();
    }

    /// <summary>
    /// Switch to Black panels (matching login panel color perfectly).
    /// </summary>
    public static void ApplyBlackTheme()
    {
        // Black shares the gray theme's opacities (0.6 and 0.16) but, unlike gray, turns solid
        // themed buttons on.
        GlassPanelOpacity = 0.6;
        GlassBorderOpacity = 0.16;

        // Pure black / very dark grayish black tints for a consistent look and feel
        PrimaryTintColor = Color.FromRgb(0, 0, 0);        // #000000
        MiddleTintColor = Color.FromRgb(0, 0, 0);         // #000000
        SecondaryTintColor = Color.FromRgb(0, 0, 0);      // #000000
        BorderTintColor = Color.FromArgb(26, 255, 255, 255);  // subtle border
        BorderHoverTintColor = Color.FromArgb(38, 255, 255, 255); // hover border
        ThemePrimaryColor = Color.FromRgb(48, 48, 48);            // dark gray/black theme primary
        UseThemedSolidButtons = true;
    }

    /// <summary>
    /// Restore the standard Gray panel theme.
    /// </summary>
    public static void ApplyGrayTheme()
    {
        // These are the gray values that ApplyDefaultTheme and a failed custom parse fall back to.
        GlassPanelOpacity = 0.6;
        GlassBorderOpacity = 0.16;

        PrimaryTintColor = Color.FromRgb(54, 54, 54);        // #363636
        MiddleTintColor = Color.FromRgb(46, 46, 46);         // #2E2E2E
        SecondaryTintColor = Color.FromRgb(26, 26, 26);      // #1A1A1A
        BorderTintColor = Color.FromArgb(26, 255, 255, 255);
        BorderHoverTintColor = Color.FromArgb(38, 255, 255, 255);
        ThemePrimaryColor = Color.FromRgb(184, 184, 184);      // light gray theme primary
        UseThemedSolidButtons = false;
    }

    /// <summary>
    /// Apply a Blue panel theme.
    /// </summary>
    public static void ApplyBlueTheme()
    {
        // The coloured presets (blue, purple, pink, green, cyan, red, amber) all use 0.65 and
        // 0.18, slightly more opaque than gray's 0.6 and 0.16.
        GlassPanelOpacity = 0.65;
        GlassBorderOpacity = 0.18;

        PrimaryTintColor = Color.FromRgb(26, 42, 58);         // #1a2a3a
        MiddleTintColor = Color.FromRgb(21, 37, 53);          // #152535
        SecondaryTintColor = Color.FromRgb(10, 26, 42);       // #0a1a2a
        // Border alpha 26 and hover alpha 48 tint the border with ThemePrimaryColor's RGB. Gray
        // and black use a hover alpha of 38 on white instead.
        BorderTintColor = Color.FromArgb(26, 0, 168, 255);
        BorderHoverTintColor = Color.FromArgb(48, 0, 168, 255);
        ThemePrimaryColor = Color.FromRgb(0, 168, 255);
        UseThemedSolidButtons = true;
    }

    /// <summary>
    /// Apply a Purple panel theme.
    /// </summary>
    public static void ApplyPurpleTheme()
    {
        GlassPanelOpacity = 0.65;
        GlassBorderOpacity = 0.18;

        PrimaryTintColor = Color.FromRgb(42, 26, 58);          // #2a1a3a
        MiddleTintColor = Color.FromRgb(37, 21, 53);           // #251535
        SecondaryTintColor = Color.FromRgb(26, 10, 42);        // #1a0a2a
        BorderTintColor = Color.FromArgb(26, 124, 58, 237);
        BorderHoverTintColor = Color.FromArgb(48, 124, 58, 237);
        ThemePrimaryColor = Color.FromRgb(124, 58, 237);
        UseThemedSolidButtons = true;
    }

    /// <summary>
    /// Apply a Pink panel theme.
    /// </summary>
    public static void ApplyPinkTheme()
    {
        GlassPanelOpacity = 0.65;
        GlassBorderOpacity = 0.18;

        PrimaryTintColor = Color.FromRgb(58, 26, 46);          // #3a1a2e
        MiddleTintColor = Color.FromRgb(53, 21, 38);           // #351526
        SecondaryTintColor = Color.FromRgb(42, 10, 30);        // #2a0a1e
        BorderTintColor = Color.FromArgb(26, 236, 72, 153);
        BorderHoverTintColor = Color.FromArgb(48, 236, 72, 153);
        ThemePrimaryColor = Color.FromRgb(236, 72, 153);
        UseThemedSolidButtons = true;
    }

    /// <summary>
    /// Apply a Green panel theme.
    /// </summary>
    public static void ApplyGreenTheme()
    {
        GlassPanelOpacity = 0.65;
        GlassBorderOpacity = 0.18;

        PrimaryTintColor = Color.FromRgb(26, 58, 42);          // #1a3a2a
        MiddleTintColor = Color.FromRgb(21, 53, 37);           // #153525
        SecondaryTintColor = Color.FromRgb(10, 42, 26);        // #0a2a1a
        BorderTintColor = Color.FromArgb(26, 0, 208, 132);
        BorderHoverTintColor = Color.FromArgb(48, 0, 208, 132);
        ThemePrimaryColor = Color.FromRgb(0, 208, 132);
        UseThemedSolidButtons = true;
    }

    /// <summary>
    /// Apply a Cyan panel theme.
    /// </summary>
    public static void ApplyCyanTheme()
    {
        GlassPanelOpacity = 0.65;
        GlassBorderOpacity = 0.18;

        PrimaryTintColor = Color.FromRgb(26, 58, 58);          // #1a3a3a
        MiddleTintColor = Color.FromRgb(21, 53, 53);           // #153535
        SecondaryTintColor = Color.FromRgb(10, 42, 42);        // #0a2a2a
        BorderTintColor = Color.FromArgb(26, 0, 255, 255);
        BorderHoverTintColor = Color.FromArgb(48, 0, 255, 255);
        ThemePrimaryColor = Color.FromRgb(0, 255, 255);
        UseThemedSolidButtons = true;
    }

    /// <summary>
    /// Apply a Red panel theme.
    /// </summary>
    public static void ApplyRedTheme()
    {
        GlassPanelOpacity = 0.65;
        GlassBorderOpacity = 0.18;

        PrimaryTintColor = Color.FromRgb(58, 26, 26);          // #3a1a1a
        MiddleTintColor = Color.FromRgb(53, 21, 21);           // #351515
        SecondaryTintColor = Color.FromRgb(42, 10, 10);        // #2a0a0a
        BorderTintColor = Color.FromArgb(26, 255, 71, 87);
        BorderHoverTintColor = Color.FromArgb(48, 255, 71, 87);
        ThemePrimaryColor = Color.FromRgb(255, 71, 87);
        UseThemedSolidButtons = true;
    }

    /// <summary>
    /// Apply an Amber panel theme.
    /// </summary>
    public static void ApplyAmberTheme()
    {
        GlassPanelOpacity = 0.65;
        GlassBorderOpacity = 0.18;

        PrimaryTintColor = Color.FromRgb(58, 42, 26);          // #3a2a1a
        MiddleTintColor = Color.FromRgb(53, 37, 21);           // #352515
        SecondaryTintColor = Color.FromRgb(42, 26, 10);        // #2a1a0a
        BorderTintColor = Color.FromArgb(26, 255, 184, 0);
        BorderHoverTintColor = Color.FromArgb(48, 255, 184, 0);
        ThemePrimaryColor = Color.FromRgb(255, 184, 0);
        UseThemedSolidButtons = true;
    }

    /// <summary>
    /// Apply High Transparency panel theme (more see-through / glassy).
    /// </summary>
    public static void ApplyHighTransparencyTheme()
    {
        // Same tints as gray. Only the opacities and the white border alphas (21 and 32) are
        // lowered.
        GlassPanelOpacity = 0.4;
        GlassBorderOpacity = 0.12;

        PrimaryTintColor = Color.FromRgb(54, 54, 54);          // #363636
        MiddleTintColor = Color.FromRgb(46, 46, 46);           // #2E2E2E
        SecondaryTintColor = Color.FromRgb(26, 26, 26);        // #1A1A1A
        BorderTintColor = Color.FromArgb(21, 255, 255, 255);   // #15FFFFFF (lighter border)
        BorderHoverTintColor = Color.FromArgb(32, 255, 255, 255);
        ThemePrimaryColor = Color.FromRgb(184, 184, 184);      // light gray theme primary
        UseThemedSolidButtons = false;
    }

    /// <summary>
    /// Apply Low Transparency panel theme (more solid / opaque).
    /// </summary>
    public static void ApplyLowTransparencyTheme()
    {
        // Same tints as gray, with higher opacities and border alphas (37 and 53) than gray's 26
        // and 38.
        GlassPanelOpacity = 0.8;
        GlassBorderOpacity = 0.25;

        PrimaryTintColor = Color.FromRgb(54, 54, 54);          // #363636
        MiddleTintColor = Color.FromRgb(46, 46, 46);           // #2E2E2E
        SecondaryTintColor = Color.FromRgb(26, 26, 26);        // #1A1A1A
        BorderTintColor = Color.FromArgb(37, 255, 255, 255);   // #25FFFFFF
        BorderHoverTintColor = Color.FromArgb(53, 255, 255, 255);
        ThemePrimaryColor = Color.FromRgb(184, 184, 184);      // light gray theme primary
        UseThemedSolidButtons = false;
    }

    /// <summary>
    /// Apply the panel transparency configuration via settings dropdown value.
    /// </summary>
    public static void ApplyPanelTransparency(string? level)
    {
        // A null level is treated as "Low". Matching ignores case and surrounding spaces, so "
        // HIGH " selects the high branch.
        var normalized = (level ?? "Low").Trim().ToLowerInvariant();

        switch (normalized)
        {
            case "none":
                // Fully opaque panels — no glass transparency at all
                GlassPanelOpacity = 1.0;
                // 1.0 makes panels fully opaque. Border alphas 48 and 64 are the highest any level
                // uses.
                GlassBorderOpacity = 0.30;
                // Only the alpha of the border colours changes here. The RGB of whatever theme was
                // applied last is kept, so apply the colour theme first and the transparency level
                // after it. Calling a theme method afterwards resets the opacities and border
                // alphas.
                BorderTintColor = Color.FromArgb(48, BorderTintColor.R, BorderTintColor.G, BorderTintColor.B);
                BorderHoverTintColor = Color.FromArgb(64, BorderHoverTintColor.R, BorderHoverTintColor.G, BorderHoverTintColor.B);
                break;
            case "high":
                GlassPanelOpacity = 0.4;
                GlassBorderOpacity = 0.12;
                // These alphas match ApplyHighTransparencyTheme's border values (21 and 32), but
                // here they are combined with the current theme's RGB instead of white.
                BorderTintColor = Color.FromArgb(21, BorderTintColor.R, BorderTintColor.G, BorderTintColor.B); // slightly lighter border
                BorderHoverTintColor = Color.FromArgb(32, BorderHoverTintColor.R, BorderHoverTintColor.G, BorderHoverTintColor.B);
                break;

            case "low":
            // Any unrecognised level, including an empty string, gets the low settings.
            default:
                // This panel opacity of 0.7 differs from ApplyLowTransparencyTheme's 0.8, so the
                // dropdown and the preset do not produce the same panels for "low".
                GlassPanelOpacity = 0.7;
                GlassBorderOpacity = 0.18;
                BorderTintColor = Color.FromArgb(31, BorderTintColor.R, BorderTintColor.G, BorderTintColor.B); // slightly darker border
                BorderHoverTintColor = Color.FromArgb(44, BorderHoverTintColor.R, BorderHoverTintColor.G, BorderHoverTintColor.B);
                break;
        }
    }

    /// <summary>
    /// Apply a custom theme from a hex color code.
    /// </summary>
    public static void ApplyCustomTheme(string? hex)
    {
        // An unreadable code, including null, blank or one without a leading '#', resets every
        // property to the gray theme rather than leaving the previous theme in place.
        if (!TryParseHex(hex, out Color c))
        {
            ApplyDefaultTheme();
            return;
        }

        GlassPanelOpacity = 0.65;
        GlassBorderOpacity = 0.18;

        // All three tints take the same colour, so a custom theme has no gradient between the
        // primary, middle and secondary panels.
        PrimaryTintColor = c;
        MiddleTintColor = c;
        SecondaryTintColor = c;
        // The border alphas 26 and 48 match the coloured presets, with the border RGB taken from
        // the custom colour.
        BorderTintColor = Color.FromArgb(26, c.R, c.G, c.B);
        BorderHoverTintColor = Color.FromArgb(48, c.R, c.G, c.B);
        ThemePrimaryColor = c;
        UseThemedSolidButtons = true;
    }

    /// <summary>
    /// Parse a '#'-prefixed hex string into an Avalonia Color.
    /// </summary>
    private static bool TryParseHex(string? hex, out Color color)
    {
        // The out value is default whenever this returns false. Callers must check the result
        // instead of using color.
        color = default;
        if (string.IsNullOrWhiteSpace(hex)) return false;
        var str = hex.Trim();
        // Colour names are also accepted by Color.Parse, so requiring '#' limits input to hex
        // codes. "#3a1a1a" passes this check, while "red" is rejected here before parsing.
        if (!str.StartsWith('#')) return false;
        try
        {
            // Color.Parse throws on malformed hex such as "#zz". The catch turns that into a false
            // result, and color stays default.
            color = Color.Parse(str);
            return true;
        }
        catch
        {
            return false;
        }
    }

    // Default values
    public static double GlassPanelOpacity { get; set; } = 0.6;
    public static double GlassBorderOpacity { get; set; } = 0.16;

    /// <summary>
    /// Initial values pair black tints with the gray theme's primary and the non-solid button flag,
    /// a mix no Apply method produces. The first Apply call replaces them.
    /// </summary>
    public static Color PrimaryTintColor { get; set; } = Color.FromRgb(0, 0, 0);
    public static Color MiddleTintColor { get; set; } = Color.FromRgb(0, 0, 0);
    public static Color SecondaryTintColor { get; set; } = Color.FromRgb(0, 0, 0);
    public static Color BorderTintColor { get; set; } = Color.FromArgb(26, 255, 255, 255);
    public static Color BorderHoverTintColor { get; set; } = Color.FromArgb(38, 255, 255, 255);
    public static Color ThemePrimaryColor { get; set; } = Color.FromRgb(184, 184, 184);
    public static bool UseThemedSolidButtons { get; set; } = false;
}
