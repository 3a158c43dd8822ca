/*
 * Holds the bindable state of a dropdown menu opened from a logo: whether it is open, update
 * availability and update button appearance, per-entry visibility flags, custom link labels and
 * icons, separator visibility and the menu's display texts. Every property stores its value
 * through RaiseAndSetIfChanged, so views bound to it are updated only on a real change.
 * ToggleMenu, OpenMenu and CloseMenu all drive the single IsMenuOpen flag. The constructor needs
 * no setup call. UpdateLocalization replaces the English default labels in a single positional
 * call. Visibility flags all start false, so no optional entry appears until a caller sets it.
 */
using ReactiveUI;

namespace GameLauncher.ViewModels.Navigation
{
    public class LogoDropdownMenuViewModel : ReactiveObject
    {
        private bool _isMenuOpen;
        private bool _isUpdateAvailable;
        /// <summary>
        /// The update status text and the background colour have no initializer, so they are null
        /// until some caller assigns them. Bound views receive null before that.
        /// </summary>
        private string _updateStatusText;
        /// <summary>
        /// The colour is held as a string rather than a brush, so converting it into a brush is
        /// left to whatever binds it.
        /// </summary>
        private string _updateButtonBackgroundColor;
        private bool _isUpdateButtonEnabled;

        public bool IsMenuOpen
        {
            get => _isMenuOpen;
            set => this.RaiseAndSetIfChanged(ref _isMenuOpen, value);
        }

        public bool IsUpdateAvailable
        {
            get => _isUpdateAvailable;
            set => this.RaiseAndSetIfChanged(ref _isUpdateAvailable, value);
        }

        public string UpdateStatusText
        {
            get => _updateStatusText;
            set => this.RaiseAndSetIfChanged(ref _updateStatusText, value);
        }

        public string UpdateButtonBackgroundColor
        {
            get => _updateButtonBackgroundColor;
            set => this.RaiseAndSetIfChanged(ref _updateButtonBackgroundColor, value);
        }

        public bool IsUpdateButtonEnabled
        {
            get => _isUpdateButtonEnabled;
            set => this.RaiseAndSetIfChanged(ref _isUpdateButtonEnabled, value);
        }

        /// <summary>
        /// None of these flags is initialized, so each starts false and every optional menu entry
        /// is hidden until a caller turns it on.
        /// </summary>
        private bool _isAccountVisible;
        private bool _isSupportVisible;
        private bool _isReportBugVisible;
        private bool _isPatchNotesVisible;
        private bool _isWebsiteVisible;
        private bool _isForumsVisible;
        private bool _isPrivacyPolicyVisible;
        private bool _isTermsOfServiceVisible;
        private bool _isSocialMediaVisible;
        private bool _isDiscordVisible;
        private bool _isXVisible;
        private bool _isInstagramVisible;
        private bool _isFacebookVisible;
        private bool _isYouTubeVisible;
        private bool _isTwitchVisible;
        private bool _isTikTokVisible;
        private bool _isPatreonVisible;
        private bool _isKickstarterVisible;
        private bool _isCustomLinkVisible;
        private bool _isCustomLink2Visible;
        private bool _isCustomLink3Visible;
        private bool _isCustomLink4Visible;
        private bool _isCustomLink5Visible;
        private bool _isRedditVisible;
        private bool _isTelegramVisible;
        private bool _isThreadsVisible;
        private bool _isBlueskyVisible;

        /// <summary>
        /// The custom link texts start null while their icons default to a generic link icon class,
        /// so an entry switched visible before its text is set shows the icon with no label.
        /// </summary>
        private string _customLinkText;
        private string _customLinkIcon = "fas fa-link";
        private string _customLink2Text;
        private string _customLink2Icon = "fas fa-link";
        private string _customLink3Text;
        private string _customLink3Icon = "fas fa-link";
        private string _customLink4Text;
        private string _customLink4Icon = "fas fa-link";
        private string _customLink5Text;
        private string _customLink5Icon = "fas fa-link";

