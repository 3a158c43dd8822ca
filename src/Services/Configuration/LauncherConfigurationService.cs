/*
 * Holds the launcher's runtime configuration: link URLs and their enable flags, navigation
 * appearance options, install paths, version text and a few UI-layout switches. Most properties
 * have private setters, so outside code can change them only through UpdateUrls, UpdateCustomLinks
 * and ApplyWatermarkVisibility. InitializeAsync passes this instance to
 * LauncherManifestFunctions.LoadAndApply, and switches to offline mode if that returns false. It
 * then fills in paths, applies the download bandwidth cap to the global PatchParameters and resets
 * the main window's status and progress view models. SetMainWindow must run before InitializeAsync
 * for the UI reset and version text to reach the window, because every window access is
 * null-guarded and is skipped otherwise.
 */
using GameLauncher.Models.Patcher.Manifest;
using System;
using System.Threading.Tasks;
using GameLauncher;
using GameLauncher.Models;
using GameLauncher.Localization;

namespace GameLauncher.Services.Configuration
{
    using App = global::GameLauncher.App;
    /// <summary>
    /// Service instance shared by the launcher. Call SetMainWindow first, then InitializeAsync,
    /// then the Update methods whenever link settings are applied or reapplied.
    /// </summary>
    public class LauncherConfigurationService : ILauncherConfigurationService
    {
        /// <summary>
        /// Stays null until SetMainWindow is called. ClearUI and InitializeAsync go through
        /// null-conditional access, so before that they change no UI and raise no error.
        /// </summary>
        private MainWindow? _mainWindow;

        /// <summary>
        /// InitializeAsync sets this to true when the manifest load reports failure. Nothing in
        /// this class sets it back to false, so a true value survives a second InitializeAsync
        /// call.
        /// </summary>
        public bool OfflineMode { get; set; } = false;
        public bool IsPatchingLauncher { get; set; } = false;

        /// <summary>
        /// Every flag starts false, so a link stays disabled until a configuration is applied. A
        /// flag is copied as given and is not tied to its URL being non-empty. Slots 2–5 of both
        /// custom link families are set by UpdateCustomLinks; every other flag is set by
        /// UpdateUrls.
        /// </summary>
        public bool EnableWebsiteUrl { get; private set; } = false;
        public bool EnableForumsUrl { get; private set; } = false;
        public bool EnableSupportUrl { get; private set; } = false;
        public bool EnableReportBugUrl { get; private set; } = false;
        public bool EnablePrivacyPolicyUrl { get; private set; } = false;
        public bool EnableTermsOfServiceUrl { get; private set; } = false;
        public bool EnableMyAccountUrl { get; private set; } = false;
        public bool EnablePatchNotesUrl { get; private set; } = false;
        public bool EnableDiscordUrl { get; private set; } = false;
        public bool EnableFacebookUrl { get; private set; } = false;
        public bool EnableXUrl { get; private set; } = false;
        public bool EnableInstagramUrl { get; private set; } = false;
        public bool EnableYouTubeUrl { get; private set; } = false;
        public bool EnableTwitchUrl { get; private set; } = false;
        public bool EnableTikTokUrl { get; private set; } = false;
        public bool EnablePatreonUrl { get; private set; } = false;
        public bool EnableKickstarterUrl { get; private set; } = false;
        public bool EnableCustomLinkUrl { get; private set; } = false;
        public bool EnableCustomLink2Url { get; private set; } = false;
        public bool EnableCustomLink3Url { get; private set; } = false;
        public bool EnableCustomLink4Url { get; private set; } = false;
        public bool EnableCustomLink5Url { get; private set; } = false;
        public bool EnableRedditUrl { get; private set; } = false;
        public bool EnableTelegramUrl { get; private set; } = false;
        public bool EnableThreadsUrl { get; private set; } = false;
        public bool EnableBlueskyUrl { get; private set; } = false;
        public bool EnableStoreUrl { get; private set; } = false;
        public bool EnableDlcUrl { get; private set; } = false;
        public bool EnableCustomExternalLinkUrl { get; private set; } = false;
        public bool EnableCustomExternalLink2Url { get; private set; } = false;
        public bool EnableCustomExternalLink3Url { get; private set; } = false;
        public bool EnableCustomExternalLink4Url { get; private set; } = false;
        public bool EnableCustomExternalLink5Url { get; private set; } = false;

