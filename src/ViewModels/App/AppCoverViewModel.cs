using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using System.Collections.Concurrent;
using System.Net.Http;

namespace GameLauncher.ViewModels.App
{
    /// <summary>
    /// ViewModel for the app cover area (cover image and logo)
    /// Handles visibility and display of app images only
    /// </summary>
    public class AppCoverViewModel : ReactiveObject
    {
        /// <summary>
        /// No fallback is assigned here, so the URL is null until a caller sets it. Bindings must
        /// handle a null source.
        /// </summary>
        private string _coverUrl;
        private string _logoUrl;
        private string _iconUrl;
        /// <summary>
        /// These defaults are application asset paths and are used when no cover or logo URL is
        /// available. They are settable, so a caller can replace them without touching the view.
        /// </summary>
        private string _defaultCoverSource = "/Assets/Images/Examples/project_cover.png";
        private string _defaultLogoSource = "/Assets/Images/Examples/project_logo.png";
        /// <summary>
        /// This stays null until set. The view uses it as the text fallback when there is no logo.
        /// </summary>
        private string _displayTitle;
        private string _subtitle;
        /// <summary>
        /// This starts false, so the background and badge stay hidden until a caller marks the game
        /// as installed.
        /// </summary>
        private bool _isInstalled = false;
        private bool _hasStatusBadge = false;
        /// <summary>
        /// The badge starts with an orange brush and a wrench icon to match its maintenance look.
        /// Callers showing another status must replace the brush, the icon and the text together.
        /// </summary>
        private IBrush _statusBadgeBackground = new SolidColorBrush(Avalonia.Media.Color.Parse("#FF9800"));
        private string _statusBadgeIcon = "fa-solid fa-wrench";
        /// <summary>
        /// These start empty rather than null, so a badge or alert shown before any text is set
        /// renders blank instead of failing a binding.
        /// </summary>
        private string _statusBadgeText = string.Empty;
        /// <summary>
        /// When true, the left column is shown in its compact layout.
        /// </summary>
        private bool _isMaintenanceOrDisabled = false;
        private bool _hasAlertMessage = false;
        private string _alertMessage = string.Empty;

        /// <summary>
        /// URL for the cover image
        /// </summary>
        public string CoverUrl
        {
            get => _coverUrl;
            // RaiseAndSetIfChanged raises a change notification only when the new value differs,
            // so setting the same URL again does not reload anything bound to it.
            set => this.RaiseAndSetIfChanged(ref _coverUrl, value);
        }

        /// <summary>
        /// URL for the logo image
        /// </summary>
        public string LogoUrl
        {
            get => _logoUrl;
            set => this.RaiseAndSetIfChanged(ref _logoUrl, value);
        }

        /// <summary>
        /// URL for the icon image
        /// </summary>
        public string IconUrl
        {
            get => _iconUrl;
            set => this.RaiseAndSetIfChanged(ref _iconUrl, value);
        }

        /// <summary>
        /// Source for the default cover image (fallback)
        /// </summary>
        public string DefaultCoverSource
        {
            get => _defaultCoverSource;
            set => this.RaiseAndSetIfChanged(ref _defaultCoverSource, value);
        }

        /// <summary>
        /// Source for the default logo image (fallback)
        /// </summary>
        public string DefaultLogoSource
        {
            get => _defaultLogoSource;
            set => this.RaiseAndSetIfChanged(ref _defaultLogoSource, value);
        }

        /// <summary>
        /// Title to display (fallback to game title when logo is not available)
        /// </summary>
        public string DisplayTitle
        {
            get => _displayTitle;
            set => this.RaiseAndSetIfChanged(ref _displayTitle, value);
        }

        /// <summary>
        /// Subtitle text displayed under the game logo (e.g. branch name)
        /// </summary>
        public string Subtitle
        {
            get => _subtitle;
            set => this.RaiseAndSetIfChanged(ref _subtitle, value);
        }

        /// <summary>
        /// Flag to hide background and badge when the game is not installed yet
        /// </summary>
        public bool IsInstalled
        {
            get => _isInstalled;
            set => this.RaiseAndSetIfChanged(ref _isInstalled, value);
        }

        /// <summary>
        /// Flag indicating whether the status badge should be shown
        /// </summary>
        public bool HasStatusBadge
        {
            get => _hasStatusBadge;
            set => this.RaiseAndSetIfChanged(ref _hasStatusBadge, value);
        }

        /// <summary>
        /// Background brush of the status badge
        /// </summary>
        public IBrush StatusBadgeBackground
        {
            get => _statusBadgeBackground;
            set => this.RaiseAndSetIfChanged(ref _statusBadgeBackground, value);
        }

        /// <summary>
        /// Font Awesome icon path shown inside the status badge
        /// </summary>
        public string StatusBadgeIcon
        {
            // The value is a Font Awesome class string such as "fa-solid fa-wrench", not a file
            // path.
            get => _statusBadgeIcon;
            set => this.RaiseAndSetIfChanged(ref _statusBadgeIcon, value);
        }

        /// <summary>
        /// Text displayed in the status badge
        /// </summary>
        public string StatusBadgeText
        {
            get => _statusBadgeText;
            set => this.RaiseAndSetIfChanged(ref _statusBadgeText, value);
        }

        /// <summary>
        /// Flag indicating whether the game is in maintenance or disabled (compact left column mode)
        /// </summary>
        public bool IsMaintenanceOrDisabled
        {
            get => _isMaintenanceOrDisabled;
            set => this.RaiseAndSetIfChanged(ref _isMaintenanceOrDisabled, value);
        }

        /// <summary>
        /// Flag indicating that an alert message should be shown instead of the play button
        /// </summary>
        public bool HasAlertMessage
        {
            // This flag and AlertMessage are separate, so callers must set both. An alert with the
            // flag off is not shown.
            get => _hasAlertMessage;
            set => this.RaiseAndSetIfChanged(ref _hasAlertMessage, value);
        }

        /// <summary>
        /// Alert message to display in the play-button area (e.g. maintenance message)
        /// </summary>
        public string AlertMessage
        {
            get => _alertMessage;
            set => this.RaiseAndSetIfChanged(ref _alertMessage, value);
        }
    }
}