        private bool _isSeparatorAfterSettingsVisible;
        private bool _isSeparatorAfterAccountGroupVisible;
        private bool _isSeparatorAfterWebsiteGroupVisible;
        private bool _isSeparatorBeforeSocialMediaVisible;
        private bool _isLogoutVisible;
        private bool _isSeparatorBeforeLogoutVisible;
        /// <summary>
        /// The explicit false here only restates the default of a bool field.
        /// </summary>
        private bool _isSettingsDropdownWatermarksVisible = false;

        /// <summary>
        /// Each property follows the same pattern: the getter returns the backing field and the
        /// setter raises PropertyChanged only when the new value differs from the stored one.
        /// </summary>
        public bool IsAccountVisible { get => _isAccountVisible; set => this.RaiseAndSetIfChanged(ref _isAccountVisible, value); }
        public bool IsSupportVisible { get => _isSupportVisible; set => this.RaiseAndSetIfChanged(ref _isSupportVisible, value); }
        public bool IsReportBugVisible { get => _isReportBugVisible; set => this.RaiseAndSetIfChanged(ref _isReportBugVisible, value); }
        public bool IsPatchNotesVisible { get => _isPatchNotesVisible; set => this.RaiseAndSetIfChanged(ref _isPatchNotesVisible, value); }
        public bool IsWebsiteVisible { get => _isWebsiteVisible; set => this.RaiseAndSetIfChanged(ref _isWebsiteVisible, value); }
        public bool IsForumsVisible { get => _isForumsVisible; set => this.RaiseAndSetIfChanged(ref _isForumsVisible, value); }
        public bool IsPrivacyPolicyVisible { get => _isPrivacyPolicyVisible; set => this.RaiseAndSetIfChanged(ref _isPrivacyPolicyVisible, value); }
        public bool IsTermsOfServiceVisible { get => _isTermsOfServiceVisible; set => this.RaiseAndSetIfChanged(ref _isTermsOfServiceVisible, value); }
        public bool IsSocialMediaVisible { get => _isSocialMediaVisible; set => this.RaiseAndSetIfChanged(ref _isSocialMediaVisible, value); }
        public bool IsDiscordVisible { get => _isDiscordVisible; set => this.RaiseAndSetIfChanged(ref _isDiscordVisible, value); }
        public bool IsXVisible { get => _isXVisible; set => this.RaiseAndSetIfChanged(ref _isXVisible, value); }
        public bool IsInstagramVisible { get => _isInstagramVisible; set => this.RaiseAndSetIfChanged(ref _isInstagramVisible, value); }
        public bool IsFacebookVisible { get => _isFacebookVisible; set => this.RaiseAndSetIfChanged(ref _isFacebookVisible, value); }
        public bool IsYouTubeVisible { get => _isYouTubeVisible; set => this.RaiseAndSetIfChanged(ref _isYouTubeVisible, value); }
        public bool IsTwitchVisible { get => _isTwitchVisible; set => this.RaiseAndSetIfChanged(ref _isTwitchVisible, value); }
        public bool IsTikTokVisible { get => _isTikTokVisible; set => this.RaiseAndSetIfChanged(ref _isTikTokVisible, value); }
        public bool IsPatreonVisible { get => _isPatreonVisible; set => this.RaiseAndSetIfChanged(ref _isPatreonVisible, value); }
        public bool IsKickstarterVisible { get => _isKickstarterVisible; set => this.RaiseAndSetIfChanged(ref _isKickstarterVisible, value); }
        public bool IsCustomLinkVisible { get => _isCustomLinkVisible; set => this.RaiseAndSetIfChanged(ref _isCustomLinkVisible, value); }
        public bool IsCustomLink2Visible { get => _isCustomLink2Visible; set => this.RaiseAndSetIfChanged(ref _isCustomLink2Visible, value); }
        public bool IsCustomLink3Visible { get => _isCustomLink3Visible; set => this.RaiseAndSetIfChanged(ref _isCustomLink3Visible, value); }
        public bool IsCustomLink4Visible { get => _isCustomLink4Visible; set => this.RaiseAndSetIfChanged(ref _isCustomLink4Visible, value); }
        public bool IsCustomLink5Visible { get => _isCustomLink5Visible; set => this.RaiseAndSetIfChanged(ref _isCustomLink5Visible, value); }
        public bool IsRedditVisible { get => _isRedditVisible; set => this.RaiseAndSetIfChanged(ref _isRedditVisible, value); }
        public bool IsTelegramVisible { get => _isTelegramVisible; set => this.RaiseAndSetIfChanged(ref _isTelegramVisible, value); }
        public bool IsThreadsVisible { get => _isThreadsVisible; set => this.RaiseAndSetIfChanged(ref _isThreadsVisible, value); }
        public bool IsBlueskyVisible { get => _isBlueskyVisible; set => this.RaiseAndSetIfChanged(ref _isBlueskyVisible, value); }