        /// <summary>
        /// These flags and their colors are written in groups of three per link by UpdateUrls.
        /// CustomExternalLink slots 2–5 take their navigation flag and color from UpdateCustomLinks
        /// instead.
        /// </summary>
        public bool WebsiteShowInNavigation { get; private set; } = false;
        public bool WebsiteNavigationShowIcon { get; private set; } = false;
        public bool ForumsShowInNavigation { get; private set; } = false;
        public bool ForumsNavigationShowIcon { get; private set; } = false;
        public bool SupportShowInNavigation { get; private set; } = false;
        public bool SupportNavigationShowIcon { get; private set; } = false;
        public bool ReportBugShowInNavigation { get; private set; } = false;
        public bool ReportBugNavigationShowIcon { get; private set; } = false;
        public bool PrivacyPolicyShowInNavigation { get; private set; } = false;
        public bool PrivacyPolicyNavigationShowIcon { get; private set; } = false;
        public bool TermsOfServiceShowInNavigation { get; private set; } = false;
        public bool TermsOfServiceNavigationShowIcon { get; private set; } = false;
        public bool MyAccountShowInNavigation { get; private set; } = false;
        public bool MyAccountNavigationShowIcon { get; private set; } = false;
        public bool PatchNotesShowInNavigation { get; private set; } = false;
        public bool PatchNotesNavigationShowIcon { get; private set; } = false;
        public bool StoreShowInNavigation { get; private set; } = false;
        public bool StoreNavigationShowIcon { get; private set; } = false;
        public bool DlcShowInNavigation { get; private set; } = false;
        public bool DlcNavigationShowIcon { get; private set; } = false;
        /// <summary>
        /// Slot 1 of the custom external links is set by UpdateUrls; slots 2–5 are set by
        /// UpdateCustomLinks.
        /// </summary>
        public bool CustomExternalLinkShowInNavigation { get; private set; } = false;
        public bool CustomExternalLink2ShowInNavigation { get; private set; } = false;
        public bool CustomExternalLink3ShowInNavigation { get; private set; } = false;
        public bool CustomExternalLink4ShowInNavigation { get; private set; } = false;
        public bool CustomExternalLink5ShowInNavigation { get; private set; } = false;

        /// <summary>
        /// Home through Dlc are set by UpdateUrls, which defaults each to false when the argument
        /// is omitted. The five CustomExternalLink entries are set by UpdateCustomLinks.
        /// </summary>
        public bool HomeNavigationIconOnly { get; private set; } = false;
        public bool WebsiteNavigationIconOnly { get; private set; } = false;
        public bool ForumsNavigationIconOnly { get; private set; } = false;
        public bool SupportNavigationIconOnly { get; private set; } = false;
        public bool ReportBugNavigationIconOnly { get; private set; } = false;
        public bool PrivacyPolicyNavigationIconOnly { get; private set; } = false;
        public bool TermsOfServiceNavigationIconOnly { get; private set; } = false;
        public bool MyAccountNavigationIconOnly { get; private set; } = false;
        public bool PatchNotesNavigationIconOnly { get; private set; } = false;
        public bool StoreNavigationIconOnly { get; private set; } = false;
        public bool DlcNavigationIconOnly { get; private set; } = false;
        public bool CustomExternalLinkNavigationIconOnly { get; private set; } = false;
        public bool CustomExternalLink2NavigationIconOnly { get; private set; } = false;
        public bool CustomExternalLink3NavigationIconOnly { get; private set; } = false;
        public bool CustomExternalLink4NavigationIconOnly { get; private set; } = false;
        public bool CustomExternalLink5NavigationIconOnly { get; private set; } = false;

        /// <summary>
        /// These have public setters, so any caller can change them directly. The two watermark
        /// flags are also set together by ApplyWatermarkVisibility.
        /// </summary>
        public bool EnableLargeLinkButtons { get; set; } = false;
        public bool ShowSettingsDropdownWatermarks { get; set; } = false;
        public bool ShowAboutWatermark { get; set; } = false;
        public bool ShowUpdateInAppSettings { get; set; } = false;

        /// <summary>
        /// These stay empty until InitializeAsync runs. InitializeAsync sets MainAppDirectory back
        /// to an empty string on every call.
        /// </summary>
        public string LauncherDirectory { get; private set; } = "";
        public string MainAppDirectory { get; private set; } = "";
        public string SelfPatcherPath { get; private set; } = "";

        /// <summary>
        /// URL strings are never null after an update, because each assignment turns a null input
        /// into an empty string. Consumers can test for emptiness without a null check.
        /// </summary>
        public string MyAccountUrl { get; private set; } = "";
        public string WebpageUrl { get; private set; } = "";
        public string ForumsUrl { get; private set; } = "";
        public string PatchNotesUrl { get; private set; } = "";
        public string ReportBugUrl { get; private set; } = "";
        public string TermsOfServiceUrl { get; private set; } = "";
        public string PrivacyPolicyUrl { get; private set; } = "";
        public string SupportUrl { get; private set; } = "";

