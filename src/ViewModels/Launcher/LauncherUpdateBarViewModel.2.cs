/*
 * Holds bindable state for the launcher's own update bar: visibility, the download flag, progress
 * width, status and size texts, and the ready-to-apply flag, each raising PropertyChanged through
 * RaiseAndSetIfChanged only on a real change.
 */
using ReactiveUI;

namespace GameLauncher.ViewModels.Launcher
{
    public class LauncherUpdateBarViewModel : ViewModelBase
    {
        private bool _isUpdateBarVisible = false;
        public bool IsUpdateBarVisible
        {
            get => _isUpdateBarVisible;
            set => this.RaiseAndSetIfChanged(ref _isUpdateBarVisible, value);
        }

        private bool _isDownloading = false;
        public bool IsDownloading
        {
            get => _isDownloading;
            set => this.RaiseAndSetIfChanged(ref _isDownloading, value);
        }

        private double _progressBarWidth = 0.0;
        public double ProgressBarWidth
        {
            get => _progressBarWidth;
            set => this.RaiseAndSetIfChanged(ref _progressBarWidth, value);
        }

        /// <summary>
        /// Starts with a fixed English text, and a language change does not reload it; it changes
        /// only when outside code assigns it.
        /// </summary>
        private string _statusText = "Update Available";
        public string StatusText
        {
            get => _statusText;
            set => this.RaiseAndSetIfChanged(ref _statusText, value);
        }

        /// <summary>
        /// Empty at start, so a bound text element shows nothing until it is assigned.
        /// </summary>
        private string _sizeText = "";
        public string SizeText
        {
            get => _sizeText;
            set => this.RaiseAndSetIfChanged(ref _sizeText, value);
        }

        // Flag to indicate that the download is complete and the app is ready to restart for the update.
        private bool _updateReadyToApply = false;
        public bool UpdateReadyToApply
        {
            get => _updateReadyToApply;
            set => this.RaiseAndSetIfChanged(ref _updateReadyToApply, value);
        }
    }
}
