/*
 * Handles the clicks of the logo dropdown menu and keeps its launcher-update item in step with the
 * update service. Most handlers first close the menu through the view model, then sign out, exit,
 * or open a link through OpenUrl with an analytics id and label. Sign-out ends the Supabase
 * session when the manifest supplies a URL and key, then makes a new sign-in window the desktop
 * main window and closes the old one. Update-service property changes and custom color changes are
 * posted to the UI thread, where UpdateLauncherUpdateUIState sets the item's visibility, text,
 * enabled state, icon and background. Detaching from the logical tree drops the update-service
 * subscription and the localization registration.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Media;
using GameLauncher.Localization;
using GameLauncher.Models;
using GameLauncher.Services.Analytics;
using GameLauncher.Services.Auth;
using System;
using System.ComponentModel;
using GameLauncher.Services.Configuration;
using GameLauncher.Services.Update;
using GameLauncher.ViewModels.Navigation;
using GameLauncher.Views.Auth;
using GameLauncher.Models.Patcher.Manifest;

namespace GameLauncher.Views.Navigation;
using App = global::GameLauncher.App;

public partial class LogoDropdownMenuControl : UserControl, ILocalizable
{
    /// <summary>
    /// The remote sign-out is awaited before the window swap, so an exception from InitializeAsync
    /// or SignOutAsync goes to the catch below and the current window stays open.
    /// </summary>
    private async void MenuItem_Logout_Click(object? sender, RoutedEventArgs e)
    {
        // The click is tracked before any check, so it is counted even when the logout returns
        // early.
        AnalyticsService.TrackUiClick("action-launcher", "sign-out", "Sign Out (Menu)");

        // Close menu first
        CloseMenu();

        // Sign out from Supabase if configured
        try
        {
            App.LogErrorToFile("[LogoDropdownMenu] Logout initiated");

            // Get current window first
            if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            {
                App.LogErrorToFile("[LogoDropdownMenu] ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime");
                // On a non-desktop lifetime no session is ended and no window changes; only the
                // menu has been closed.
                return;
            }

            // Captured before the posted lambda, which reassigns desktop.MainWindow and then still
            // needs the old window to close it.
            var currentWindow = desktop.MainWindow;
            if (currentWindow == null)
            {
                App.LogErrorToFile("[LogoDropdownMenu] desktop.MainWindow is null");
                return;
            }

            App.LogErrorToFile($"[LogoDropdownMenu] Current window type: {currentWindow.GetType().Name}");

            // Sign out from Supabase
            var url = LauncherManifestFunctions.SupabaseUrl;
            var anonKey = LauncherManifestFunctions.SupabaseAnonKey;
            // If either value is null or empty, the remote sign-out is skipped but the window swap
            // below still runs, so the user still reaches the sign-in window.
            if (!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(anonKey))
            {
                var supabaseAuthService = new SupabaseAuthService();
                await supabaseAuthService.InitializeAsync(url, anonKey);
                App.LogErrorToFile("[LogoDropdownMenu] Signing out from Supabase");
                await supabaseAuthService.SignOutAsync();
                App.LogErrorToFile("[LogoDropdownMenu] Sign out successful");
            }

            // Create SignInWindow
            var signInWindow = new SignInWindow();

            // Post to UI thread to ensure window operations happen correctly
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                // Set SignInWindow as the main window FIRST so the app doesn't close when we close MainWindow
                desktop.MainWindow = signInWindow;

                // Show the sign-in window
                signInWindow.Show();

                // Activate it to bring to focus
                signInWindow.Activate();

                // NOW close the MainWindow
                currentWindow.Close();

                App.LogErrorToFile("[LogoDropdownMenu] Logout completed, SignInWindow shown");
            });
        }
        catch (Exception ex)
        {
            // The exception is logged and not rethrown, so the user stays on the current window.
            App.LogErrorToFile($"[LogoDropdownMenu] Logout error: {ex.Message}\n{ex.StackTrace}");
        }
    }

    /// <summary>
    /// The menu is closed before shutdown is requested; on a non-desktop lifetime ExitApplication
    /// does nothing.
    /// </summary>
    private void MenuItem_Exit_Click(object? sender, RoutedEventArgs e)
    {
        AnalyticsService.TrackUiClick("action-launcher", "exit-app", "Exit (Menu)");
        CloseMenu();
        ExitApplication();
    }

    private void MenuItem_Twitter_Click(object? sender, RoutedEventArgs e)
    {
        // Close menu first
        CloseMenu();
        
        // When the config service or its XUrl is null, a built-in address is used. That fallback
        // is non-empty, so the check only skips the link when the configured value is an empty
        // string.
        var xUrl = LauncherConfigService?.XUrl ?? "https://twitter.com/examplestudio";
        if (!string.IsNullOrEmpty(xUrl))
        {
            OpenUrl(xUrl, "menu-x", "X (Menu)");
        }
    }

    private void MenuItem_Discord_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        
        // Same fallback rule as the X item: null config gives the built-in address, and only an
        // empty configured string skips the link.
        var discordUrl = LauncherConfigService?.DiscordUrl ?? "https://discord.gg/examplestudio";
        if (!string.IsNullOrEmpty(discordUrl))
        {
            OpenUrl(discordUrl, "menu-discord", "Discord (Menu)");
        }
    }

    private void MenuItem_Instagram_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        
        // Same fallback rule as the X item.
        var instagramUrl = LauncherConfigService?.InstagramUrl ?? "https://instagram.com/examplestudio";
        if (!string.IsNullOrEmpty(instagramUrl))
        {
            OpenUrl(instagramUrl, "menu-instagram", "Instagram (Menu)");
        }
    }

    private void MenuItem_Facebook_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        
        // Same fallback rule as the X item.
        var facebookUrl = LauncherConfigService?.FacebookUrl ?? "https://facebook.com/examplestudio";
        if (!string.IsNullOrEmpty(facebookUrl))
        {
            OpenUrl(facebookUrl, "menu-facebook", "Facebook (Menu)");
        }
    }

    private void MenuItem_YouTube_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        
        // Same fallback rule as the X item.
        var youTubeUrl = LauncherConfigService?.YouTubeUrl ?? "https://youtube.com/@examplestudio";
        if (!string.IsNullOrEmpty(youTubeUrl))
        {
            OpenUrl(youTubeUrl, "menu-youtube", "YouTube (Menu)");
        }
    }

    private void MenuItem_Twitch_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        
        // Same fallback rule as the X item.
        var twitchUrl = LauncherConfigService?.TwitchUrl ?? "https://twitch.tv/examplestudio";
        if (!string.IsNullOrEmpty(twitchUrl))
        {
            OpenUrl(twitchUrl, "menu-twitch", "Twitch (Menu)");
        }
    }

    private void MenuItem_TikTok_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        
        // Last of the items with a built-in fallback; the handlers below use only the configured
        // value.
        var tiktokUrl = LauncherConfigService?.TikTokUrl ?? "https://tiktok.com/@examplestudio";
        if (!string.IsNullOrEmpty(tiktokUrl))
        {
            OpenUrl(tiktokUrl, "menu-tiktok", "TikTok (Menu)");
        }
    }

    private void MenuItem_Patreon_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        
        // With no fallback, a null or empty PatreonUrl leaves the click with no effect beyond
        // closing the menu.
        var patreonUrl = LauncherConfigService?.PatreonUrl;
        if (!string.IsNullOrEmpty(patreonUrl))
        {
            OpenUrl(patreonUrl, "menu-patreon", "Patreon (Menu)");
        }
    }

    private void MenuItem_Kickstarter_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        
        var kickstarterUrl = LauncherConfigService?.KickstarterUrl;
        if (!string.IsNullOrEmpty(kickstarterUrl))
        {
            OpenUrl(kickstarterUrl, "menu-kickstarter", "Kickstarter (Menu)");
        }
    }

    private void MenuItem_CustomLink_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        
        // Custom links have no fallback either; the analytics ids number them 1 to 5, while this
        // first handler's name has no number.
        var customLinkUrl = LauncherConfigService?.CustomLinkUrl;
        if (!string.IsNullOrEmpty(customLinkUrl))
        {
            OpenUrl(customLinkUrl, "menu-custom-link-1", "Custom Link 1 (Menu)");
        }
    }

    private void MenuItem_CustomLink2_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        
        var customLink2Url = LauncherConfigService?.CustomLink2Url;
        if (!string.IsNullOrEmpty(customLink2Url))
        {
            OpenUrl(customLink2Url, "menu-custom-link-2", "Custom Link 2 (Menu)");
        }
    }

    private void MenuItem_CustomLink3_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        
        var customLink3Url = LauncherConfigService?.CustomLink3Url;
        if (!string.IsNullOrEmpty(customLink3Url))
        {
            OpenUrl(customLink3Url, "menu-custom-link-3", "Custom Link 3 (Menu)");
        }
    }

    private void MenuItem_CustomLink4_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        
        var customLink4Url = LauncherConfigService?.CustomLink4Url;
        if (!string.IsNullOrEmpty(customLink4Url))
        {
            OpenUrl(customLink4Url, "menu-custom-link-4", "Custom Link 4 (Menu)");
        }
    }

    private void MenuItem_CustomLink5_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        
        var customLink5Url = LauncherConfigService?.CustomLink5Url;
        if (!string.IsNullOrEmpty(customLink5Url))
        {
            OpenUrl(customLink5Url, "menu-custom-link-5", "Custom Link 5 (Menu)");
        }
    }

    private void MenuItem_Reddit_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        
        // As with the other configured-only links, a null config service or an empty value opens
        // nothing.
        var redditUrl = LauncherConfigService?.RedditUrl;
        if (!string.IsNullOrEmpty(redditUrl))
        {
            OpenUrl(redditUrl, "menu-reddit", "Reddit (Menu)");
        }
    }

    private void MenuItem_Telegram_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        
        var telegramUrl = LauncherConfigService?.TelegramUrl;
        if (!string.IsNullOrEmpty(telegramUrl))
        {
            OpenUrl(telegramUrl, "menu-telegram", "Telegram (Menu)");
        }
    }

    private void MenuItem_Threads_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        
        var threadsUrl = LauncherConfigService?.ThreadsUrl;
        if (!string.IsNullOrEmpty(threadsUrl))
        {
            OpenUrl(threadsUrl, "menu-threads", "Threads (Menu)");
        }
    }

    private void MenuItem_Bluesky_Click(object? sender, RoutedEventArgs e)
    {
        CloseMenu();
        
        var blueskyUrl = LauncherConfigService?.BlueskyUrl;
        if (!string.IsNullOrEmpty(blueskyUrl))
        {
            OpenUrl(blueskyUrl, "menu-bluesky", "Bluesky (Menu)");
        }
    }

    private void CloseMenu()
    {
        // Use ViewModel to properly toggle state
        _viewModel.CloseMenu();
    }

    /// <summary>
    /// Opens the dialog only when the desktop main window is a MainWindow; while the sign-in window
    /// is the main window, nothing opens. A null or empty initialTab uses the parameterless
    /// constructor.
    /// </summary>
    private void OpenLauncherSettings(string? initialTab = null)
    {
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            if (desktop.MainWindow is MainWindow mainWindow)
            {
                // Open launcher settings window
                var settingsWindow = string.IsNullOrEmpty(initialTab)
                    ? new GameLauncher.Views.LauncherSettingsWindow()
                    : new GameLauncher.Views.LauncherSettingsWindow(initialTab);
                settingsWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // The dialog takes the main window's current size, so it fills the same area when
                // centered on its owner.
                settingsWindow.Height = mainWindow.Bounds.Height;
                settingsWindow.Width = mainWindow.Bounds.Width;
                // The ViewBox dimensions are copied only when both windows expose one, so the
                // dialog's content scales like the main window's.
                if (settingsWindow.ViewBox != null && mainWindow.ViewBox != null)
                {
                    settingsWindow.ViewBox.Width = mainWindow.ViewBox.Width;
                    settingsWindow.ViewBox.Height = mainWindow.ViewBox.Height;
                }
                // ShowDialog's task is not awaited, so this method returns while the dialog is
                // still open.
                settingsWindow.ShowDialog(mainWindow);
            }
        }
    }

    private void OpenUrl(string url, string elementId, string elementName)
    {
        // Every menu link is reported under the fixed "link-menu" category, and the element id and
        // name passed in tell them apart.
        Utility.OpenURL(url, "link-menu", elementId, elementName);
    }

    /// <summary>
    /// Strips a style prefix from an icon class. For example, "fab fa-discord" gives "fa-discord",
    /// "fa-star" is returned unchanged, and null or whitespace gives "fa-link". The match is
    /// ordinal, so "FAS fa-x" or a prefix followed by two spaces is returned as given apart from
    /// the first four characters only in the exact lowercase-plus-one-space case.
    /// </summary>
    private static string ResolveIconValue(string? icon)
    {
        if (string.IsNullOrWhiteSpace(icon))
            return "fa-link";

        if (icon.StartsWith("fas ", StringComparison.Ordinal) ||
            icon.StartsWith("fab ", StringComparison.Ordinal) ||
            icon.StartsWith("far ", StringComparison.Ordinal))
        {
            return icon.Substring(4);
        }

        return icon;
    }

    private void MenuItem_LanvaFen_Click(object? sender, RoutedEventArgs e)
    {
        // Opens a fixed address with its own analytics id rather than a value from
        // LauncherConfigService.
        OpenUrl("https://platform.example/", "menu-gamelauncher-cloud", "Platform Home (Menu)");
    }

    private void ExitApplication()
    {
        // No-op on a non-desktop lifetime.
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.Shutdown();
        }
    }

    protected override void OnDetachedFromLogicalTree(Avalonia.LogicalTree.LogicalTreeAttachmentEventArgs e)
    {
        if (_updateService != null)
        {
            // Unsubscribing stops later update-service changes from posting refreshes for a
            // control that is no longer in the tree.
            _updateService.PropertyChanged -= OnUpdateServicePropertyChanged;
        }
        base.OnDetachedFromLogicalTree(e);
        // Runs after the base detach, so the control stays registered for localization until the
        // base handling finishes.
        LocalizationManager.Unregister(this);
    }

    private void OnUpdateServicePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Any property change triggers a full refresh, and posting it makes the refresh run on the
        // UI thread whatever thread raised the event.
        Avalonia.Threading.Dispatcher.UIThread.Post(UpdateLauncherUpdateUIState);
    }

    public void SetCustomColor(string? hexColor)
    {
        // The field write and the refresh happen together on the UI thread, so a refresh never
        // runs against a half-applied color.
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            // Only the "update available" state uses this color; null brings back the default. For
            // example, setting a color during a download changes nothing visible until the service
            // reports only an available update.
            _customUpdateColor = hexColor;
            UpdateLauncherUpdateUIState();
        });
    }

    /// <summary>
    /// States are checked in priority order: downloading or applying, then error, then ready to
    /// install, then available. For example, with IsUpdateAvailable and HasUpdateError both true,
    /// the item shows the retry state. When no flag is set, the item is hidden and its text and
    /// icon keep their last values.
    /// </summary>
    private void UpdateLauncherUpdateUIState()
    {
        if (_updateService == null)
        {
            // Without a service the item is hidden and its text, icon and color are left as they
            // were.
            _viewModel.IsUpdateAvailable = false;
            return;
        }

        // Show button only when there's something actionable
        var isUpdateActionAvailable = _updateService.IsUpdateAvailable ||
                                      _updateService.IsUpdateReadyToInstall ||
                                      _updateService.IsDownloading ||
                                      _updateService.HasUpdateError;

        _viewModel.IsUpdateAvailable = isUpdateActionAvailable;

        if (_updateService.IsDownloading || _updateService.IsApplyingUpdate)
        {
            _viewModel.UpdateStatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Update_DownloadingLauncherUpdate);
            // The button is disabled while a download or install is running; the branches below
            // enable it again.
            _viewModel.IsUpdateButtonEnabled = false;
            if (UpdateIcon != null)
                UpdateIcon.Value = "fa-spinner";
            ApplyUpdateButtonColor("#555555");
        }
        else if (_updateService.HasUpdateError)
        {
            _viewModel.UpdateStatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_RetryUpdate);
            _viewModel.IsUpdateButtonEnabled = true;
            if (UpdateIcon != null)
                UpdateIcon.Value = "fa-rotate-right";
            // A fixed error color is applied here, and the custom color is ignored.
            ApplyUpdateButtonColor("#F44336");
        }
        else if (_updateService.IsUpdateReadyToInstall)
        {
            _viewModel.UpdateStatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_InstallUpdate);
            _viewModel.IsUpdateButtonEnabled = true;
            if (UpdateIcon != null)
                UpdateIcon.Value = "fa-circle-arrow-up";
            ApplyUpdateButtonColor("#2196F3");
        }
        else if (_updateService.IsUpdateAvailable)
        {
            _viewModel.UpdateStatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_DownloadUpdate);
            _viewModel.IsUpdateButtonEnabled = true;
            if (UpdateIcon != null)
                UpdateIcon.Value = "fa-circle-arrow-up";
            // This is the only state that uses the custom color.
            ApplyUpdateButtonColor(_customUpdateColor ?? "#4CAF50");
        }
    }

    /// <summary>
    /// Does nothing when the menu item is not present. A hex string that Color.TryParse rejects is
    /// ignored, and the previous background stays.
    /// </summary>
    private void ApplyUpdateButtonColor(string hexColor)
    {
        if (MenuItem_LauncherUpdate == null)
            return;

        if (Avalonia.Media.Color.TryParse(hexColor, out var color))
        {
            MenuItem_LauncherUpdate.Background = new SolidColorBrush(color);
        }
    }
}