        public string DiscordUrl { get; private set; } = "";
        public string FacebookUrl { get; private set; } = "";
        public string XUrl { get; private set; } = "";
        public string InstagramUrl { get; private set; } = "";
        public string YouTubeUrl { get; private set; } = "";
        public string TwitchUrl { get; private set; } = "";
        public string TikTokUrl { get; private set; } = "";
        public string PatreonUrl { get; private set; } = "";
        public string KickstarterUrl { get; private set; } = "";
        /// <summary>
        /// CustomLinkUrl and CustomLinkText come from UpdateUrls, while CustomLinkIcon comes from
        /// UpdateCustomLinks. The two methods write separate properties, so the order of the calls
        /// does not change the final state.
        /// </summary>
        public string CustomLinkUrl { get; private set; } = "";
        public string CustomLinkText { get; private set; } = "";
        /// <summary>
        /// Each icon property starts with this value and is reset to it whenever UpdateCustomLinks
        /// receives a null icon.
        /// </summary>
        public string CustomLinkIcon { get; private set; } = "fas fa-link";
        public string CustomLink2Url { get; private set; } = "";
        public string CustomLink2Text { get; private set; } = "";
        public string CustomLink2Icon { get; private set; } = "fas fa-link";
        public string CustomLink3Url { get; private set; } = "";
        public string CustomLink3Text { get; private set; } = "";
        public string CustomLink3Icon { get; private set; } = "fas fa-link";
        public string CustomLink4Url { get; private set; } = "";
        public string CustomLink4Text { get; private set; } = "";
        public string CustomLink4Icon { get; private set; } = "fas fa-link";
        public string CustomLink5Url { get; private set; } = "";
        public string CustomLink5Text { get; private set; } = "";
        public string CustomLink5Icon { get; private set; } = "fas fa-link";
        public string RedditUrl { get; private set; } = "";
        public string TelegramUrl { get; private set; } = "";
        public string ThreadsUrl { get; private set; } = "";
        public string BlueskyUrl { get; private set; } = "";
        public string StoreUrl { get; private set; } = "";
        public string DlcUrl { get; private set; } = "";
        /// <summary>
        /// As with CustomLink, slot 1's URL and text are set by UpdateUrls and its icon by
        /// UpdateCustomLinks. Slots 2–5 are set entirely by UpdateCustomLinks.
        /// </summary>
        public string CustomExternalLinkUrl { get; private set; } = "";
        public string CustomExternalLinkText { get; private set; } = "";
        public string CustomExternalLinkIcon { get; private set; } = "fas fa-link";
        public string CustomExternalLink2Url { get; private set; } = "";
        public string CustomExternalLink2Text { get; private set; } = "";
        public string CustomExternalLink2Icon { get; private set; } = "fas fa-link";
        public string CustomExternalLink3Url { get; private set; } = "";
        public string CustomExternalLink3Text { get; private set; } = "";
        public string CustomExternalLink3Icon { get; private set; } = "fas fa-link";
        public string CustomExternalLink4Url { get; private set; } = "";
        public string CustomExternalLink4Text { get; private set; } = "";
        public string CustomExternalLink4Icon { get; private set; } = "fas fa-link";
        public string CustomExternalLink5Url { get; private set; } = "";
        public string CustomExternalLink5Text { get; private set; } = "";
        public string CustomExternalLink5Icon { get; private set; } = "fas fa-link";

        /// <summary>
        /// Colors start as "Default", and a null color argument is mapped back to "Default", so
        /// these are never null. HomeNavigationIcon uses "None" the same way.
        /// </summary>
        public string WebsiteNavigationColor { get; private set; } = "Default";
        public string ForumsNavigationColor { get; private set; } = "Default";
        public string SupportNavigationColor { get; private set; } = "Default";
        public string ReportBugNavigationColor { get; private set; } = "Default";
        public string PrivacyPolicyNavigationColor { get; private set; } = "Default";
        public string TermsOfServiceNavigationColor { get; private set; } = "Default";
        public string MyAccountNavigationColor { get; private set; } = "Default";
        public string PatchNotesNavigationColor { get; private set; } = "Default";
        public string StoreNavigationColor { get; private set; } = "Default";
        public string DlcNavigationColor { get; private set; } = "Default";
        public string CustomExternalLinkNavigationColor { get; private set; } = "Default";
        public string CustomExternalLink2NavigationColor { get; private set; } = "Default";
        public string CustomExternalLink3NavigationColor { get; private set; } = "Default";
        public string CustomExternalLink4NavigationColor { get; private set; } = "Default";
        public string CustomExternalLink5NavigationColor { get; private set; } = "Default";
        public string HomeNavigationIcon { get; private set; } = "None";

