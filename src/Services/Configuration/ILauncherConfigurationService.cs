using System.Threading.Tasks;

namespace GameLauncher.Services.Configuration
{
    /// <summary>
    /// Centralized service for managing launcher configuration
    /// </summary>
    public interface ILauncherConfigurationService
    {
        #region Path Properties

        /// <summary>Gets the base path of the launcher directory</summary>
        string LauncherDirectory { get; }

        /// <summary>Gets the Games folder path</summary>
        string MainAppDirectory { get; }

        /// <summary>Gets the self-patcher path</summary>
        string SelfPatcherPath { get; }

        #endregion

        #region Launcher Settings Properties

        /// <summary>Controls whether the launcher runs in offline mode</summary>
        bool OfflineMode { get; set; }

        /// <summary>Controls whether the launcher is currently patching itself</summary>
        bool IsPatchingLauncher { get; set; }

        #endregion

        #region URL Settings Properties

        /// <summary>
        /// Link URLs shown in the launcher. Each one is read-only here and set through UpdateUrls
        /// or UpdateCustomLinks rather than assigned directly.
        /// </summary>
        string MyAccountUrl { get; }
        string WebpageUrl { get; }
        string ForumsUrl { get; }
        string PatchNotesUrl { get; }
        string ReportBugUrl { get; }
        string TermsOfServiceUrl { get; }
        string PrivacyPolicyUrl { get; }
        string SupportUrl { get; }
        string DiscordUrl { get; }
        string FacebookUrl { get; }
        string XUrl { get; }
        string InstagramUrl { get; }
        string YouTubeUrl { get; }
        string TwitchUrl { get; }
        string TikTokUrl { get; }
        string PatreonUrl { get; }
        string KickstarterUrl { get; }
        /// <summary>
        /// Custom link 1 has no Enable flag in this group. Its flag is EnableCustomLinkUrl among
        /// the enable flags below, while links 2 to 5 carry their Enable flag next to their URL,
        /// text and icon.
        /// </summary>
        string CustomLinkUrl { get; }
        string CustomLinkText { get; }
        string CustomLinkIcon { get; }
        string CustomLink2Url { get; }
        string CustomLink2Text { get; }
        string CustomLink2Icon { get; }
        bool EnableCustomLink2Url { get; }
        string CustomLink3Url { get; }
        string CustomLink3Text { get; }
        string CustomLink3Icon { get; }
        bool EnableCustomLink3Url { get; }
        string CustomLink4Url { get; }
        string CustomLink4Text { get; }
        string CustomLink4Icon { get; }
        bool EnableCustomLink4Url { get; }
        string CustomLink5Url { get; }
        string CustomLink5Text { get; }
        string CustomLink5Icon { get; }
        bool EnableCustomLink5Url { get; }
        string RedditUrl { get; }
        string TelegramUrl { get; }
        string ThreadsUrl { get; }
        string BlueskyUrl { get; }
        string StoreUrl { get; }
        string DlcUrl { get; }
        /// <summary>
        /// Custom external link 1 follows the same split. Its flag is EnableCustomExternalLinkUrl
        /// below, and links 2 to 5 keep their flags inline.
        /// </summary>
        string CustomExternalLinkUrl { get; }
        string CustomExternalLinkText { get; }
        string CustomExternalLinkIcon { get; }
        /// <summary>
        /// The numbered custom links 2 to 5 are not parameters of UpdateUrls, so they can only be
        /// filled through UpdateCustomLinks.
        /// </summary>
        string CustomExternalLink2Url { get; }
        string CustomExternalLink2Text { get; }
        string CustomExternalLink2Icon { get; }
        bool EnableCustomExternalLink2Url { get; }
        string CustomExternalLink3Url { get; }
        string CustomExternalLink3Text { get; }
        string CustomExternalLink3Icon { get; }
        bool EnableCustomExternalLink3Url { get; }
        string CustomExternalLink4Url { get; }
        string CustomExternalLink4Text { get; }
        string CustomExternalLink4Icon { get; }
        bool EnableCustomExternalLink4Url { get; }
        string CustomExternalLink5Url { get; }
        string CustomExternalLink5Text { get; }
        string CustomExternalLink5Icon { get; }
        bool EnableCustomExternalLink5Url { get; }

