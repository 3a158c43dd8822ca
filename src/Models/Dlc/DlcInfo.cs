/*
 * Defines the JSON shape of one DLC environment entry, plus a change-notifying view model for one
 * DLC card that wraps its DlcDto with install, download and ownership state. Each backing-field
 * setter returns early when the value is unchanged. Otherwise it stores the value and raises
 * PropertyChanged for itself and for every computed property that reads it, so a bound view
 * refreshes StatusText, HasUpdate, BuildVersionText, SizeText or IsLocked without those ever being
 * set. Members marked JsonIgnore hold runtime-only state and are not written when the object is
 * serialized.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace GameLauncher.Models.Dlc
{
    /// <summary>
    /// Maps one environment record by camel-case JSON keys; nullable members stay null when their
    /// key is absent, while EnvironmentName starts as an empty string.
    /// </summary>
    public sealed class DlcEnvironmentDto
    {
        [JsonPropertyName("environmentId")]
        public long EnvironmentId { get; set; }

        [JsonPropertyName("environmentName")]
        public string EnvironmentName { get; set; } = string.Empty;

        [JsonPropertyName("dlcBuildId")]
        public long? DlcBuildId { get; set; }

        [JsonPropertyName("patchVersion")]
        public string? PatchVersion { get; set; }

        [JsonPropertyName("customVersion")]
        public string? CustomVersion { get; set; }

        [JsonPropertyName("buildBaseUrl")]
        public string? BuildBaseUrl { get; set; }

        [JsonPropertyName("uncompressedFileSizeInBytes")]
        public long? UncompressedFileSizeInBytes { get; set; }
    }

    /// <summary>
    /// Per-DLC state object: Dlc carries the server description, and the remaining members track
    /// local state that the computed display properties combine.
    /// </summary>
    public sealed class DlcInfo : INotifyPropertyChanged
    {
        private bool _isEnabled;
        private bool _isInstalled;
        private string? _installedPatchVersion;
        private bool _isDownloading;
        private double _downloadProgress;
        private bool _isUninstalling;
        private bool _isOwned;
        private bool _isExpanded;
        private string? _serverPatchVersion;
        private long? _fileSizeInBytes;

        /// <summary>
        /// Source for IsLocked, IsIndependentMode, HasInteractionUrl and HasDescription; starting
        /// from a new instance keeps those reads off a null reference by default.
        /// </summary>
        public DlcDto Dlc { get; set; } = new();

        [JsonPropertyName("isEnabled")]
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // The equality guard stops repeated assignments of the same value from re-raising
                // notifications.
                if (_isEnabled == value) return;
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        [JsonPropertyName("isInstalled")]
        public bool IsInstalled
        {
            get => _isInstalled;
            set
            {
                if (_isInstalled == value) return;
                _isInstalled = value;
                // StatusText, HasUpdate and BuildVersionText all branch on IsInstalled, so each is
                // re-announced here.
                OnPropertyChanged(nameof(IsInstalled));
                OnPropertyChanged(nameof(StatusText));
                OnPropertyChanged(nameof(HasUpdate));
                OnPropertyChanged(nameof(BuildVersionText));
            }
        }

        [JsonPropertyName("installPath")]
        public string? InstallPath { get; set; }

        [JsonPropertyName("installedPatchVersion")]
        public string? InstalledPatchVersion
        {
            get => _installedPatchVersion;
            set
            {
                // String == compares by value, so assigning an equal version string raises
                // nothing.
                if (_installedPatchVersion == value) return;
                _installedPatchVersion = value;
                OnPropertyChanged(nameof(InstalledPatchVersion));
                OnPropertyChanged(nameof(HasUpdate));
                OnPropertyChanged(nameof(StatusText));
                OnPropertyChanged(nameof(BuildVersionText));
            }
        }

        /// <summary>
        /// Runtime-only; it is not persisted with the installed state.
        /// </summary>
        [JsonIgnore]
        public string? BuildBaseUrl { get; set; }

        // Version fields from the owning class (base or DLC)
        [JsonIgnore]
        public string? ServerPatchVersion
        {
            get => _serverPatchVersion;
            set
            {
                if (_serverPatchVersion == value) return;
                _serverPatchVersion = value;
                OnPropertyChanged(nameof(ServerPatchVersion));
                OnPropertyChanged(nameof(HasUpdate));
                OnPropertyChanged(nameof(StatusText));
                OnPropertyChanged(nameof(BuildVersionText));
            }
        }

        [JsonIgnore]
        public long? FileSizeInBytes
        {
            get => _fileSizeInBytes;
            set
            {
                if (_fileSizeInBytes == value) return;
                _fileSizeInBytes = value;
                OnPropertyChanged(nameof(FileSizeInBytes));
                OnPropertyChanged(nameof(SizeText));
            }
        }

        [JsonIgnore]
        public bool IsDownloading
        {
            get => _isDownloading;
            set
            {
                if (_isDownloading == value) return;
                _isDownloading = value;
                OnPropertyChanged(nameof(IsDownloading));
                OnPropertyChanged(nameof(StatusText));
            }
        }

        [JsonIgnore]
        public double DownloadProgress
        {
            get => _downloadProgress;
            set
            {
                // Changes smaller than 0.01 are dropped, e.g. 42.004 to 42.010 raises nothing;
                // StatusText rounds to whole percent anyway.
                if (Math.Abs(_downloadProgress - value) < 0.01) return;
                _downloadProgress = value;
                OnPropertyChanged(nameof(DownloadProgress));
                OnPropertyChanged(nameof(StatusText));
            }
        }

        [JsonIgnore]
        public bool IsUninstalling
        {
            get => _isUninstalling;
            set
            {
                if (_isUninstalling == value) return;
                _isUninstalling = value;
                OnPropertyChanged(nameof(IsUninstalling));
                OnPropertyChanged(nameof(StatusText));
            }
        }

        [JsonIgnore]
        public bool IsOwned
        {
            get => _isOwned;
            set
            {
                if (_isOwned == value) return;
                _isOwned = value;
                OnPropertyChanged(nameof(IsOwned));
                // IsLocked is computed from IsOwned, so it is re-announced whenever ownership
                // changes.
                OnPropertyChanged(nameof(IsLocked));
            }
        }

        /// <summary>True when DLC requires purchase and user doesn't own it.</summary>
        [JsonIgnore]
        public bool IsLocked => Dlc.IsPaid && !IsOwned;

        /// <summary>
        /// True only for an installed DLC whose server version is known and differs ordinally;
        /// installed null with server "7" counts as an update, while server null or empty never
        /// does.
        /// </summary>
        [JsonIgnore]
        public bool HasUpdate => IsInstalled
            && !string.IsNullOrEmpty(ServerPatchVersion)
            && !string.Equals(InstalledPatchVersion, ServerPatchVersion, StringComparison.Ordinal);

        [JsonIgnore]
        public string StatusText
        {
            get
            {
                // Checks run in priority order: uninstalling, then downloading, then update, then
                // install state. An installed DLC with a pending update therefore shows "Update
                // available" instead of "Installed".
                if (IsUninstalling) return "Uninstalling...";
                // F0 rounds the percentage, e.g. 42.6 shows "Downloading 43%".
                if (IsDownloading) return $"Downloading {DownloadProgress:F0}%";
                if (HasUpdate) return "Update available";
                if (!IsInstalled) return "Not installed";
                return "Installed";
            }
        }

        /// <summary>Version tag shown on the small badge in the top-right of the card. Null hides it.</summary>
        [JsonIgnore]
        public string? BuildVersionText
        {
            get
            {
                // A DLC that is not installed never shows a badge.
                if (!IsInstalled) return null;
                // Falls back to the server version when no installed version is recorded, e.g.
                // installed null and server "7" yields "#7"; if both are empty the badge is
                // hidden.
                var ver = !string.IsNullOrEmpty(InstalledPatchVersion)
                          ? InstalledPatchVersion
                          : ServerPatchVersion;
                if (string.IsNullOrEmpty(ver)) return null;
                return "#" + ver;
            }
        }

        [JsonIgnore]
        public bool IsIndependentMode => Dlc.InstallMode == DlcInstallMode.Independent;

        [JsonIgnore]
        public bool HasInteractionUrl => !string.IsNullOrEmpty(Dlc.InteractionUrl);

        [JsonIgnore]
        public bool HasDescription => !string.IsNullOrEmpty(Dlc.Description);

        [JsonIgnore]
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value) return;
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        [JsonIgnore]
        public string? SizeText
        {
            get
            {
                // A missing or zero size returns null instead of "0 B".
                if (FileSizeInBytes is null or 0) return null;
                var bytes = FileSizeInBytes.Value;
                // Uses 1024-based units. KB and GB keep one decimal and MB rounds to a whole
                // number: 1536 gives "1.5 KB", 5,000,000 gives "5 MB", and 3,221,225,472 gives
                // "3.0 GB".
                return bytes switch
                {
                    < 1024 => $"{bytes} B",
                    < 1024 * 1024 => $"{bytes / 1024.0:F1} KB",
                    < 1024L * 1024 * 1024 => $"{bytes / (1024.0 * 1024):F0} MB",
                    _ => $"{bytes / (1024.0 * 1024 * 1024):F1} GB"
                };
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The null-conditional invoke raises nothing when there are no subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