        /// <summary>
        /// These have public setters, so code outside this class assigns them; InitializeAsync
        /// overwrites only CurrentLauncherVersion.
        /// </summary>
        public string NewsCurrentUrl { get; set; } = "";
        public string GamesListUrl { get; set; } = "";
        public string LauncherVersionInfoUrl { get; set; } = "URL";
        /// <summary>
        /// "-" means InitializeAsync has not yet run. After it runs, the value is either the
        /// detected version or "--" when no version string came back.
        /// </summary>
        public string CurrentLauncherVersion { get; set; } = "-";
        public bool ShowUpdateInNavBar { get; set; } = true;
        public string DownloadsButtonPosition { get; set; } = "Left";
        public string DownloadsButtonBackground { get; set; } = "Glass";
        public string DownloadsButtonVisibility { get; set; } = "Always";
        public string NavSelectionStyle { get; set; } = "Letters";
        public string AlertDisplayLocation { get; set; } = "News";
        public string AlertNavBarPosition { get; set; } = "Right";
        public string AlertNavBarBackground { get; set; } = "None";
        public string AlertNavBarAnimation { get; set; } = "None";

        /// <summary>
        /// Does no work; configuration values appear only after InitializeAsync and the Update
        /// methods run.
        /// </summary>
        public LauncherConfigurationService()
        {
        }

        /// <summary>
        /// Throws ArgumentNullException on null. A later call replaces the stored window, and later
        /// UI resets then go to that window.
        /// </summary>
        public void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow ?? throw new ArgumentNullException(nameof(mainWindow));
        }

        /// <summary>
        /// Runs in a fixed order: load the manifest, set paths, apply the bandwidth cap, reset the
        /// UI, then publish the version. The UI steps depend on SetMainWindow having been called
        /// already.
        /// </summary>
        public async Task InitializeAsync()
        {
            // The load receives this instance and can apply settings through its public members. A
            // false result is the only signal handled here.
            var success = await LauncherManifestFunctions.LoadAndApply(this);
            if (!success)
            {
                // The remaining steps run in offline mode too, so paths, bandwidth and UI reset
                // are set up whether or not the load succeeded.
                OfflineMode = true;
            }

            // AppContext.BaseDirectory is the folder the running application was loaded from, so
            // LauncherDirectory follows the executable and not the current working directory.
            string appDir = AppContext.BaseDirectory;
            LauncherDirectory = appDir;
            MainAppDirectory = "";
            // Asks the patch utilities for the default location of an executable with this file
            // name and stores the path for later use.
            SelfPatcherPath = GameLauncherCore.PatchUtils.GetDefaultSelfPatcherExecutablePath("SelfPatcher.exe");

            // Reads SettingsManager.Settings now, so a speed limit changed after this point takes
            // effect only when ApplyDownloadSpeedLimit is called again.
            ApplyDownloadSpeedLimit();
            // Clears any leftover status text and hides progress bars before the launcher shows
            // its first real state.
            ClearUI();

            // Both null arguments are passed to the version helper. Null or empty output becomes
            // "--", so the version label is never blank.
            string launcherVer = GameLauncherCore.PatchUtils.GetCurrentAppVersion(null, null);
            CurrentLauncherVersion = string.IsNullOrEmpty(launcherVer) ? "--" : launcherVer;

            // Skipped when no window or view model is attached. The version then exists only in
            // CurrentLauncherVersion until something else copies it to the UI.
            if (_mainWindow?.ViewModel != null)
            {
                _mainWindow.ViewModel.LauncherVersionText = CurrentLauncherVersion;
            }
        }

