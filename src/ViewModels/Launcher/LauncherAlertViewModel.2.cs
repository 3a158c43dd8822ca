/*
 * Holds bindable state for the launcher alert indicator and its dropdown: whether an alert exists,
 * its icon, title, message and three brushes, plus the open state and the toggle command. Every
 * setter uses RaiseAndSetIfChanged, so only real changes notify.
 */
using ReactiveUI;
using Avalonia.Media;
using Avalonia;
using System.Reactive;
using System.Reactive.Linq;

namespace GameLauncher.ViewModels.Launcher
{
    public class LauncherAlertViewModel : ViewModelBase
    {
        private bool _hasAlert = false;
        public bool HasAlert
        {
            get => _hasAlert;
            set => this.RaiseAndSetIfChanged(ref _hasAlert, value);
        }

        private string _alertIcon = "✓";
        public string AlertIcon
        {
            get => _alertIcon;
            set => this.RaiseAndSetIfChanged(ref _alertIcon, value);
        }

        /// <summary>
        /// The three brush fields have no initializer and stay null until assigned; Avalonia draws
        /// nothing for a null brush, so the icon, title, border and dropdown stay uncoloured until
        /// then.
        /// </summary>
        private ISolidColorBrush _alertTypeColor; // Brush for icon/title/border
        public ISolidColorBrush AlertTypeColor
        {
            get => _alertTypeColor;
            set => this.RaiseAndSetIfChanged(ref _alertTypeColor, value);
        }

        private bool _isDropdownOpen = false;
        public bool IsDropdownOpen
        {
            get => _isDropdownOpen;
            set => this.RaiseAndSetIfChanged(ref _isDropdownOpen, value);
        }

        // Properties for dropdown content
        private IBrush _alertBackgroundColor; // Brush for the dropdown background
        public IBrush AlertBackgroundColor
        {
            get => _alertBackgroundColor;
            set => this.RaiseAndSetIfChanged(ref _alertBackgroundColor, value);
        }

        private ISolidColorBrush _alertTextColor; // Brush for the dropdown text
        public ISolidColorBrush AlertTextColor
        {
            get => _alertTextColor;
            set => this.RaiseAndSetIfChanged(ref _alertTextColor, value);
        }

        private string _alertTitle = "Launcher Alert";
        public string AlertTitle
        {
            get => _alertTitle;
            set => this.RaiseAndSetIfChanged(ref _alertTitle, value);
        }

        private string _alertMessage = "No alerts at this time.";
        public string AlertMessage
        {
            get => _alertMessage;
            set => this.RaiseAndSetIfChanged(ref _alertMessage, value);
        }

        /// <summary>
        /// Get-only auto property, so only a constructor or initializer of this class can assign
        /// it; it is null until one does.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ToggleDropdownCommand { get; }
    }
}