        #endregion

        #region Enable Flags for URL Settings

        /// <summary>
        /// Enable flags pair one-to-one with the URL properties above. Keep the two lists in step
        /// when adding a link.
        /// </summary>
        bool EnableWebsiteUrl { get; }
        bool EnableForumsUrl { get; }
        bool EnableSupportUrl { get; }
        bool EnableReportBugUrl { get; }
        bool EnablePrivacyPolicyUrl { get; }
        bool EnableTermsOfServiceUrl { get; }
        bool EnableMyAccountUrl { get; }
        bool EnablePatchNotesUrl { get; }
        bool EnableDiscordUrl { get; }
        bool EnableFacebookUrl { get; }
        bool EnableXUrl { get; }
        bool EnableInstagramUrl { get; }
        bool EnableYouTubeUrl { get; }
        bool EnableTwitchUrl { get; }
        bool EnableTikTokUrl { get; }
        bool EnablePatreonUrl { get; }
        bool EnableKickstarterUrl { get; }
        bool EnableCustomLinkUrl { get; }
        bool EnableRedditUrl { get; }
        bool EnableTelegramUrl { get; }
        bool EnableThreadsUrl { get; }
        bool EnableBlueskyUrl { get; }
        bool EnableStoreUrl { get; }
        bool EnableDlcUrl { get; }
        bool EnableCustomExternalLinkUrl { get; }

        #endregion

        #region Navigation Visibility Settings

        // Website URL Navigation Settings
        bool WebsiteShowInNavigation { get; }
        /// <summary>
        /// Navigation colours are plain strings. UpdateUrls defaults them to "Default" when the
        /// caller omits them.
        /// </summary>
        string WebsiteNavigationColor { get; }
        bool WebsiteNavigationShowIcon { get; }

        // Forums URL Navigation Settings
        bool ForumsShowInNavigation { get; }
        string ForumsNavigationColor { get; }
        bool ForumsNavigationShowIcon { get; }

        // Support URL Navigation Settings
        bool SupportShowInNavigation { get; }
        string SupportNavigationColor { get; }
        bool SupportNavigationShowIcon { get; }

        // Report Bug URL Navigation Settings
        bool ReportBugShowInNavigation { get; }
        string ReportBugNavigationColor { get; }
        bool ReportBugNavigationShowIcon { get; }

        // Privacy Policy URL Navigation Settings
        bool PrivacyPolicyShowInNavigation { get; }
        string PrivacyPolicyNavigationColor { get; }
        bool PrivacyPolicyNavigationShowIcon { get; }

        // Terms of Service URL Navigation Settings
        bool TermsOfServiceShowInNavigation { get; }
        string TermsOfServiceNavigationColor { get; }
        bool TermsOfServiceNavigationShowIcon { get; }

        // My Account URL Navigation Settings
        bool MyAccountShowInNavigation { get; }
        string MyAccountNavigationColor { get; }
        bool MyAccountNavigationShowIcon { get; }

        // Patch Notes URL Navigation Settings
        bool PatchNotesShowInNavigation { get; }
        string PatchNotesNavigationColor { get; }
        bool PatchNotesNavigationShowIcon { get; }

        // Store URL Navigation Settings
        bool StoreShowInNavigation { get; }
        string StoreNavigationColor { get; }
        bool StoreNavigationShowIcon { get; }

        // DLC URL Navigation Settings
        bool DlcShowInNavigation { get; }
        string DlcNavigationColor { get; }
        bool DlcNavigationShowIcon { get; }

