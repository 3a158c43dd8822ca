/*
 * Holds bindable state for the install window: the install button's text, enabled flag, background
 * and command, plus the desktop-icon checkbox. The new modifier on four properties hides any
 * same-named ViewModelBase member, so code that reads through a ViewModelBase reference gets the
 * base member, not these.
 */
using Avalonia.Media;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;

namespace GameLauncher.ViewModels.Windows
{
    public class InstallWindowViewModel : ViewModelBase
    {
        private string _installButtonText = "SELECT FOLDER...";
        private bool _installButtonEnabled = false;
        private ReactiveCommand<Unit, Unit> _installCommand;
        private bool _createDesktopIconChecked = true;
        private IBrush _installButtonBackground;

        /// <summary>
        /// Assigns the same values the field initializers already hold, so RaiseAndSetIfChanged
        /// sees no change and raises nothing.
        /// </summary>
        public InstallWindowViewModel(string defaultPath)
        {
            InstallButtonText = "SELECT FOLDER...";
            InstallButtonEnabled = false;
        }

        public new string InstallButtonText
        {
            get => _installButtonText;
            set => this.RaiseAndSetIfChanged(ref _installButtonText, value);
        }

        public new bool InstallButtonEnabled
        {
            get => _installButtonEnabled;
            private set => this.RaiseAndSetIfChanged(ref _installButtonEnabled, value);
        }

        /// <summary>
        /// Read-only over _installCommand, which only this class can assign; until it does, the
        /// property returns null.
        /// </summary>
        public new ReactiveCommand<Unit, Unit> InstallCommand
        {
            get => _installCommand;
        }

        public bool CreateDesktopIconChecked
        {
            get => _createDesktopIconChecked;
            set => this.RaiseAndSetIfChanged(ref _createDesktopIconChecked, value);
        }

        public new IBrush InstallButtonBackground
        {
            get => _installButtonBackground;
            set => this.RaiseAndSetIfChanged(ref _installButtonBackground, value);
        }
    }
}
