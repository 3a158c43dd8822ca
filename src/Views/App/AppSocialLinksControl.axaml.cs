/*
 * Shows a row of social and custom link buttons for whichever app the main window currently has
 * selected, and opens the matching URL when one is clicked. A button is visible only if its URL
 * setting is enabled and not empty. The constructor binds a new view model, looks up the desktop
 * main window as a fallback and computes visibility once. SetMainWindow and RefreshVisibility
 * compute it again, because nothing here watches the selected app, so callers must refresh after
 * the app or its URL settings change. Each click handler reads the current app at click time, not
 * from the state used when visibility was last computed.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using GameLauncher.ViewModels.App;

namespace GameLauncher.Views.App
{
    public partial class AppSocialLinksControl : UserControl
    {
        /// <summary>
        /// Used only as the DataContext; no other member of this class reads it after the
        /// constructor.
        /// </summary>
        private readonly AppSocialLinksViewModel _viewModel;
        /// <summary>
        /// Nullable because the lifetime lookup can fail. Every reader goes through ?., so a null
        /// window hides all buttons and makes clicks pass a null URL and id.
        /// </summary>
        private MainWindow? _mainWindow;

        public AppSocialLinksControl()
        {
            // Must run before UpdateVisibility so the named button fields are already populated
            // when their IsVisible is set.
            InitializeComponent();
            _viewModel = new AppSocialLinksViewModel();
            DataContext = _viewModel;
            // Each 'as' cast yields null if the lifetime is not a classic desktop one or the main
            // window is not a MainWindow. The window may also not be assigned yet while this
            // control is being built, which SetMainWindow covers.
            _mainWindow = (Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow as MainWindow;
            // With no window found, this hides every button.
            UpdateVisibility();
        }

        /// <summary>
        /// Replaces whatever the constructor found and recomputes at once, so the buttons match
        /// this window's current app.
        /// </summary>
        public void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            UpdateVisibility();
        }

        /// <summary>
        /// Each button's visibility is its Enable flag AND a non-empty URL. For example,
        /// EnableDiscordUrl true with DiscordUrl "" gives hidden, and EnableDiscordUrl false with a
        /// URL set also gives hidden. Each named control is null-checked, so a control that is
        /// absent just skips its line.
        /// </summary>
        private void UpdateVisibility()
        {
            var app = _mainWindow?.CurrentApp;
            // The whole chain of window, current app, App and URLSettings must be non-null. A null
            // at any link falls to the else branch.
            if (app?.App?.URLSettings != null)
            {
                var urlSettings = app.App.URLSettings;
                if (DiscordButton != null)
                    DiscordButton.IsVisible = urlSettings.EnableDiscordUrl && !string.IsNullOrEmpty(urlSettings.DiscordUrl);
                if (FacebookButton != null)
                    FacebookButton.IsVisible = urlSettings.EnableFacebookUrl && !string.IsNullOrEmpty(urlSettings.FacebookUrl);
                if (XButton != null)
                    XButton.IsVisible = urlSettings.EnableXUrl && !string.IsNullOrEmpty(urlSettings.XUrl);
                if (InstagramButton != null)
                    InstagramButton.IsVisible = urlSettings.EnableInstagramUrl && !string.IsNullOrEmpty(urlSettings.InstagramUrl);
                if (YouTubeButton != null)
                    YouTubeButton.IsVisible = urlSettings.EnableYouTubeUrl && !string.IsNullOrEmpty(urlSettings.YouTubeUrl);
                if (TwitchButton != null)
                    TwitchButton.IsVisible = urlSettings.EnableTwitchUrl && !string.IsNullOrEmpty(urlSettings.TwitchUrl);
                if (TikTokButton != null)
                    TikTokButton.IsVisible = urlSettings.EnableTikTokUrl && !string.IsNullOrEmpty(urlSettings.TikTokUrl);
                if (PatreonButton != null)
                    PatreonButton.IsVisible = urlSettings.EnablePatreonUrl && !string.IsNullOrEmpty(urlSettings.PatreonUrl);
                if (KickstarterButton != null)
                    KickstarterButton.IsVisible = urlSettings.EnableKickstarterUrl && !string.IsNullOrEmpty(urlSettings.KickstarterUrl);
                // The first custom slot reads the unnumbered CustomLinkUrl and EnableCustomLinkUrl
                // properties; slots 2 to 5 use numbered names.
                if (CustomLinkButton != null)
                    CustomLinkButton.IsVisible = urlSettings.EnableCustomLinkUrl && !string.IsNullOrEmpty(urlSettings.CustomLinkUrl);
                if (CustomLink2Button != null)
                    CustomLink2Button.IsVisible = urlSettings.EnableCustomLink2Url && !string.IsNullOrEmpty(urlSettings.CustomLink2Url);
                if (CustomLink3Button != null)
                    CustomLink3Button.IsVisible = urlSettings.EnableCustomLink3Url && !string.IsNullOrEmpty(urlSettings.CustomLink3Url);
                if (CustomLink4Button != null)
                    CustomLink4Button.IsVisible = urlSettings.EnableCustomLink4Url && !string.IsNullOrEmpty(urlSettings.CustomLink4Url);
                if (CustomLink5Button != null)
                    CustomLink5Button.IsVisible = urlSettings.EnableCustomLink5Url && !string.IsNullOrEmpty(urlSettings.CustomLink5Url);
                if (RedditButton != null)
                    RedditButton.IsVisible = urlSettings.EnableRedditUrl && !string.IsNullOrEmpty(urlSettings.RedditUrl);
                if (TelegramButton != null)
                    TelegramButton.IsVisible = urlSettings.EnableTelegramUrl && !string.IsNullOrEmpty(urlSettings.TelegramUrl);
                if (ThreadsButton != null)
                    ThreadsButton.IsVisible = urlSettings.EnableThreadsUrl && !string.IsNullOrEmpty(urlSettings.ThreadsUrl);
            }
            else
            {
                // Hides all seventeen buttons, so links shown for a previously selected app do not
                // stay visible once the settings are unavailable.
                if (DiscordButton != null) DiscordButton.IsVisible = false;
                if (FacebookButton != null) FacebookButton.IsVisible = false;
                if (XButton != null) XButton.IsVisible = false;
                if (InstagramButton != null) InstagramButton.IsVisible = false;
                if (YouTubeButton != null) YouTubeButton.IsVisible = false;
                if (TwitchButton != null) TwitchButton.IsVisible = false;
                if (TikTokButton != null) TikTokButton.IsVisible = false;
                if (PatreonButton != null) PatreonButton.IsVisible = false;
                if (KickstarterButton != null) KickstarterButton.IsVisible = false;
                if (CustomLinkButton != null) CustomLinkButton.IsVisible = false;
                if (CustomLink2Button != null) CustomLink2Button.IsVisible = false;
                if (CustomLink3Button != null) CustomLink3Button.IsVisible = false;
                if (CustomLink4Button != null) CustomLink4Button.IsVisible = false;
                if (CustomLink5Button != null) CustomLink5Button.IsVisible = false;
                if (RedditButton != null) RedditButton.IsVisible = false;
                if (TelegramButton != null) TelegramButton.IsVisible = false;
                if (ThreadsButton != null) ThreadsButton.IsVisible = false;
            }
        }

        /// <summary>
        /// Public entry point for callers outside the control; it does nothing beyond
        /// UpdateVisibility.
        /// </summary>
        public void RefreshVisibility()
        {
            UpdateVisibility();
        }

        /// <summary>
        /// Every handler follows this pattern. It fetches the current app now, then passes OpenURL
        /// the URL, the fixed category "link-social", a lowercase key, a display label and the app
        /// id. A null anywhere in the chain passes null for the URL and id.
        /// </summary>
        private void DiscordButton_Click(object? sender, RoutedEventArgs e)
        {
            var app = _mainWindow?.CurrentApp;
            GameLauncher.Models.Utility.OpenURL(app?.App?.URLSettings?.DiscordUrl, "link-social", "discord", "Discord", app?.App?.Id);
        }

        private void FacebookButton_Click(object? sender, RoutedEventArgs e)
        {
            var app = _mainWindow?.CurrentApp;
            GameLauncher.Models.Utility.OpenURL(app?.App?.URLSettings?.FacebookUrl, "link-social", "facebook", "Facebook", app?.App?.Id);
        }

        private void XButton_Click(object? sender, RoutedEventArgs e)
        {
            var app = _mainWindow?.CurrentApp;
            // The display label "X (Twitter)" differs from the key "x"; other networks use the
            // same word for both apart from case.
            GameLauncher.Models.Utility.OpenURL(app?.App?.URLSettings?.XUrl, "link-social", "x", "X (Twitter)", app?.App?.Id);
        }

        private void InstagramButton_Click(object? sender, RoutedEventArgs e)
        {
            var app = _mainWindow?.CurrentApp;
            GameLauncher.Models.Utility.OpenURL(app?.App?.URLSettings?.InstagramUrl, "link-social", "instagram", "Instagram", app?.App?.Id);
        }

        private void YouTubeButton_Click(object? sender, RoutedEventArgs e)
        {
            var app = _mainWindow?.CurrentApp;
            GameLauncher.Models.Utility.OpenURL(app?.App?.URLSettings?.YouTubeUrl, "link-social", "youtube", "YouTube", app?.App?.Id);
        }

        private void TwitchButton_Click(object? sender, RoutedEventArgs e)
        {
            var app = _mainWindow?.CurrentApp;
            GameLauncher.Models.Utility.OpenURL(app?.App?.URLSettings?.TwitchUrl, "link-social", "twitch", "Twitch", app?.App?.Id);
        }

        private void TikTokButton_Click(object? sender, RoutedEventArgs e)
        {
            var app = _mainWindow?.CurrentApp;
            GameLauncher.Models.Utility.OpenURL(app?.App?.URLSettings?.TikTokUrl, "link-social", "tiktok", "TikTok", app?.App?.Id);
        }

        private void PatreonButton_Click(object? sender, RoutedEventArgs e)
        {
            var app = _mainWindow?.CurrentApp;
            GameLauncher.Models.Utility.OpenURL(app?.App?.URLSettings?.PatreonUrl, "link-social", "patreon", "Patreon", app?.App?.Id);
        }

        private void KickstarterButton_Click(object? sender, RoutedEventArgs e)
        {
            var app = _mainWindow?.CurrentApp;
            GameLauncher.Models.Utility.OpenURL(app?.App?.URLSettings?.KickstarterUrl, "link-social", "kickstarter", "Kickstarter", app?.App?.Id);
        }

        private void CustomLinkButton_Click(object? sender, RoutedEventArgs e)
        {
            var app = _mainWindow?.CurrentApp;
            // Custom keys are numbered from 1 ("custom-link-1") even though the property for this
            // slot carries no number.
            GameLauncher.Models.Utility.OpenURL(app?.App?.URLSettings?.CustomLinkUrl, "link-social", "custom-link-1", "Custom Link 1", app?.App?.Id);
        }

        private void CustomLink2Button_Click(object? sender, RoutedEventArgs e)
        {
            var app = _mainWindow?.CurrentApp;
            // Keys and labels for slots 2 to 5 follow the same numbering as their property names.
            GameLauncher.Models.Utility.OpenURL(app?.App?.URLSettings?.CustomLink2Url, "link-social", "custom-link-2", "Custom Link 2", app?.App?.Id);
        }

        private void CustomLink3Button_Click(object? sender, RoutedEventArgs e)
        {
            var app = _mainWindow?.CurrentApp;
            GameLauncher.Models.Utility.OpenURL(app?.App?.URLSettings?.CustomLink3Url, "link-social", "custom-link-3", "Custom Link 3", app?.App?.Id);
        }

        private void CustomLink4Button_Click(object? sender, RoutedEventArgs e)
        {
            var app = _mainWindow?.CurrentApp;
            GameLauncher.Models.Utility.OpenURL(app?.App?.URLSettings?.CustomLink4Url, "link-social", "custom-link-4", "Custom Link 4", app?.App?.Id);
        }

        private void CustomLink5Button_Click(object? sender, RoutedEventArgs e)
        {
            var app = _mainWindow?.CurrentApp;
            GameLauncher.Models.Utility.OpenURL(app?.App?.URLSettings?.CustomLink5Url, "link-social", "custom-link-5", "Custom Link 5", app?.App?.Id);
        }

        private void RedditButton_Click(object? sender, RoutedEventArgs e)
        {
            var app = _mainWindow?.CurrentApp;
            // Reddit, Telegram and Threads come after the custom slots here, matching their order
            // in both branches of UpdateVisibility.
            GameLauncher.Models.Utility.OpenURL(app?.App?.URLSettings?.RedditUrl, "link-social", "reddit", "Reddit", app?.App?.Id);
        }

        private void TelegramButton_Click(object? sender, RoutedEventArgs e)
        {
            var app = _mainWindow?.CurrentApp;
            GameLauncher.Models.Utility.OpenURL(app?.App?.URLSettings?.TelegramUrl, "link-social", "telegram", "Telegram", app?.App?.Id);
        }

        private void ThreadsButton_Click(object? sender, RoutedEventArgs e)
        {
            var app = _mainWindow?.CurrentApp;
            // A new link needs a named button, a line in each branch of UpdateVisibility and a
            // handler like this one. Leaving out the else-branch line would keep that button
            // visible when no settings are available.
            GameLauncher.Models.Utility.OpenURL(app?.App?.URLSettings?.ThreadsUrl, "link-social", "threads", "Threads", app?.App?.Id);
        }
    }
}