        /// <summary>
        /// Overwrites every property it covers on each call, including the optional navigation
        /// ones. A caller that leaves out an optional argument therefore resets that setting to
        /// false, "Default" or "None"; it does not keep the earlier value. Custom link icons and
        /// link slots 2–5 are left untouched and belong to UpdateCustomLinks.
        /// </summary>
        public void UpdateUrls(string myAccount, string webpage, string forums, string patchNotes, string reportBug,
            string termsOfService, string privacyPolicy, string support,
            string discord, string facebook, string x, string instagram, string youtube,
            string twitch, string tiktok, string patreon, string kickstarter, string customLink, string customLinkText,
            string reddit, string telegram, string threads, string bluesky, string store, string customExternalLink, string customExternalLinkText, string dlc,
            bool enableWebsite, bool enableForums, bool enableSupport, bool enableReportBug,
            bool enablePrivacyPolicy, bool enableTermsOfService, bool enableMyAccount, bool enablePatchNotes,
            bool enableDiscord, bool enableFacebook, bool enableX, bool enableInstagram, bool enableYouTube,
            bool enableTwitch, bool enableTikTok, bool enablePatreon, bool enableKickstarter, bool enableCustomLink,
            bool enableReddit, bool enableTelegram, bool enableThreads, bool enableBluesky, bool enableStore, bool enableCustomExternalLink, bool enableDlc,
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
            string homeNavigationIcon = "None", bool homeNavigationIconOnly = false,
            bool websiteNavIconOnly = false,
            bool forumsNavIconOnly = false,
            bool supportNavIconOnly = false,
            bool reportBugNavIconOnly = false,
            bool privacyPolicyNavIconOnly = false,
            bool termsOfServiceNavIconOnly = false,
            bool myAccountNavIconOnly = false,
            bool patchNotesNavIconOnly = false,
            bool storeNavIconOnly = false,
            bool dlcNavIconOnly = false)
        {
            // Each null URL or text becomes an empty string, so a missing manifest field clears
            // the link and does not leave a stale value.
            MyAccountUrl = myAccount ?? "";
            WebpageUrl = webpage ?? "";
            ForumsUrl = forums ?? "";
            PatchNotesUrl = patchNotes ?? "";
            ReportBugUrl = reportBug ?? "";
            TermsOfServiceUrl = termsOfService ?? "";
            PrivacyPolicyUrl = privacyPolicy ?? "";
            SupportUrl = support ?? "";

            DiscordUrl = discord ?? "";
            FacebookUrl = facebook ?? "";
            XUrl = x ?? "";
            InstagramUrl = instagram ?? "";
            YouTubeUrl = youtube ?? "";
            TwitchUrl = twitch ?? "";
            TikTokUrl = tiktok ?? "";
            PatreonUrl = patreon ?? "";
            KickstarterUrl = kickstarter ?? "";
            CustomLinkUrl = customLink ?? "";
            CustomLinkText = customLinkText ?? "";
            RedditUrl = reddit ?? "";
            TelegramUrl = telegram ?? "";
            ThreadsUrl = threads ?? "";
            BlueskyUrl = bluesky ?? "";
            StoreUrl = store ?? "";
            DlcUrl = dlc ?? "";
            CustomExternalLinkUrl = customExternalLink ?? "";
            CustomExternalLinkText = customExternalLinkText ?? "";

            // Enable flags are copied as given. A link can be enabled while its URL is empty, and
            // any check for that belongs to the code that reads these properties.
            EnableWebsiteUrl = enableWebsite;
            EnableForumsUrl = enableForums;
            EnableSupportUrl = enableSupport;
            EnableReportBugUrl = enableReportBug;
            EnablePrivacyPolicyUrl = enablePrivacyPolicy;
            EnableTermsOfServiceUrl = enableTermsOfService;
            EnableMyAccountUrl = enableMyAccount;
            EnablePatchNotesUrl = enablePatchNotes;

            EnableDiscordUrl = enableDiscord;
            EnableFacebookUrl = enableFacebook;
            EnableXUrl = enableX;
            EnableInstagramUrl = enableInstagram;
            EnableYouTubeUrl = enableYouTube;
            EnableTwitchUrl = enableTwitch;
            EnableTikTokUrl = enableTikTok;
            EnablePatreonUrl = enablePatreon;
            EnableKickstarterUrl = enableKickstarter;
            EnableCustomLinkUrl = enableCustomLink;
            EnableRedditUrl = enableReddit;
            EnableTelegramUrl = enableTelegram;
            EnableThreadsUrl = enableThreads;
            EnableBlueskyUrl = enableBluesky;
            EnableStoreUrl = enableStore;
            EnableDlcUrl = enableDlc;
            EnableCustomExternalLinkUrl = enableCustomExternalLink;

            // Each link gets three values: whether it appears in navigation, its color (null
            // becomes "Default") and whether it shows an icon. For example, passing storeNavColor
            // as null sets StoreNavigationColor to "Default".
            WebsiteShowInNavigation = websiteShowInNav;
            WebsiteNavigationColor = websiteNavColor ?? "Default";
            WebsiteNavigationShowIcon = websiteNavShowIcon;
            ForumsShowInNavigation = forumsShowInNav;
            ForumsNavigationColor = forumsNavColor ?? "Default";
            ForumsNavigationShowIcon = forumsNavShowIcon;
            SupportShowInNavigation = supportShowInNav;
            SupportNavigationColor = supportNavColor ?? "Default";
            SupportNavigationShowIcon = supportNavShowIcon;
            ReportBugShowInNavigation = reportBugShowInNav;
            ReportBugNavigationColor = reportBugNavColor ?? "Default";
            ReportBugNavigationShowIcon = reportBugNavShowIcon;
            PrivacyPolicyShowInNavigation = privacyPolicyShowInNav;
            PrivacyPolicyNavigationColor = privacyPolicyNavColor ?? "Default";
            PrivacyPolicyNavigationShowIcon = privacyPolicyNavShowIcon;
            TermsOfServiceShowInNavigation = termsOfServiceShowInNav;
            TermsOfServiceNavigationColor = termsOfServiceNavColor ?? "Default";
            TermsOfServiceNavigationShowIcon = termsOfServiceNavShowIcon;
            MyAccountShowInNavigation = myAccountShowInNav;
            MyAccountNavigationColor = myAccountNavColor ?? "Default";
            MyAccountNavigationShowIcon = myAccountNavShowIcon;
            PatchNotesShowInNavigation = patchNotesShowInNav;
            PatchNotesNavigationColor = patchNotesNavColor ?? "Default";
            PatchNotesNavigationShowIcon = patchNotesNavShowIcon;
            StoreShowInNavigation = storeShowInNav;
            StoreNavigationColor = storeNavColor ?? "Default";
            StoreNavigationShowIcon = storeNavShowIcon;
            DlcShowInNavigation = dlcShowInNav;
            DlcNavigationColor = dlcNavColor ?? "Default";
            DlcNavigationShowIcon = dlcNavShowIcon;
            // Slot 1 of the custom external links has no show-icon argument here; only its
            // navigation flag and color are set.
            CustomExternalLinkShowInNavigation = customExternalLinkShowInNav;
            CustomExternalLinkNavigationColor = customExternalLinkNavColor ?? "Default";
            // A null home icon falls back to "None", the same value the property starts with.
            HomeNavigationIcon = homeNavigationIcon ?? "None";

            // Home has an icon-only flag but no show-in-navigation flag among these arguments.
            HomeNavigationIconOnly = homeNavigationIconOnly;
            WebsiteNavigationIconOnly = websiteNavIconOnly;
            ForumsNavigationIconOnly = forumsNavIconOnly;
            SupportNavigationIconOnly = supportNavIconOnly;
            ReportBugNavigationIconOnly = reportBugNavIconOnly;
            PrivacyPolicyNavigationIconOnly = privacyPolicyNavIconOnly;
            TermsOfServiceNavigationIconOnly = termsOfServiceNavIconOnly;
            MyAccountNavigationIconOnly = myAccountNavIconOnly;
            PatchNotesNavigationIconOnly = patchNotesNavIconOnly;
            StoreNavigationIconOnly = storeNavIconOnly;
            DlcNavigationIconOnly = dlcNavIconOnly;
        }