        // Custom External Link 1 Navigation Settings
        bool CustomExternalLinkShowInNavigation { get; }
        /// <summary>
        /// Custom external link 1 has no ShowIcon setting, unlike the named links above it.
        /// </summary>
        string CustomExternalLinkNavigationColor { get; }
        // Custom External Link 2-5 Navigation Settings
        bool CustomExternalLink2ShowInNavigation { get; }
        /// <summary>
        /// Navigation settings for external links 2 to 5 have no counterpart parameter in
        /// UpdateUrls.
        /// </summary>
        string CustomExternalLink2NavigationColor { get; }
        bool CustomExternalLink3ShowInNavigation { get; }
        string CustomExternalLink3NavigationColor { get; }
        bool CustomExternalLink4ShowInNavigation { get; }
        string CustomExternalLink4NavigationColor { get; }
        bool CustomExternalLink5ShowInNavigation { get; }
        string CustomExternalLink5NavigationColor { get; }

        // Home Navigation Settings
        string HomeNavigationIcon { get; }

        // Navigation Icon Only Settings
        bool HomeNavigationIconOnly { get; }
        /// <summary>
        /// UpdateUrls covers icon-only flags for Home and the named links, but not for any custom
        /// external link.
        /// </summary>
        bool WebsiteNavigationIconOnly { get; }
        bool ForumsNavigationIconOnly { get; }
        bool SupportNavigationIconOnly { get; }
        bool ReportBugNavigationIconOnly { get; }
        bool PrivacyPolicyNavigationIconOnly { get; }
        bool TermsOfServiceNavigationIconOnly { get; }
        bool MyAccountNavigationIconOnly { get; }
        bool PatchNotesNavigationIconOnly { get; }
        bool StoreNavigationIconOnly { get; }
        bool DlcNavigationIconOnly { get; }
        bool CustomExternalLinkNavigationIconOnly { get; }
        bool CustomExternalLink2NavigationIconOnly { get; }
        bool CustomExternalLink3NavigationIconOnly { get; }
        bool CustomExternalLink4NavigationIconOnly { get; }
        /// <summary>
        /// The icon-only flags for custom external links 1 to 5 are left untouched by UpdateUrls.
        /// </summary>
        bool CustomExternalLink5NavigationIconOnly { get; }

        #endregion

        #region Content URL Properties

        /// <summary>Current news URL</summary>
        string NewsCurrentUrl { get; set; }

        /// <summary>URL for fetching the main game list</summary>
        string GamesListUrl { get; set; }

        /// <summary>URL for fetching launcher version information</summary>
        string LauncherVersionInfoUrl { get; set; }

        /// <summary>Current launcher version</summary>
        string CurrentLauncherVersion { get; set; }

        #endregion

        #region Button Customization Properties

        /// <summary>Controls whether action buttons are displayed as large pill buttons</summary>
        bool EnableLargeLinkButtons { get; set; }

        /// <summary>Controls whether watermarks are displayed in the library settings dropdown</summary>
        bool ShowSettingsDropdownWatermarks { get; set; }

        /// <summary>Controls whether the About watermark is displayed in the settings pane</summary>
        bool ShowAboutWatermark { get; set; }

        /// <summary>Controls whether the "Check for Update" button is shown in the settings pane</summary>
        bool ShowUpdateInAppSettings { get; set; }

        /// <summary>Controls whether the "Check for Update" button is shown in the top navigation bar</summary>
        bool ShowUpdateInNavBar { get; set; }

        /// <summary>Controls the downloads button position in the top navigation bar</summary>
        string DownloadsButtonPosition { get; set; }

        /// <summary>Controls the downloads button background style</summary>
        string DownloadsButtonBackground { get; set; }

        /// <summary>Controls the downloads button visibility style</summary>
        string DownloadsButtonVisibility { get; set; }

        /// <summary>Controls the navigation selection style</summary>
        string NavSelectionStyle { get; set; }

        /// <summary>Controls alert display location priority</summary>
        string AlertDisplayLocation { get; set; }

        /// <summary>Controls where nav bar alerts are positioned</summary>
        string AlertNavBarPosition { get; set; }

