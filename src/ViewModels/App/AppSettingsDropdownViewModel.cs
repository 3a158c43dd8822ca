/*
 * Holds the labels and the enabled state for a dropdown of five actions, with each label read from
 * DesktopLocalization once, when the instance is built. Properties notify bindings through
 * RaiseAndSetIfChanged only when their value actually changes.
 */
using GameLauncher.Localization;
using ReactiveUI;

namespace GameLauncher.ViewModels.App
{
    /// <summary>
    /// ViewModel for the settings dropdown menu item in the header.
    /// </summary>
    public class AppSettingsDropdownViewModel : ReactiveUI.ReactiveObject
    {
        /// <summary>
        /// These initializers run only at construction, so the labels match the language active at
        /// that moment; nothing here reads the localization again, so a later language change
        /// reaches the view only if the setters are given new strings.
        /// </summary>
        private string _repairText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_AppSettingsDropdown_Repair);
        private string _showInExplorerText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_AppSettingsDropdown_ShowInExplorer);
        private string _gameSettingsText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_GameSettings);
        private string _launcherSettingsText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_LauncherSettings);
        private string _uninstallText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Uninstall_UninstallText);
        /// <summary>
        /// Starts true, so the dropdown is enabled until a caller sets it to false.
        /// </summary>
        private bool _isEnabled = true;

        public string RepairText
        {
            get => _repairText;
            set => this.RaiseAndSetIfChanged(ref _repairText, value);
        }

        public string ShowInExplorerText
        {
            get => _showInExplorerText;
            set => this.RaiseAndSetIfChanged(ref _showInExplorerText, value);
        }

        public string GameSettingsText
        {
            get => _gameSettingsText;
            set => this.RaiseAndSetIfChanged(ref _gameSettingsText, value);
        }

        public string LauncherSettingsText
        {
            get => _launcherSettingsText;
            set => this.RaiseAndSetIfChanged(ref _launcherSettingsText, value);
        }

        public string UninstallText
        {
            get => _uninstallText;
            set => this.RaiseAndSetIfChanged(ref _uninstallText, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
        }
    }
}