        /// <summary>
        /// urlSettings is dereferenced with no null check, so a null argument throws
        /// NullReferenceException before any property changes. Null string members fall back to
        /// empty strings, "fas fa-link" or "Default".
        /// </summary>
        public void UpdateCustomLinks(LauncherURLSettings urlSettings)
        {
            // Sets only the icon for slot 1; its URL, text and enable flag come from UpdateUrls.
            CustomLinkIcon = urlSettings.CustomLinkIcon ?? "fas fa-link";
            CustomLink2Url = urlSettings.CustomLink2Url ?? "";
            CustomLink2Text = urlSettings.CustomLink2Text ?? "";
            CustomLink2Icon = urlSettings.CustomLink2Icon ?? "fas fa-link";
            // Slots 2–5 each take URL, text, icon and enable flag from the same urlSettings
            // object, so one call replaces all of them together.
            EnableCustomLink2Url = urlSettings.EnableCustomLink2Url;
            CustomLink3Url = urlSettings.CustomLink3Url ?? "";
            CustomLink3Text = urlSettings.CustomLink3Text ?? "";
            CustomLink3Icon = urlSettings.CustomLink3Icon ?? "fas fa-link";
            EnableCustomLink3Url = urlSettings.EnableCustomLink3Url;
            CustomLink4Url = urlSettings.CustomLink4Url ?? "";
            CustomLink4Text = urlSettings.CustomLink4Text ?? "";
            CustomLink4Icon = urlSettings.CustomLink4Icon ?? "fas fa-link";
            EnableCustomLink4Url = urlSettings.EnableCustomLink4Url;
            CustomLink5Url = urlSettings.CustomLink5Url ?? "";
            CustomLink5Text = urlSettings.CustomLink5Text ?? "";
            CustomLink5Icon = urlSettings.CustomLink5Icon ?? "fas fa-link";
            EnableCustomLink5Url = urlSettings.EnableCustomLink5Url;

            // Slot 1 of the external links again gets only its icon here. Slots 2–5 also receive
            // their navigation flag and color, since UpdateUrls has no arguments for them.
            CustomExternalLinkIcon = urlSettings.CustomExternalLinkIcon ?? "fas fa-link";
            CustomExternalLink2Url = urlSettings.CustomExternalLink2Url ?? "";
            CustomExternalLink2Text = urlSettings.CustomExternalLink2Text ?? "";
            CustomExternalLink2Icon = urlSettings.CustomExternalLink2Icon ?? "fas fa-link";
            EnableCustomExternalLink2Url = urlSettings.EnableCustomExternalLink2Url;
            CustomExternalLink2ShowInNavigation = urlSettings.CustomExternalLink2ShowInNavigation;
            CustomExternalLink2NavigationColor = urlSettings.CustomExternalLink2NavigationColor ?? "Default";
            CustomExternalLink3Url = urlSettings.CustomExternalLink3Url ?? "";
            CustomExternalLink3Text = urlSettings.CustomExternalLink3Text ?? "";
            CustomExternalLink3Icon = urlSettings.CustomExternalLink3Icon ?? "fas fa-link";
            EnableCustomExternalLink3Url = urlSettings.EnableCustomExternalLink3Url;
            CustomExternalLink3ShowInNavigation = urlSettings.CustomExternalLink3ShowInNavigation;
            CustomExternalLink3NavigationColor = urlSettings.CustomExternalLink3NavigationColor ?? "Default";
            CustomExternalLink4Url = urlSettings.CustomExternalLink4Url ?? "";
            CustomExternalLink4Text = urlSettings.CustomExternalLink4Text ?? "";
            CustomExternalLink4Icon = urlSettings.CustomExternalLink4Icon ?? "fas fa-link";
            EnableCustomExternalLink4Url = urlSettings.EnableCustomExternalLink4Url;
            CustomExternalLink4ShowInNavigation = urlSettings.CustomExternalLink4ShowInNavigation;
            CustomExternalLink4NavigationColor = urlSettings.CustomExternalLink4NavigationColor ?? "Default";
            CustomExternalLink5Url = urlSettings.CustomExternalLink5Url ?? "";
            CustomExternalLink5Text = urlSettings.CustomExternalLink5Text ?? "";
            CustomExternalLink5Icon = urlSettings.CustomExternalLink5Icon ?? "fas fa-link";
            EnableCustomExternalLink5Url = urlSettings.EnableCustomExternalLink5Url;
            CustomExternalLink5ShowInNavigation = urlSettings.CustomExternalLink5ShowInNavigation;
            CustomExternalLink5NavigationColor = urlSettings.CustomExternalLink5NavigationColor ?? "Default";
            // Icon-only flags for all five external slots, slot 1 included, come from here and not
            // from UpdateUrls.
            CustomExternalLinkNavigationIconOnly = urlSettings.CustomExternalLinkNavigationIconOnly;
            CustomExternalLink2NavigationIconOnly = urlSettings.CustomExternalLink2NavigationIconOnly;
            CustomExternalLink3NavigationIconOnly = urlSettings.CustomExternalLink3NavigationIconOnly;
            CustomExternalLink4NavigationIconOnly = urlSettings.CustomExternalLink4NavigationIconOnly;
            CustomExternalLink5NavigationIconOnly = urlSettings.CustomExternalLink5NavigationIconOnly;
        }

