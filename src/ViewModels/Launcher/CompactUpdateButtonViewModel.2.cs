/*
 * Holds bindable state for the compact update button: control and button visibility, the enabled
 * flag, a download panel with progress width and status text, a tooltip and the apply command.
 * Each setter uses ReactiveUI's RaiseAndSetIfChanged, which stores the value and raises
 * PropertyChanged only when it differs, so assigning the same value twice notifies once.
 */
using ReactiveUI;

namespace GameLauncher.ViewModels.Launcher
{
    /// <summary>
    /// View model for the compact update button (small download icon)
    /// Displayed when the game is already installed
    /// </summary>
    public class CompactUpdateButtonViewModel : ViewModelBase
    {
        private bool _isUpdateControlVisible = false;
        public bool IsUpdateControlVisible
        {
            get => _isUpdateControlVisible;
            set => this.RaiseAndSetIfChanged(ref _isUpdateControlVisible, value);
        }

        // Two-state display: either show button OR download panel
        
        private double _downloadPanelMinWidth = 0.0;
        public double DownloadPanelMinWidth
        {
            get => _downloadPanelMinWidth;
            // Private setter: only code inside this class can change the width, which starts at
            // 0.0; bindings can only read it.
            private set => this.RaiseAndSetIfChanged(ref _downloadPanelMinWidth, value);
        }

        // Download progress panel properties
        private bool _isDownloading = false;
        /// <summary>
        /// Outside code sets this along with UpdateButtonVisible; nothing here keeps the two in
        /// step, so the caller decides whether the button or the panel shows.
        /// </summary>
        public bool IsDownloading
        {
            get => _isDownloading;
            set => this.RaiseAndSetIfChanged(ref _isDownloading, value);
        }

        private bool _updateTextVisible = false;
        public bool UpdateTextVisible
        {
            get => _updateTextVisible;
            private set => this.RaiseAndSetIfChanged(ref _updateTextVisible, value);
        }

        private double _progressBarWidth = 0.0;
        public double ProgressBarWidth
        {
            get => _progressBarWidth;
            set => this.RaiseAndSetIfChanged(ref _progressBarWidth, value);
        }

        private string _statusText = "";
        public string StatusText
        {
            get => _statusText;
            set => this.RaiseAndSetIfChanged(ref _statusText, value);
        }

        // Standard update button properties
        private bool _updateButtonVisible = false;
        public bool UpdateButtonVisible
        {
            get => _updateButtonVisible;
            set => this.RaiseAndSetIfChanged(ref _updateButtonVisible, value);
        }

        /// <summary>
        /// Starts true, unlike the visibility flags, so the button is usable as soon as it is
        /// shown.
        /// </summary>
        private bool _isUpdateButtonEnabled = true;
        public bool IsUpdateButtonEnabled
        {
            get => _isUpdateButtonEnabled;
            set => this.RaiseAndSetIfChanged(ref _isUpdateButtonEnabled, value);
        }

        /// <summary>
        /// Nullable, with a private setter, so it stays null until this class assigns it; callers
        /// must check for null before Execute.
        /// </summary>
        public ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit>? ApplyUpdateCommand { get; private set; }

        private string _updateTooltip = string.Empty;
        public string UpdateTooltip
        {
            get => _updateTooltip;
            private set => this.RaiseAndSetIfChanged(ref _updateTooltip, value);
        }
    }
}