        /// <summary>
        /// Each of the five custom links has an independent text and icon pair. Its visibility is
        /// controlled separately by the matching IsCustomLinkNVisible flag.
        /// </summary>
        public string CustomLinkText { get => _customLinkText; set => this.RaiseAndSetIfChanged(ref _customLinkText, value); }
        public string CustomLinkIcon { get => _customLinkIcon; set => this.RaiseAndSetIfChanged(ref _customLinkIcon, value); }
        public string CustomLink2Text { get => _customLink2Text; set => this.RaiseAndSetIfChanged(ref _customLink2Text, value); }
        public string CustomLink2Icon { get => _customLink2Icon; set => this.RaiseAndSetIfChanged(ref _customLink2Icon, value); }
        public string CustomLink3Text { get => _customLink3Text; set => this.RaiseAndSetIfChanged(ref _customLink3Text, value); }
        public string CustomLink3Icon { get => _customLink3Icon; set => this.RaiseAndSetIfChanged(ref _customLink3Icon, value); }
        public string CustomLink4Text { get => _customLink4Text; set => this.RaiseAndSetIfChanged(ref _customLink4Text, value); }
        public string CustomLink4Icon { get => _customLink4Icon; set => this.RaiseAndSetIfChanged(ref _customLink4Icon, value); }
        public string CustomLink5Text { get => _customLink5Text; set => this.RaiseAndSetIfChanged(ref _customLink5Text, value); }
        public string CustomLink5Icon { get => _customLink5Icon; set => this.RaiseAndSetIfChanged(ref _customLink5Icon, value); }

        /// <summary>
        /// Separator flags are independent of the entry flags around them. Hiding a group does not
        /// hide its separator; the caller must set both.
        /// </summary>
        public bool IsSeparatorAfterSettingsVisible { get => _isSeparatorAfterSettingsVisible; set => this.RaiseAndSetIfChanged(ref _isSeparatorAfterSettingsVisible, value); }
        public bool IsSeparatorAfterAccountGroupVisible { get => _isSeparatorAfterAccountGroupVisible; set => this.RaiseAndSetIfChanged(ref _isSeparatorAfterAccountGroupVisible, value); }
        public bool IsSeparatorAfterWebsiteGroupVisible { get => _isSeparatorAfterWebsiteGroupVisible; set => this.RaiseAndSetIfChanged(ref _isSeparatorAfterWebsiteGroupVisible, value); }
        public bool IsSeparatorBeforeSocialMediaVisible { get => _isSeparatorBeforeSocialMediaVisible; set => this.RaiseAndSetIfChanged(ref _isSeparatorBeforeSocialMediaVisible, value); }
        public bool IsLogoutVisible { get => _isLogoutVisible; set => this.RaiseAndSetIfChanged(ref _isLogoutVisible, value); }
        public bool IsSeparatorBeforeLogoutVisible { get => _isSeparatorBeforeLogoutVisible; set => this.RaiseAndSetIfChanged(ref _isSeparatorBeforeLogoutVisible, value); }
        public bool IsSettingsDropdownWatermarksVisible { get => _isSettingsDropdownWatermarksVisible; set => this.RaiseAndSetIfChanged(ref _isSettingsDropdownWatermarksVisible, value); }

        /// <summary>
        /// English labels serve as defaults until UpdateLocalization supplies replacements.
        /// </summary>
        private string _settingsText = "Settings";
        private string _accountText = "Account";
        private string _supportText = "Support";
        private string _forumsText = "Forums";
        private string _websiteText = "Website";
        private string _patchNotesText = "Patch Notes";
        private string _privacyPolicyText = "Privacy Policy";
        private string _termsOfServiceText = "Terms of Service";
        private string _reportBugText = "Report a Bug";
        private string _aboutText = "About";
        private string _logoutText = "Logout";
        private string _exitText = "Exit";
        private string _createdWithText = "Powered by";
        private string _gameLauncherCloudText = "Game Launcher Cloud";