        /// <summary>
        /// Sets both watermark flags in one call. It has the same effect as assigning the two
        /// public properties directly.
        /// </summary>
        public void ApplyWatermarkVisibility(bool showSettingsDropdownWatermarks, bool showAboutWatermark)
        {
            ShowSettingsDropdownWatermarks = showSettingsDropdownWatermarks;
            ShowAboutWatermark = showAboutWatermark;
        }

        /// <summary>
        /// Turns the user's megabytes-per-second setting into the bytes-per-second cap in the
        /// global PatchParameters, which affects every later download. Zero or negative means no
        /// cap. Positive values use decimal megabytes, so 2.5 becomes 2,500,000 bytes per second.
        /// </summary>
        public void ApplyDownloadSpeedLimit()
        {
            var maxSpeedMBps = SettingsManager.Settings.MaxDownloadSpeedMBps;

            if (maxSpeedMBps <= 0)
            {
                // Zero is written for both zero and negative settings, and the log entry calls it
                // unlimited.
                GameLauncherCore.PatchParameters.MaxBandwidthBytesPerSecond = 0;
                App.LogErrorToFile($"Download speed: Unlimited");
            }
            else
            {
                // The cast to long drops any fraction. For example, 0.75 MB/s becomes 750,000
                // bytes per second exactly, and 1.0000004 MB/s becomes 1,000,000 bytes per second.
                GameLauncherCore.PatchParameters.MaxBandwidthBytesPerSecond = (long)(maxSpeedMBps * 1_000_000.0);
                // Writes the applied limit in MB/s to the log file through App.LogErrorToFile,
                // even though it is not an error.
                App.LogErrorToFile($"Download speed limit applied: {maxSpeedMBps} MB/s");
            }
        }

