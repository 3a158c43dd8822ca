/*
 * Shows a row of clickable social-link icons and lets the host window restyle them. The
 * constructor makes its own view model as the DataContext. SetMainWindow then gives the control
 * the main window, which supplies the current app and the launcher-wide configuration. Every click
 * handler passes through OpenSocialMediaUrl, which prefers the current game's URL over the
 * launcher-wide one. ApplySocialIconStyle and ApplySocialIconSettings both swap style classes on
 * the root panel's Border children, and they share one cache of original icon brushes so that
 * forced white icons can be reverted.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Projektanker.Icons.Avalonia;

namespace GameLauncher.Views.UI;

using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels.UI;

public partial class SocialMediaLinksControl : UserControl
{
    /// <summary>
    /// Stays null until SetMainWindow runs, and the handlers read it only through null-conditional
    /// access, so a click before then resolves both URLs to null.
    /// </summary>
    private MainWindow? _mainWindow;
    private readonly SocialMediaLinksViewModel _viewModel;
    /// <summary>
    /// Keyed by Border, this holds the brush an icon had before it was first forced white. Entries
    /// are never removed, so a later restore still finds them.
    /// </summary>
    private readonly Dictionary<Border, IBrush?> _originalIconForegrounds = new Dictionary<Border, IBrush?>();

    public SocialMediaLinksControl()
    {
        InitializeComponent();
        _viewModel = new SocialMediaLinksViewModel();
        DataContext = _viewModel;
    }

    /// <summary>
    /// The view model receives the window before UpdateVisibility runs, so visibility is worked out
    /// against the window just set.
    /// </summary>
    public void SetMainWindow(MainWindow mainWindow)
    {
        _mainWindow = mainWindow;
        _viewModel.SetMainWindow(mainWindow);
        _viewModel.UpdateVisibility();
    }

    /// <summary>
    /// Only re-runs the view model's visibility update. It changes no window reference and no
    /// styling.
    /// </summary>
    public void RefreshVisibility()
    {
        _viewModel.UpdateVisibility();
    }

    /// <summary>
    /// Switches the social-link icons between the default and the Clean style class,
    /// forcing white icons for Clean and restoring their original colors otherwise.
    /// </summary>
    public void ApplySocialIconStyle(string style)
    {
        // The match ignores case. Any other value, including null, selects the default style.
        bool clean = string.Equals(style, "Clean", System.StringComparison.OrdinalIgnoreCase);
        // For "clean", SocialMediaIcon is swapped for SocialMediaCleanIcon; for any other value
        // the swap runs the other way. A border carrying neither class, such as one already marked
        // SocialMediaGlassIcon, keeps its classes.
        string stripClass = clean ? "SocialMediaIcon" : "SocialMediaCleanIcon";
        string addClass = clean ? "SocialMediaCleanIcon" : "SocialMediaIcon";

        // Only direct Border children of a StackPanel root are restyled. With any other Content
        // the call does nothing.
        if (this.Content is not StackPanel root) return;

        foreach (var border in root.Children.OfType<Border>())
        {
            if (border.Classes.Contains(stripClass))
            {
                border.Classes.Remove(stripClass);
                border.Classes.Add(addClass);
            }

            if (border.Child is Icon icon)
            {
                if (clean)
                {
                    // Capturing only once stops a second Clean call from recording White as the
                    // original, which would make the later restore a no-op.
                    if (!_originalIconForegrounds.ContainsKey(border))
                    {
                        _originalIconForegrounds[border] = icon.Foreground;
                    }
                    icon.Foreground = global::Avalonia.Media.Brushes.White;
                }
                else
                {
                    // Only borders that were forced white earlier get a brush back. Others keep
                    // whatever foreground they already have.
                    if (_originalIconForegrounds.TryGetValue(border, out var originalBrush))
                    {
                        icon.Foreground = originalBrush;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies the icon background class and the icon color from the given settings.
    /// </summary>
    public void ApplySocialIconSettings(string background, string color)
    {
        // The same precondition applies as in ApplySocialIconStyle: anything other than a
        // StackPanel root makes this a silent no-op.
        if (this.Content is not StackPanel root) return;

        // The background is matched ignoring case: "Glass" maps to the glass class, "None" maps to
        // the clean class, and any other value, including null, maps to the default class.
        string bgClass;
        if (string.Equals(background, "Glass", System.StringComparison.OrdinalIgnoreCase))
        {
            bgClass = "SocialMediaGlassIcon";
        }
        else if (string.Equals(background, "None", System.StringComparison.OrdinalIgnoreCase))
        {
            bgClass = "SocialMediaCleanIcon"; // Use clean class for None
        }
        else
        {
            bgClass = "SocialMediaIcon"; // Default
        }

        // Any color other than "White" (ignoring case) restores the recorded original brush rather
        // than applying that color.
        bool isColorWhite = string.Equals(color, "White", System.StringComparison.OrdinalIgnoreCase);

        foreach (var border in root.Children.OfType<Border>())
        {
            // All three background classes are cleared first, so every border ends with exactly
            // one of them whatever its earlier state. This differs from ApplySocialIconStyle,
            // which only swaps two of them.
            border.Classes.Remove("SocialMediaIcon");
            border.Classes.Remove("SocialMediaCleanIcon");
            border.Classes.Remove("SocialMediaGlassIcon");
            border.Classes.Add(bgClass);

            if (border.Child is Icon icon)
            {
                if (isColorWhite)
                {
                    // This uses the same capture-once rule as the Clean style, so either method
                    // can undo white icons set by the other.
                    if (!_originalIconForegrounds.ContainsKey(border))
                    {
                        _originalIconForegrounds[border] = icon.Foreground;
                    }
                    icon.Foreground = global::Avalonia.Media.Brushes.White;
                }
                else
                {
                    if (_originalIconForegrounds.TryGetValue(border, out var originalBrush))
                    {
                        icon.Foreground = originalBrush;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each handler supplies a fixed element id, a display name, a selector for the game's own URL
    /// and the launcher-wide fallback URL.
    /// </summary>
    private void DiscordIcon_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        OpenSocialMediaUrl(
            "discord",
            "Discord",
            currentGame => currentGame?.App?.URLSettings?.DiscordUrl,
            _mainWindow?.LauncherConfigService?.DiscordUrl);
    }

    private void FacebookIcon_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        OpenSocialMediaUrl(
            "facebook",
            "Facebook",
            currentGame => currentGame?.App?.URLSettings?.FacebookUrl,
            _mainWindow?.LauncherConfigService?.FacebookUrl);
    }

    /// <summary>
    /// The selector reads the current app's URL settings. For example, if the game has no Discord
    /// URL (null), the launcher's DiscordUrl is used instead. If both are null, null is passed on
    /// to OpenURL.
    /// </summary>
    private void OpenSocialMediaUrl(string elementId, string elementName,
        Func<Models.App.AppInfo?, string?> gameUrlSelector, string? fallbackUrl)
    {
        var currentGame = _mainWindow?.CurrentApp;
        // The ?? operator falls back only on null, so an empty per-game URL string is used as it
        // is rather than replaced by the launcher value.
        var url = gameUrlSelector(currentGame) ?? fallbackUrl;

        // The category is always "link-social". The element id, the display name and the current
        // app's Id, which may be null, are passed along with the URL.
        Models.Utility.OpenURL(
            url,
            "link-social",
            elementId,
            elementName,
            currentGame?.App?.Id
        );
    }

    /// <summary>
    /// The handlers from here on follow the same pattern as the Discord and Facebook handlers,
    /// differing only in the id, name and URL properties they pass.
    /// </summary>
    private void XIcon_MouseDown(object sender, PointerPressedEventArgs e)
    {
        OpenSocialMediaUrl(
            "x",
            "X (Twitter)",
            currentGame => currentGame?.App?.URLSettings?.XUrl,
            _mainWindow?.LauncherConfigService?.XUrl);
    }

    private void InstagramIcon_MouseDown(object sender, PointerPressedEventArgs e)
    {
        OpenSocialMediaUrl(
            "instagram",
            "Instagram",
            currentGame => currentGame?.App?.URLSettings?.InstagramUrl,
            _mainWindow?.LauncherConfigService?.InstagramUrl);
    }

    private void YouTubeIcon_MouseDown(object sender, PointerPressedEventArgs e)
    {
        OpenSocialMediaUrl(
            "youtube",
            "YouTube",
            currentGame => currentGame?.App?.URLSettings?.YouTubeUrl,
            _mainWindow?.LauncherConfigService?.YouTubeUrl);
    }

    private void TwitchIcon_MouseDown(object sender, PointerPressedEventArgs e)
    {
        OpenSocialMediaUrl(
            "twitch",
            "Twitch",
            currentGame => currentGame?.App?.URLSettings?.TwitchUrl,
            _mainWindow?.LauncherConfigService?.TwitchUrl);
    }

    private void TikTokIcon_MouseDown(object sender, PointerPressedEventArgs e)
    {
        OpenSocialMediaUrl(
            "tiktok",
            "TikTok",
            currentGame => currentGame?.App?.URLSettings?.TikTokUrl,
            _mainWindow?.LauncherConfigService?.TikTokUrl);
    }

    private void PatreonIcon_MouseDown(object sender, PointerPressedEventArgs e)
    {
        OpenSocialMediaUrl(
            "patreon",
            "Patreon",
            currentGame => currentGame?.App?.URLSettings?.PatreonUrl,
            _mainWindow?.LauncherConfigService?.PatreonUrl);
    }

    private void KickstarterIcon_MouseDown(object sender, PointerPressedEventArgs e)
    {
        OpenSocialMediaUrl(
            "kickstarter",
            "Kickstarter",
            currentGame => currentGame?.App?.URLSettings?.KickstarterUrl,
            _mainWindow?.LauncherConfigService?.KickstarterUrl);
    }

    /// <summary>
    /// The first custom link reads CustomLinkUrl, which has no number, while its element id is
    /// "custom-link-1".
    /// </summary>
    private void CustomLinkIcon_MouseDown(object sender, PointerPressedEventArgs e)
    {
        OpenSocialMediaUrl(
            "custom-link-1",
            "Custom Link 1",
            currentGame => currentGame?.App?.URLSettings?.CustomLinkUrl,
            _mainWindow?.LauncherConfigService?.CustomLinkUrl);
    }

    private void CustomLink2Icon_MouseDown(object sender, PointerPressedEventArgs e)
    {
        OpenSocialMediaUrl(
            "custom-link-2",
            "Custom Link 2",
            currentGame => currentGame?.App?.URLSettings?.CustomLink2Url,
            _mainWindow?.LauncherConfigService?.CustomLink2Url);
    }

    private void CustomLink3Icon_MouseDown(object sender, PointerPressedEventArgs e)
    {
        OpenSocialMediaUrl(
            "custom-link-3",
            "Custom Link 3",
            currentGame => currentGame?.App?.URLSettings?.CustomLink3Url,
            _mainWindow?.LauncherConfigService?.CustomLink3Url);
    }

    private void CustomLink4Icon_MouseDown(object sender, PointerPressedEventArgs e)
    {
        OpenSocialMediaUrl(
            "custom-link-4",
            "Custom Link 4",
            currentGame => currentGame?.App?.URLSettings?.CustomLink4Url,
            _mainWindow?.LauncherConfigService?.CustomLink4Url);
    }

    private void CustomLink5Icon_MouseDown(object sender, PointerPressedEventArgs e)
    {
        OpenSocialMediaUrl(
            "custom-link-5",
            "Custom Link 5",
            currentGame => currentGame?.App?.URLSettings?.CustomLink5Url,
            _mainWindow?.LauncherConfigService?.CustomLink5Url);
    }

    private void RedditIcon_MouseDown(object sender, PointerPressedEventArgs e)
    {
        OpenSocialMediaUrl(
            "reddit",
            "Reddit",
            currentGame => currentGame?.App?.URLSettings?.RedditUrl,
            _mainWindow?.LauncherConfigService?.RedditUrl);
    }

    private void TelegramIcon_MouseDown(object sender, PointerPressedEventArgs e)
    {
        OpenSocialMediaUrl(
            "telegram",
            "Telegram",
            currentGame => currentGame?.App?.URLSettings?.TelegramUrl,
            _mainWindow?.LauncherConfigService?.TelegramUrl);
    }

    private void ThreadsIcon_MouseDown(object sender, PointerPressedEventArgs e)
    {
        OpenSocialMediaUrl(
            "threads",
            "Threads",
            currentGame => currentGame?.App?.URLSettings?.ThreadsUrl,
            _mainWindow?.LauncherConfigService?.ThreadsUrl);
    }

    /// <summary>
    /// Bluesky is handled like the others: the game's BlueskyUrl is tried first, then the
    /// launcher-wide value.
    /// </summary>
    private void BlueskyIcon_MouseDown(object sender, PointerPressedEventArgs e)
    {
        OpenSocialMediaUrl(
            "bluesky",
            "Bluesky",
            currentGame => currentGame?.App?.URLSettings?.BlueskyUrl,
            _mainWindow?.LauncherConfigService?.BlueskyUrl);
    }
}