        public string SettingsText { get => _settingsText; set => this.RaiseAndSetIfChanged(ref _settingsText, value); }
        public string AccountText { get => _accountText; set => this.RaiseAndSetIfChanged(ref _accountText, value); }
        public string SupportText { get => _supportText; set => this.RaiseAndSetIfChanged(ref _supportText, value); }
        public string ForumsText { get => _forumsText; set => this.RaiseAndSetIfChanged(ref _forumsText, value); }
        public string WebsiteText { get => _websiteText; set => this.RaiseAndSetIfChanged(ref _websiteText, value); }
        public string PatchNotesText { get => _patchNotesText; set => this.RaiseAndSetIfChanged(ref _patchNotesText, value); }
        public string PrivacyPolicyText { get => _privacyPolicyText; set => this.RaiseAndSetIfChanged(ref _privacyPolicyText, value); }
        public string TermsOfServiceText { get => _termsOfServiceText; set => this.RaiseAndSetIfChanged(ref _termsOfServiceText, value); }
        public string ReportBugText { get => _reportBugText; set => this.RaiseAndSetIfChanged(ref _reportBugText, value); }
        public string AboutText { get => _aboutText; set => this.RaiseAndSetIfChanged(ref _aboutText, value); }
        public string LogoutText { get => _logoutText; set => this.RaiseAndSetIfChanged(ref _logoutText, value); }
        public string ExitText { get => _exitText; set => this.RaiseAndSetIfChanged(ref _exitText, value); }
        public string CreatedWithText { get => _createdWithText; set => this.RaiseAndSetIfChanged(ref _createdWithText, value); }
        public string GameLauncherCloudText { get => _gameLauncherCloudText; set => this.RaiseAndSetIfChanged(ref _gameLauncherCloudText, value); }

        /// <summary>
        /// These assignments go through the setters, but the fields already hold false, so
        /// RaiseAndSetIfChanged detects no change and raises nothing.
        /// </summary>
        public LogoDropdownMenuViewModel()
        {
            IsMenuOpen = false;
            IsUpdateAvailable = false;
            IsSettingsDropdownWatermarksVisible = false;
        }

        /// <summary>
        /// The current value is read through the getter and its inverse is written back. Example: a
        /// closed menu becomes open and one notification is raised; a second call closes it again.
        /// </summary>
        public void ToggleMenu()
        {
            IsMenuOpen = !IsMenuOpen;
        }

        /// <summary>
        /// Setting false on a menu that is already closed is a no-op with no notification, so
        /// repeated calls are harmless.
        /// </summary>
        public void CloseMenu()
        {
            IsMenuOpen = false;
        }

        /// <summary>
        /// As with CloseMenu, calling this on an open menu raises nothing.
        /// </summary>
        public void OpenMenu()
        {
            IsMenuOpen = true;
        }

        /// <summary>
        /// The arguments are positional and all of them are strings, so swapping two of them still
        /// compiles and silently mislabels entries. No argument is checked, so null is stored as
        /// given. Each assignment raises PropertyChanged only for a label that actually changed.
        /// The custom link texts and the update status are not set here.
        /// </summary>
        public void UpdateLocalization(
            string settings,
            string account,
            string support,
            string forums,
            string website,
            string patchNotes,
            string privacyPolicy,
            string termsOfService,
            string reportBug,
            string about,
            string logout,
            string exit,
            string createdWith,
            string gameLauncherCloud)
        {
            SettingsText = settings;
            AccountText = account;
            SupportText = support;
            ForumsText = forums;
            WebsiteText = website;
            PatchNotesText = patchNotes;
            PrivacyPolicyText = privacyPolicy;
            TermsOfServiceText = termsOfService;
            ReportBugText = reportBug;
            AboutText = about;
            LogoutText = logout;
            ExitText = exit;
            CreatedWithText = createdWith;
            GameLauncherCloudText = gameLauncherCloud;
        }
    }
}
