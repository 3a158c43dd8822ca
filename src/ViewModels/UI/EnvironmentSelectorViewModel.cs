/*
 * Holds bindable state for an environment selector: a heading, a region and version label, and an
 * enabled flag. Each property raises change notifications through ReactiveUI, so views bound to it
 * refresh.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reflection.Metadata.Ecma335;
using System.Windows;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using GameLauncher.Localization;
using GameLauncher.ViewModels.App;
using GameLauncher.Views.App;
using ReactiveUI;
using Environment = System.Environment;

namespace GameLauncher.ViewModels.UI
{
    public class EnvironmentSelectorViewModel: ReactiveObject
    {
        /// <summary>
        /// Looked up from the localization table and upper-cased once, when the instance is
        /// created. A later language change does not alter it unless the setter is called.
        /// </summary>
        private string _environmentTitleText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Environment).ToUpper();
        public string EnvironmentTitleText
        {
            get => _environmentTitleText;
            set => this.RaiseAndSetIfChanged(ref _environmentTitleText, value);
        }

        /// <summary>
        /// Starts empty and changes only through its public setter.
        /// </summary>
        private string _regionVersionDisplayText = "";
        public string RegionVersionDisplayText
        {
            get => _regionVersionDisplayText;
            set => this.RaiseAndSetIfChanged(ref _regionVersionDisplayText, value);
        }
        
        private bool _isEnvironmentSelectorEnabled = true;
        public bool IsEnvironmentSelectorEnabled
        {
            get => _isEnvironmentSelectorEnabled;
            set => this.RaiseAndSetIfChanged(ref _isEnvironmentSelectorEnabled, value);
        }
    }

}
