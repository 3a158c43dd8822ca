using System;
using Avalonia.Media;
using ReactiveUI;

namespace GameLauncher.ViewModels.App
{
    /// <summary>
    /// ViewModel for social links section in App-Index page.
    /// Each link has a Visible flag that maps 1:1 to its social availability from the API.
    /// </summary>
    public class AppSocialLinksViewModel : ReactiveObject
    {
        /// <summary>
        /// Every social link starts hidden and appears only after a caller sets its flag from the
        /// API availability.
        /// </summary>
        private bool _discordVisible = false;
        private bool _facebookVisible = false;
        private bool _xVisible = false;
        private bool _instagramVisible = false;
        private bool _youTubeVisible = false;
        private bool _twitchVisible = false;
        private bool _tikTokVisible = false;
        private bool _patreonVisible = false;
        private bool _kickstarterVisible = false;
        private bool _customLinkVisible = false;
        private bool _redditVisible = false;
        private bool _telegramVisible = false;
        private bool _threadsVisible = false;

        /// <summary>
        /// Whether Discord link button is visible
        /// </summary>
        public bool DiscordVisible
        {
            get => _discordVisible;
            set => this.RaiseAndSetIfChanged(ref _discordVisible, value);
        }

        /// <summary>
        /// Whether Facebook link button is visible
        /// </summary>
        public bool FacebookVisible
        {
            get => _facebookVisible;
            set => this.RaiseAndSetIfChanged(ref _facebookVisible, value);
        }

        /// <summary>
        /// Whether X (Twitter) link button is visible
        /// </summary>
        public bool XVisible
        {
            get => _xVisible;
            set => this.RaiseAndSetIfChanged(ref _xVisible, value);
        }

        /// <summary>
        /// Whether Instagram link button is visible
        /// </summary>
        public bool InstagramVisible
        {
            get => _instagramVisible;
            set => this.RaiseAndSetIfChanged(ref _instagramVisible, value);
        }

        /// <summary>
        /// Whether YouTube link button is visible
        /// </summary>
        public bool YouTubeVisible
        {
            get => _youTubeVisible;
            set => this.RaiseAndSetIfChanged(ref _youTubeVisible, value);
        }

        /// <summary>
        /// Whether Twitch link button is visible
        /// </summary>
        public bool TwitchVisible
        {
            get => _twitchVisible;
            set => this.RaiseAndSetIfChanged(ref _twitchVisible, value);
        }

        /// <summary>
        /// Whether TikTok link button is visible
        /// </summary>
        public bool TikTokVisible
        {
            get => _tikTokVisible;
            set => this.RaiseAndSetIfChanged(ref _tikTokVisible, value);
        }

        /// <summary>
        /// Whether Patreon link button is visible
        /// </summary>
        public bool PatreonVisible
        {
            get => _patreonVisible;
            set => this.RaiseAndSetIfChanged(ref _patreonVisible, value);
        }

        /// <summary>
        /// Whether Kickstarter link button is visible
        /// </summary>
        public bool KickstarterVisible
        {
            get => _kickstarterVisible;
            set => this.RaiseAndSetIfChanged(ref _kickstarterVisible, value);
        }

        /// <summary>
        /// Whether Custom Link button is visible
        /// </summary>
        public bool CustomLinkVisible
        {
            // This view model shows the custom link as a social button. The mini links section
            // leaves it out because the main links already show it.
            get => _customLinkVisible;
            set => this.RaiseAndSetIfChanged(ref _customLinkVisible, value);
        }

        /// <summary>
        /// Whether Reddit link button is visible
        /// </summary>
        public bool RedditVisible
        {
            get => _redditVisible;
            set => this.RaiseAndSetIfChanged(ref _redditVisible, value);
        }

        /// <summary>
        /// Whether Telegram link button is visible
        /// </summary>
        public bool TelegramVisible
        {
            get => _telegramVisible;
            set => this.RaiseAndSetIfChanged(ref _telegramVisible, value);
        }

        /// <summary>
        /// Whether Threads link button is visible
        /// </summary>
        public bool ThreadsVisible
        {
            get => _threadsVisible;
            set => this.RaiseAndSetIfChanged(ref _threadsVisible, value);
        }
    }
}
