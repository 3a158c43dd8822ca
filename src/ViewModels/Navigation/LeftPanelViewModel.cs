/*
 * Holds the bindable state of a left-side panel: localized texts, visibility flags, cloud-save
 * indicator appearance, opacity and overall visibility. Every setter goes through
 * RaiseAndSetIfChanged, so bound views are notified only when a stored value actually changes. Two
 * visibility properties are derived, each combining its own flag with CompactPlacementActive, and
 * the setter of that property re-raises both so bindings re-read them. Texts are looked up once at
 * construction, so RefreshLocalization has to be called after the language changes.
 */
using ReactiveUI;
using Avalonia.Media;
using GameLauncher.Localization;

namespace GameLauncher.ViewModels.Navigation
{
    public class LeftPanelViewModel : ReactiveObject
    {
        /// <summary>
        /// Both texts are fetched from DesktopLocalization once, when the instance is created;
        /// RefreshLocalization repeats the same two lookups later.
        /// </summary>
        private string _alreadyInstalledText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LeftPanel_AlreadyInstalled);
        private string _locateTheGameText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LeftPanel_LocateTheGame);
        private bool _appSettingsDropdownButtonVisible = false;
        private bool _showEnvironmentSelector = true;
        private string _regionVersionText = string.Empty;
        private bool _compactPlacementActive;
        private bool _regionVersionTextVisible = false;
        private bool _cloudSavesInfoVisible = false;
        private string _cloudSavesTooltip = string.Empty;
        /// <summary>
        /// The brush is built by parsing a hex colour string at construction, so each instance gets
        /// its own brush object.
        /// </summary>
        private IBrush _cloudSavesIconBrush = new SolidColorBrush(Avalonia.Media.Color.Parse("#00A8FF"));
        private string _cloudSavesIcon = "fa-solid fa-cloud";
        private bool _cloudSavesCheckVisible = false;
        private bool _alreadyInstalledContentVisible = false;
        private int _opacity = 1;
        private bool _isVisible = true;

        public string AlreadyInstalledText { get => _alreadyInstalledText; set => this.RaiseAndSetIfChanged(ref _alreadyInstalledText, value); }
        public string LocateTheGameText { get => _locateTheGameText; set => this.RaiseAndSetIfChanged(ref _locateTheGameText, value); }
        public bool AppSettingsDropdownButtonVisible { get => _appSettingsDropdownButtonVisible; set => this.RaiseAndSetIfChanged(ref _appSettingsDropdownButtonVisible, value); }
        public bool ShowEnvironmentSelector { get => _showEnvironmentSelector; set => this.RaiseAndSetIfChanged(ref _showEnvironmentSelector, value); }
        public string RegionVersionText { get => _regionVersionText; set => this.RaiseAndSetIfChanged(ref _regionVersionText, value); }
        /// <summary>
        /// RaisePropertyChanged for the two derived properties runs even when the value did not
        /// change, because the derived getters read this field and bindings must re-evaluate them.
        /// Example: the region flag is true and compact is true, so RegionVersionTextVisible reads
        /// false; setting compact to false raises both names and the text then reads true.
        /// </summary>
        public bool CompactPlacementActive { get => _compactPlacementActive; set { this.RaiseAndSetIfChanged(ref _compactPlacementActive, value); this.RaisePropertyChanged(nameof(RegionVersionTextVisible)); this.RaisePropertyChanged(nameof(AlreadyInstalledContentVisible)); } }
        /// <summary>
        /// The getter returns the stored flag ANDed with compact placement, so setting true while
        /// compact is active stores true but still reads false.
        /// </summary>
        public bool RegionVersionTextVisible { get => _regionVersionTextVisible && !_compactPlacementActive; set => this.RaiseAndSetIfChanged(ref _regionVersionTextVisible, value); }
        public bool CloudSavesInfoVisible { get => _cloudSavesInfoVisible; set => this.RaiseAndSetIfChanged(ref _cloudSavesInfoVisible, value); }
        public string CloudSavesTooltip { get => _cloudSavesTooltip; set => this.RaiseAndSetIfChanged(ref _cloudSavesTooltip, value); }
        public IBrush CloudSavesIconBrush { get => _cloudSavesIconBrush; set => this.RaiseAndSetIfChanged(ref _cloudSavesIconBrush, value); }
        public string CloudSavesIcon { get => _cloudSavesIcon; set => this.RaiseAndSetIfChanged(ref _cloudSavesIcon, value); }
        public bool CloudSavesCheckVisible { get => _cloudSavesCheckVisible; set => this.RaiseAndSetIfChanged(ref _cloudSavesCheckVisible, value); }
        public bool AlreadyInstalledContentVisible { get => _alreadyInstalledContentVisible && !_compactPlacementActive; set => this.RaiseAndSetIfChanged(ref _alreadyInstalledContentVisible, value); }
        public int Opacity { get => _opacity; set => this.RaiseAndSetIfChanged(ref _opacity, value); }
        public bool IsVisible { get => _isVisible; set => this.RaiseAndSetIfChanged(ref _isVisible, value); }

        public LeftPanelViewModel()
        {
            InitializeDefaultValues();
        }

        /// <summary>
        /// Reassigning through the setters raises PropertyChanged only for a text whose looked-up
        /// value differs from the current one.
        /// </summary>
        public void RefreshLocalization()
        {
            AlreadyInstalledText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LeftPanel_AlreadyInstalled);
            LocateTheGameText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LeftPanel_LocateTheGame);
        }

        private void InitializeDefaultValues()
        {
        }
    }
}