        /// <summary>Controls nav bar alert background</summary>
        string AlertNavBarBackground { get; set; }

        /// <summary>Controls nav bar alert animation</summary>
        string AlertNavBarAnimation { get; set; }

        #endregion

        #region Methods

        /// <summary>Loads the launcher configuration</summary>
        Task InitializeAsync();

        /// <summary>Updates URL settings directly</summary>
        void UpdateUrls(string? myAccount, string? webpage, string? forums, string? patchNotes, string? reportBug,
                        string? termsOfService, string? privacyPolicy, string? support,
                        string? discord, string? facebook, string? x, string? instagram, string? youtube,
                        string? twitch, string? tiktok, string? patreon, string? kickstarter, string? customLink, string? customLinkText,
                        string? reddit, string? telegram, string? threads, string? bluesky,
                        string? store, string? customExternalLink, string? customExternalLinkText, string? dlc,
                        bool enableWebsite, bool enableForums, bool enableSupport,
                        bool enableReportBug, bool enablePrivacyPolicy,
                        bool enableTermsOfService, bool enableMyAccount,
                        bool enablePatchNotes, bool enableDiscord, bool enableFacebook,
                        bool enableX, bool enableInstagram, bool enableYouTube,
                        bool enableTwitch, bool enableTikTok, bool enablePatreon,
                        bool enableKickstarter, bool enableCustomLink,
                        bool enableReddit, bool enableTelegram, bool enableThreads,
                        bool enableBluesky, bool enableStore,
                        bool enableCustomExternalLink, bool enableDlc,
                        // Navigation visibility settings
                        bool websiteShowInNav = false, string websiteNavColor = "Default", bool websiteNavShowIcon = false,
                        bool forumsShowInNav = false, string forumsNavColor = "Default", bool forumsNavShowIcon = false,
                        bool supportShowInNav = false, string supportNavColor = "Default", bool supportNavShowIcon = false,
                        bool reportBugShowInNav = false, string reportBugNavColor = "Default", bool reportBugNavShowIcon = false,
                        bool privacyPolicyShowInNav = false, string privacyPolicyNavColor = "Default", bool privacyPolicyNavShowIcon = false,
                        bool termsOfServiceShowInNav = false, string termsOfServiceNavColor = "Default", bool termsOfServiceNavShowIcon = false,
                        bool myAccountShowInNav = false, string myAccountNavColor = "Default", bool myAccountNavShowIcon = false,
                        bool patchNotesShowInNav = false, string patchNotesNavColor = "Default", bool patchNotesNavShowIcon = false,
                        bool storeShowInNav = false, string storeNavColor = "Default", bool storeNavShowIcon = false,
                        bool dlcShowInNav = false, string dlcNavColor = "Default", bool dlcNavShowIcon = false,
                        bool customExternalLinkShowInNav = false, string customExternalLinkNavColor = "Default",
                        string homeNavigationIcon = "None",
                        // Navigation icon only settings
                        bool homeNavigationIconOnly = false, bool websiteNavIconOnly = false, bool forumsNavIconOnly = false,
                        bool supportNavIconOnly = false, bool reportBugNavIconOnly = false,
                        bool privacyPolicyNavIconOnly = false, bool termsOfServiceNavIconOnly = false,
                        bool myAccountNavIconOnly = false, bool patchNotesNavIconOnly = false,
                        bool storeNavIconOnly = false, bool dlcNavIconOnly = false);

        /// <summary>Updates custom links from URL settings</summary>
        void UpdateCustomLinks(GameLauncher.Models.Patcher.Manifest.LauncherURLSettings urlSettings);

        /// <summary>Applies the download speed limit</summary>
        void ApplyDownloadSpeedLimit();

        /// <summary>Clears all backend-managed UI controlled by URL settings</summary>
        void ClearUI();

        /// <summary>Toggle watermark visibility in settings panel</summary>
        void ApplyWatermarkVisibility(bool showSettingsDropdownWatermarks, bool showAboutWatermark);

        #endregion
    }
}
