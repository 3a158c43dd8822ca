/*
 * Holds bindable state for the settings window: title and subtitle, tab labels, visibility of the
 * Account and Cloud Saves tabs, the selected tab, the Terms of Service and Privacy Policy links
 * with their flags, and three commands. Texts start as English literals and change only when
 * assigned. Each settable property notifies through RaiseAndSetIfChanged only on a real change.
 * The three command properties are read-only over private fields that only this class can assign.
 */
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;

namespace GameLauncher.ViewModels.Windows
{
    public class LauncherSettingsWindowViewModel : ViewModelBase
    {
        private string _settingsTitleText = "Settings";
        public string SettingsTitleText
        {
            get => _settingsTitleText;
            set => this.RaiseAndSetIfChanged(ref _settingsTitleText, value);
        }

        private string _settingsSubtitleText = "Customize your launcher";
        public string SettingsSubtitleText
        {
            get => _settingsSubtitleText;
            set => this.RaiseAndSetIfChanged(ref _settingsSubtitleText, value);
        }

        /// <summary>
        /// No initializer, so the command is null until this class assigns the field; the property
        /// has no setter.
        /// </summary>
        private ReactiveCommand<Unit, Unit> _closeCommand;
        public ReactiveCommand<Unit, Unit> CloseCommand
        {
            get => _closeCommand;
        }

        // Tab Text Properties
        private string _launcherTabText = "Launcher";
        public string LauncherTabText
        {
            get => _launcherTabText;
            set => this.RaiseAndSetIfChanged(ref _launcherTabText, value);
        }

        /// <summary>
        /// Starts false, so the Account tab is hidden unless outside code enables it; the Cloud
        /// Saves tab below follows the same rule.
        /// </summary>
        private bool _isAccountTabVisible = false;
        public bool IsAccountTabVisible
        {
            get => _isAccountTabVisible;
            set => this.RaiseAndSetIfChanged(ref _isAccountTabVisible, value);
        }

        private string _accountTabText = "Account";
        public string AccountTabText
        {
            get => _accountTabText;
            set => this.RaiseAndSetIfChanged(ref _accountTabText, value);
        }

        private bool _isCloudSavesTabVisible = false;
        public bool IsCloudSavesTabVisible
        {
            get => _isCloudSavesTabVisible;
            set => this.RaiseAndSetIfChanged(ref _isCloudSavesTabVisible, value);
        }

        private string _cloudSavesTabText = "Cloud Saves";
        public string CloudSavesTabText
        {
            get => _cloudSavesTabText;
            set => this.RaiseAndSetIfChanged(ref _cloudSavesTabText, value);
        }

        private string _downloadsTabText = "Downloads";
        public string DownloadsTabText
        {
            get => _downloadsTabText;
            set => this.RaiseAndSetIfChanged(ref _downloadsTabText, value);
        }

        private string _aboutTabText = "About";
        public string AboutTabText
        {
            get => _aboutTabText;
            set => this.RaiseAndSetIfChanged(ref _aboutTabText, value);
        }

        // Terms of Service
        private ReactiveCommand<Unit, Unit> _openTermsOfServiceCommand = null!;
        /// <summary>
        /// The null-forgiving initializer on the field only silences nullable warnings; the field
        /// is still null at run time until assigned, so a binding gets no command. The Privacy
        /// Policy command below is set up the same way.
        /// </summary>
        public ReactiveCommand<Unit, Unit> OpenTermsOfServiceCommand
        {
            get => _openTermsOfServiceCommand;
        }

        private bool _isTermsOfServiceVisible = false;
        public bool IsTermsOfServiceVisible
        {
            get => _isTermsOfServiceVisible;
            set => this.RaiseAndSetIfChanged(ref _isTermsOfServiceVisible, value);
        }

        private string _termsOfServiceText = "Terms of Service";
        public string TermsOfServiceText
        {
            get => _termsOfServiceText;
            set => this.RaiseAndSetIfChanged(ref _termsOfServiceText, value);
        }

        /// <summary>
        /// Starts true, as does the Privacy Policy flag below; this class only stores the flags and
        /// acts on neither.
        /// </summary>
        private bool _isTermsOfServiceExternal = true;
        public bool IsTermsOfServiceExternal
        {
            get => _isTermsOfServiceExternal;
            set => this.RaiseAndSetIfChanged(ref _isTermsOfServiceExternal, value);
        }

        // Privacy Policy
        private ReactiveCommand<Unit, Unit> _openPrivacyPolicyCommand = null!;
        public ReactiveCommand<Unit, Unit> OpenPrivacyPolicyCommand
        {
            get => _openPrivacyPolicyCommand;
        }

        private bool _isPrivacyPolicyVisible = false;
        public bool IsPrivacyPolicyVisible
        {
            get => _isPrivacyPolicyVisible;
            set => this.RaiseAndSetIfChanged(ref _isPrivacyPolicyVisible, value);
        }

        private string _privacyPolicyText = "Privacy Policy";
        public string PrivacyPolicyText
        {
            get => _privacyPolicyText;
            set => this.RaiseAndSetIfChanged(ref _privacyPolicyText, value);
        }

        private bool _isPrivacyPolicyExternal = true;
        public bool IsPrivacyPolicyExternal
        {
            get => _isPrivacyPolicyExternal;
            set => this.RaiseAndSetIfChanged(ref _isPrivacyPolicyExternal, value);
        }

        // Selected tab index
        private int _selectedTabIndex = 0;
        /// <summary>
        /// Starts at 0, the first tab; nothing here checks the range, so any integer is stored as
        /// given, and what each index selects depends on the bound view's tab order.
        /// </summary>
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set => this.RaiseAndSetIfChanged(ref _selectedTabIndex, value);
        }

        // Launcher Settings Tab Properties
        private string _launcherSettingsTitleText = "Launcher Settings";
        /// <summary>
        /// Heading for the Launcher tab's content, kept separate from LauncherTabText, which labels
        /// the tab itself.
        /// </summary>
        public string LauncherSettingsTitleText
        {
            get => _launcherSettingsTitleText;
            set => this.RaiseAndSetIfChanged(ref _launcherSettingsTitleText, value);
        }
    }
}