        /// <summary>
        /// Resets each status and progress view model on its own. Each block has its own null
        /// check, so a layout that lacks a panel skips only that block. Running it again leaves the
        /// same state.
        /// </summary>
        public void ClearUI()
        {
            // Empties the top status text and both file-count strings. The bottom-panel status
            // further down hides its counts through visibility flags instead.
            if (_mainWindow?.StatusTextVM != null)
            {
                _mainWindow.StatusTextVM.ProgressTextDetail = "";
                _mainWindow.StatusTextVM.StatusText = "";
                _mainWindow.StatusTextVM.FilesProcessedCount = "";
                _mainWindow.StatusTextVM.FilesDownloadedCount = "";
            }
            // Replaces any news text with the localized no-news message, so the panel shows that
            // message until news is loaded.
            if (_mainWindow?.NewsSlideshow?.ViewModel != null)
            {
                _mainWindow.NewsSlideshow.ViewModel.News_Content = DesktopLocalization.Get(DesktopLocalizationID.Desktop_MainUI_NoNewsAtTheMoment);
            }
            // Hides the region and version text in the left panel.
            if (_mainWindow?.LeftPanelVM != null)
            {
                _mainWindow.LeftPanelVM.RegionVersionTextVisible = false;
            }
            // Hides both progress bars and sets their values to zero. The percentage text becomes
            // empty, not "0%".
            if (_mainWindow?.ProgressIndicatorVM != null)
            {
                _mainWindow.ProgressIndicatorVM.OverallProgressBarVisible = false;
                _mainWindow.ProgressIndicatorVM.SingleProcessProgressBarVisible = false;
                _mainWindow.ProgressIndicatorVM.OverallProgressText = "";
                _mainWindow.ProgressIndicatorVM.SingleProcessProgressBarValue = 0;
                _mainWindow.ProgressIndicatorVM.OverallProgressBarValue = 0;
            }
            // IsVisible hides the whole horizontal bar, and its inner bars and status text are
            // hidden as well. Its text resets to "0%", so the bar reads correctly if it is shown
            // before any progress arrives.
            if (_mainWindow?.HorizontalProgressBarVM != null)
            {
                _mainWindow.HorizontalProgressBarVM.IsVisible = false;
                _mainWindow.HorizontalProgressBarVM.OverallProgressBarVisible = false;
                _mainWindow.HorizontalProgressBarVM.SingleProcessProgressBarVisible = false;
                _mainWindow.HorizontalProgressBarVM.OverallProgressText = "0%";
                _mainWindow.HorizontalProgressBarVM.OverallProgressValue = 0;
                _mainWindow.HorizontalProgressBarVM.SingleProcessProgressValue = 0;
                _mainWindow.HorizontalProgressBarVM.StatusText = "";
                _mainWindow.HorizontalProgressBarVM.StatusTextVisible = false;
            }
            // Gets the same reset as the horizontal bar, field for field.
            if (_mainWindow?.BottomPanelProgressBarVM != null)
            {
                _mainWindow.BottomPanelProgressBarVM.IsVisible = false;
                _mainWindow.BottomPanelProgressBarVM.OverallProgressBarVisible = false;
                _mainWindow.BottomPanelProgressBarVM.SingleProcessProgressBarVisible = false;
                _mainWindow.BottomPanelProgressBarVM.OverallProgressText = "0%";
                _mainWindow.BottomPanelProgressBarVM.OverallProgressValue = 0;
                _mainWindow.BottomPanelProgressBarVM.SingleProcessProgressValue = 0;
                _mainWindow.BottomPanelProgressBarVM.StatusText = "";
                _mainWindow.BottomPanelProgressBarVM.StatusTextVisible = false;
            }
            // Gets the same reset as the main progress indicator: bars hidden, values zero, text
            // empty.
            if (_mainWindow?.BottomPanelProgressIndicatorVM != null)
            {
                _mainWindow.BottomPanelProgressIndicatorVM.OverallProgressBarVisible = false;
                _mainWindow.BottomPanelProgressIndicatorVM.SingleProcessProgressBarVisible = false;
                _mainWindow.BottomPanelProgressIndicatorVM.OverallProgressText = "";
                _mainWindow.BottomPanelProgressIndicatorVM.SingleProcessProgressBarValue = 0;
                _mainWindow.BottomPanelProgressIndicatorVM.OverallProgressBarValue = 0;
            }

            // Clears the bottom status text and hides its detail and file-count parts. The count
            // strings here are left as they are and are only hidden.
            if (_mainWindow?.BottomPanelStatusTextVM != null)
            {
                _mainWindow.BottomPanelStatusTextVM.StatusText = "";
                _mainWindow.BottomPanelStatusTextVM.StatusTextVisible = false;
                _mainWindow.BottomPanelStatusTextVM.ProgressTextDetailVisible = false;
                _mainWindow.BottomPanelStatusTextVM.FilesDownloadedCountVisible = false;
                _mainWindow.BottomPanelStatusTextVM.FilesProcessedCountVisible = false;
            }
        }
    }
}
