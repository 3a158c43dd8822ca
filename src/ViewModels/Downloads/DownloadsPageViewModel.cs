/*
 * Runs the downloads page by copying the shared download state manager and its progress service
 * into bindable properties for the view. The constructor loads localized labels and zeroed
 * statistics, builds commands that forward to the state manager, subscribes to the progress
 * service's streams, and then watches this object's own CurrentDownload, QueueCount and
 * CompletedDownloadsCount values. The two progress streams are sampled every 100 ms, and every
 * stream is moved to the UI scheduler before it writes properties. A change of current download
 * swaps the title and status badge and restarts the peak speed. Speeds and sizes are worked out in
 * binary megabytes from byte counts, and the stream subscriptions are released in Dispose.
 */
using Avalonia.Media;
using GameLauncher.Localization;
using GameLauncher.Models.App;
using GameLauncher.Models.Downloads;
using GameLauncher.Services.Download;
using GameLauncher.Services.Monitor;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Linq;

namespace GameLauncher.ViewModels.Downloads
{
    /// <summary>
    /// Base-class members used here without a local declaration (CurrentDownload,
    /// HasActiveDownload, QueueItems, HasQueuedItems and the command properties) are read and
    /// assigned as they stand.
    /// </summary>
    public class DownloadsPageViewModel : DownloadMonitorViewModel
    {
        /// <summary>
        /// Written with null-conditional calls everywhere, so a missing logger only silences
        /// logging and does not throw.
        /// </summary>
        private readonly ILogger<DownloadsPageViewModel> _logger;
        /// <summary>
        /// Taken from the state manager singleton in the constructor. SetupReactiveSubscriptions
        /// reads it, so it must be assigned before that call runs.
        /// </summary>
        private readonly IDownloadProgressService _progressService;
        /// <summary>
        /// Holds only the progress-service subscriptions built in SetupReactiveSubscriptions. It is
        /// an empty array when the service was null, which turns the Dispose loop into a no-op.
        /// </summary>
        private readonly IDisposable[] _subscriptions;

        /// <summary>
        /// Placeholder texts shown until a download arrives. SubscribeToModelChanges falls back to
        /// the same strings when the game info has no title or subtitle.
        /// </summary>
        private string? _currentGameTitle = "Game Title";
        private string? _currentGameSubtitle = "Game SubTitle";
        private string? _currentGameDescription = "Lorem ipsum dolor sit amet consectetur adipiscing elit. Dolor sit amet consectetur adipiscing elit quisque faucibus.";
        private bool _isVisible;
        private string? _playText = "PLAY";
        private string? _platformsText;
        private string? _networkText;
        private string? _peakSpeedLabelText;
        private string? _diskUsageLabelText;
        private string? _downloadingText;
        private string? _pauseText;
        private string? _noGameSelectedText;
        private string? _selectGameText;
        private string? _nextText;
        private string? _nextInQueueText;
        private string? _completedText;
        private string? _clearAllText;
        private string? _noCompletedYetText;
        private int _queueCount;
        private int _completedDownloadsCount;

        private double _downloadProgress = 0;
        private double _installProgress = 0;
        private string? _downloadProgressText;
        private string? _downloadProgressPercentText;
        private string? _installProgressText;
        private string? _networkSpeedText;
        private string? _peakSpeedText;
        private string? _diskUsageText;
        /// <summary>
        /// Highest speed seen in MB/s, not bytes. UpdateNetworkSpeed only raises it, and it returns
        /// to zero on a new current download, when the service reports inactivity, or in
        /// ResetStatistics.
        /// </summary>
        private double _peakSpeed = 0.0;
        /// <summary>
        /// Last speed in MB/s, kept so RefreshData can restart the peak from it.
        /// </summary>
        private double _currentNetworkSpeed = 0.0;

        private string? _statusBadgeText;
        private Color _statusBadgeIndicatorColor;
        private Color _statusBadgeBorderColor;
        private Color _statusBadgeBorderBackgroundColor;
        private Color _statusBadgeTextColor;

        private string? _downloadProgressLabel;
        private string? _installProgressLabel;

        private string? _statusMessageText;
        private string? _statusDescriptionText;
        private string? _statusIconValue = "fa-check-circle";
        /// <summary>
        /// Starts as the green check icon, the same icon and colour the "ready to play" branch of
        /// UpdateStatusBadgeForAppState sets.
        /// </summary>
        private Color _statusIconColor = Color.FromRgb(0x4C, 0xAF, 0x50);

        private ObservableCollection<CompletedDownloadItem>? _completedItems;
        private bool _showNoActiveDownloadsCard;
        private bool _showNoGameSelectedCard = false;
        private bool _showCompletedList;
        private bool _showEmptyCompletedMessage;

        /// <summary>
        /// Only ever cleared to null by RefreshData in the code shown.
        /// </summary>
        private string? _currentGameId;
        /// <summary>
        /// This is the sampling interval for the progress streams, so the UI gets at most one update
        /// per 100 ms.
        /// </summary>
        private const int UI_UPDATE_INTERVAL_MS = 100;
        /// <summary>
        /// DateTime.MinValue marks "no previous sample": UpdateDiskUsage then records a baseline
        /// and leaves the text alone.
        /// </summary>
        private DateTime _lastUpdateTime = DateTime.MinValue;
        /// <summary>
        /// Processed-byte count at the previous disk sample. UpdateDiskUsage subtracts it from the
        /// new count to get bytes written since then.
        /// </summary>
        private long _lastProcessedBytes;

        /// <summary>
        /// Remembers the game of the last non-null CurrentDownload. After the download clears, the
        /// badge can then show that game's installed or update state instead of a stale download
        /// state.
        /// </summary>
        private AppInfo? _lastDownloadedGame = null;
        /// <summary>
        /// These counters are written only by the file-count subscriptions and are not exposed as
        /// properties.
        /// </summary>
        private int _filesDownloadedCurrent = 0;
        private int _filesDownloadedTotal = 0;
        private int _filesProcessedCurrent = 0;
        private int _filesProcessedTotal = 0;

        public bool IsVisible
        {
            get => _isVisible;
            set => this.RaiseAndSetIfChanged(ref _isVisible, value);
        }

        public string? CurrentGameTitle
        {
            get => _currentGameTitle;
            set => this.RaiseAndSetIfChanged(ref _currentGameTitle, value);
        }

        public string? CurrentGameSubtitle
        {
            get => _currentGameSubtitle;
            set => this.RaiseAndSetIfChanged(ref _currentGameSubtitle, value);
        }

        public string? CurrentGameDescription
        {
            get => _currentGameDescription;
            set => this.RaiseAndSetIfChanged(ref _currentGameDescription, value);
        }

        public string? PlatformsText
        {
            get => _platformsText;
            set => this.RaiseAndSetIfChanged(ref _platformsText, value);
        }

        public string? PlayText
        {
            get => _playText;
            set => this.RaiseAndSetIfChanged(ref _playText, value);
        }

        public string? NetworkText
        {
            get => _networkText;
            set => this.RaiseAndSetIfChanged(ref _networkText, value);
        }

        public string? PeakSpeedLabelText
        {
            get => _peakSpeedLabelText;
            set => this.RaiseAndSetIfChanged(ref _peakSpeedLabelText, value);
        }

        public string? DiskUsageLabelText
        {
            get => _diskUsageLabelText;
            set => this.RaiseAndSetIfChanged(ref _diskUsageLabelText, value);
        }

        public string? DownloadingText
        {
            get => _downloadingText;
            set => this.RaiseAndSetIfChanged(ref _downloadingText, value);
        }

        public string? PauseText
        {
            get => _pauseText;
            set => this.RaiseAndSetIfChanged(ref _pauseText, value);
        }

        public string? NoGameSelectedText
        {
            get => _noGameSelectedText;
            set => this.RaiseAndSetIfChanged(ref _noGameSelectedText, value);
        }

        public string? SelectGameText
        {
            get => _selectGameText;
            set => this.RaiseAndSetIfChanged(ref _selectGameText, value);
        }

        public string? NextText
        {
            get => _nextText;
            set => this.RaiseAndSetIfChanged(ref _nextText, value);
        }

        public string? NextInQueueText
        {
            get => _nextInQueueText;
            set => this.RaiseAndSetIfChanged(ref _nextInQueueText, value);
        }

        public string? CompletedText
        {
            get => _completedText;
            set => this.RaiseAndSetIfChanged(ref _completedText, value);
        }

        public string? ClearAllText
        {
            get => _clearAllText;
            set => this.RaiseAndSetIfChanged(ref _clearAllText, value);
        }

        public string? NoCompletedYetText
        {
            get => _noCompletedYetText;
            set => this.RaiseAndSetIfChanged(ref _noCompletedYetText, value);
        }

        public int QueueCount
        {
            get => _queueCount;
            set => this.RaiseAndSetIfChanged(ref _queueCount, value);
        }

        public int CompletedDownloadsCount
        {
            get => _completedDownloadsCount;
            set => this.RaiseAndSetIfChanged(ref _completedDownloadsCount, value);
        }

        /// <summary>
        /// Fed from the progress service's CombinedProgress stream. It is separate from
        /// InstallProgress, which is fed from the DownloadProgress field of each ProgressUpdates
        /// item.
        /// </summary>
        public double DownloadProgress
        {
            get => _downloadProgress;
            set => this.RaiseAndSetIfChanged(ref _downloadProgress, value);
        }

        public double InstallProgress
        {
            get => _installProgress;
            set => this.RaiseAndSetIfChanged(ref _installProgress, value);
        }

        public string? DownloadProgressText
        {
            get => _downloadProgressText;
            set => this.RaiseAndSetIfChanged(ref _downloadProgressText, value);
        }

        public string? DownloadProgressPercentText
        {
            get => _downloadProgressPercentText;
            set => this.RaiseAndSetIfChanged(ref _downloadProgressPercentText, value);
        }

        public string? InstallProgressText
        {
            get => _installProgressText;
            set => this.RaiseAndSetIfChanged(ref _installProgressText, value);
        }

        public string? NetworkSpeedText
        {
            get => _networkSpeedText;
            set => this.RaiseAndSetIfChanged(ref _networkSpeedText, value);
        }

        public string? PeakSpeedText
        {
            get => _peakSpeedText;
            set => this.RaiseAndSetIfChanged(ref _peakSpeedText, value);
        }

        public string? DiskUsageText
        {
            get => _diskUsageText;
            set => this.RaiseAndSetIfChanged(ref _diskUsageText, value);
        }

        public string? StatusBadgeText
        {
            get => _statusBadgeText;
            set => this.RaiseAndSetIfChanged(ref _statusBadgeText, value);
        }

        public Color StatusBadgeIndicatorColor
        {
            get => _statusBadgeIndicatorColor;
            set => this.RaiseAndSetIfChanged(ref _statusBadgeIndicatorColor, value);
        }

        public Color StatusBadgeBorderColor
        {
            get => _statusBadgeBorderColor;
            set => this.RaiseAndSetIfChanged(ref _statusBadgeBorderColor, value);
        }

        public Color StatusBadgeBorderBackgroundColor
        {
            get => _statusBadgeBorderBackgroundColor;
            set => this.RaiseAndSetIfChanged(ref _statusBadgeBorderBackgroundColor, value);
        }

        public Color StatusBadgeTextColor
        {
            get => _statusBadgeTextColor;
            set => this.RaiseAndSetIfChanged(ref _statusBadgeTextColor, value);
        }

        public string? DownloadProgressLabel
        {
            get => _downloadProgressLabel;
            set => this.RaiseAndSetIfChanged(ref _downloadProgressLabel, value);
        }

        public string? InstallProgressLabel
        {
            get => _installProgressLabel;
            set => this.RaiseAndSetIfChanged(ref _installProgressLabel, value);
        }

        public string? StatusMessageText
        {
            get => _statusMessageText;
            set => this.RaiseAndSetIfChanged(ref _statusMessageText, value);
        }

        public string? StatusDescriptionText
        {
            get => _statusDescriptionText;
            set => this.RaiseAndSetIfChanged(ref _statusDescriptionText, value);
        }

        public string? StatusIconValue
        {
            get => _statusIconValue;
            set => this.RaiseAndSetIfChanged(ref _statusIconValue, value);
        }

        public Color StatusIconColor
        {
            get => _statusIconColor;
            set => this.RaiseAndSetIfChanged(ref _statusIconColor, value);
        }

        public ObservableCollection<CompletedDownloadItem>? CompletedItems
        {
            get => _completedItems;
            set => this.RaiseAndSetIfChanged(ref _completedItems, value);
        }

        /// <summary>
        /// UpdateCardVisibility sets this to true every time it runs, and it never sets it to any
        /// other value.
        /// </summary>
        public bool ShowNoActiveDownloadsCard
        {
            get => _showNoActiveDownloadsCard;
            set => this.RaiseAndSetIfChanged(ref _showNoActiveDownloadsCard, value);
        }

        public bool ShowNoGameSelectedCard
        {
            get => _showNoGameSelectedCard;
            set => this.RaiseAndSetIfChanged(ref _showNoGameSelectedCard, value);
        }

        public bool ShowCompletedList
        {
            get => _showCompletedList;
            set => this.RaiseAndSetIfChanged(ref _showCompletedList, value);
        }

        public bool ShowEmptyCompletedMessage
        {
            get => _showEmptyCompletedMessage;
            set => this.RaiseAndSetIfChanged(ref _showEmptyCompletedMessage, value);
        }

        /// <summary>
        /// Call order matters. The progress service must be set before SetupReactiveSubscriptions
        /// reads it. SubscribeToModelChanges runs last because WhenAnyValue pushes the current
        /// values at once, which already runs UpdateCardVisibility and the queue rebuild during
        /// construction.
        /// </summary>
        public DownloadsPageViewModel()
        {
            // A factory built here with no providers added, so logging goes wherever its default
            // configuration sends it.
            var loggerFactory = new LoggerFactory();
            _logger = loggerFactory.CreateLogger<DownloadsPageViewModel>();

            _progressService = Models.Downloads.DownloadStateManager.Instance.ProgressService;

            CompletedItems = new ObservableCollection<CompletedDownloadItem>();

            InitializeLocalizationStrings();
            InitializeDefaultValues();
            InitializeCommands();
            _subscriptions = SetupReactiveSubscriptions();
            SubscribeToModelChanges();
        }

        /// <summary>
        /// Also called from the IsDownloadActive subscription when a download stops. Its zero texts
        /// use "0 MB/s", while ResetStatistics writes "0.00 MB/s".
        /// </summary>
        private void InitializeDefaultValues()
        {
            NetworkSpeedText = "0 MB/s";
            PeakSpeedText = "0 MB/s";
            DiskUsageText = "0 MB/s";
            DownloadProgressText = "0 MB / 0 GB";
            DownloadProgressPercentText = "0%";
            InstallProgressText = "0%";
        }

        /// <summary>
        /// Public so texts can be reloaded later: RefreshData calls it again to pick up the current
        /// localization values.
        /// </summary>
        public void InitializeLocalizationStrings()
        {
            // Most labels come from the desktop localization table. PlayText comes from the core
            // localization table.
            PlatformsText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Generic_Platforms);
            PlayText = GameLauncherCore.Localization.Get(GameLauncherCore.LocalizationID.Generic_Play);
            NetworkText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_DownloadsPage_Network);
            PeakSpeedLabelText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_DownloadsPage_PeakSpeed);
            DiskUsageLabelText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_DownloadsPage_DiskUsage);
            DownloadingText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Downloading_Ellipsis);
            PauseText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Pause);
            NoGameSelectedText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_DownloadsPage_NoGameSelected);
            SelectGameText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_DownloadsPage_SelectGame);
            NextText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Next);
            NextInQueueText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_DownloadsPage_NextInQueue);
            CompletedText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Completed);
            ClearAllText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_DownloadsPage_ClearAll);
            NoCompletedYetText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_DownloadsPage_NoCompletedYet);
        }

        private void InitializeCommands()
        {
            // Looks up the current download first, so cancelling with nothing running does
            // nothing. Any exception is logged here and not passed on through the command.
            CancelCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                try
                {
                    var currentDownload = DownloadStateManager.Instance.GetCurrentDownload();
                    if (currentDownload is not null)
                    {
                        await DownloadStateManager.Instance.CancelCurrentDownloadAsync();
                        _logger?.LogInformation("Download cancelled");
                    }
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "Error cancelling download");
                }
            });
            // These commands have no local try/catch. A failing task reaches the ReactiveCommand's
            // ThrownExceptions stream instead of being logged here.
            PauseCommand = ReactiveCommand.CreateFromTask(() => DownloadStateManager.Instance.PauseCurrentDownloadAsync());
            ResumeCommand = ReactiveCommand.CreateFromTask(() => DownloadStateManager.Instance.ResumeCurrentDownloadAsync());
            // Removes by the item's Id, not by reference. The queue display is rebuilt later when
            // QueueCount changes.
            RemoveQueueItemCommand = ReactiveCommand.Create<DownloadQueueItem>(item => DownloadStateManager.Instance.RemoveFromQueue(item.Id));
            ClearHistoryCommand = ReactiveCommand.Create(() => DownloadStateManager.Instance.ClearHistory());
        }

        /// <summary>
        /// These subscriptions watch this object's own properties, so they react whether the base
        /// class or this class assigns them.
        /// </summary>
        private void SubscribeToModelChanges()
        {
            this.WhenAnyValue(x => x.CurrentDownload)
                .Subscribe(download =>
                {
                    // A new non-null download resets the peak speed, so the figure always belongs
                    // to the download on screen.
                    if (download is not null)
                    {
                        CurrentGameTitle = download.GameInfo?.App?.Title ?? "Game Title";
                        CurrentGameSubtitle = download.GameInfo?.App?.SubTitle ?? "Game SubTitle";
                        UpdateStatusBadgeForState(download.State);
                        _lastDownloadedGame = download.GameInfo;
                        _peakSpeed = 0.0;
                        PeakSpeedText = "0 MB/s";
                    }
                    else if (_lastDownloadedGame != null)
                    {
                        UpdateStatusBadgeForAppState(_lastDownloadedGame);
                    }

                    // Runs for both null and non-null downloads. When HasActiveDownload is false,
                    // it also zeroes the statistics.
                    UpdateCardVisibility();
                });

            // Rebuilds the queue list on every count change, including the first value pushed at
            // subscription time.
            this.WhenAnyValue(x => x.QueueCount)
                .Subscribe(_ => UpdateQueueDisplay());

            this.WhenAnyValue(x => x.CompletedDownloadsCount)
                .Subscribe(_ => UpdateCompletedDisplay());
        }

        /// <summary>
        /// Each subscription ends in an error handler that logs. In Rx, a stream that errors stops
        /// delivering, so that part of the display freezes while the others keep updating.
        /// </summary>
        private IDisposable[] SetupReactiveSubscriptions()
        {
            // With no service there is nothing to subscribe to, and the empty array keeps Dispose
            // valid.
            if (_progressService is null)
            {
                _logger?.LogWarning("ProgressService is null, cannot setup reactive subscriptions");
                return Array.Empty<IDisposable>();
            }

            var subscriptions = new List<IDisposable>();

            try
            {
                // Sample forwards the latest value once every 100 ms, so a steady stream keeps
                // the display moving. ObserveOn then moves the bound-property writes onto the UI
                // thread.
                var combinedProgressSubscription = _progressService.CombinedProgress
                    .Sample(TimeSpan.FromMilliseconds(UI_UPDATE_INTERVAL_MS))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(combinedProgress =>
                    {
                        // The cast truncates toward zero, so a progress of 99.9 shows as "99%",
                        // not "100%".
                        DownloadProgress = combinedProgress;
                        DownloadProgressPercentText = $"{(int)combinedProgress}%";
                    },
                    ex => _logger?.LogError(ex, "Error in CombinedProgress subscription"));

                subscriptions.Add(combinedProgressSubscription);

                // Null updates are dropped before sampling, so a null cannot replace the last
                // real sample.
                var progressUpdateSubscription = _progressService.ProgressUpdates
                    .Where(p => p != null)
                    .Sample(TimeSpan.FromMilliseconds(UI_UPDATE_INTERVAL_MS))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(progress =>
                    {
                        // InstallProgress and its text come from the DownloadProgress field of the
                        // update. The byte counts and speed from the same sample drive the other
                        // readouts.
                        InstallProgress = progress.DownloadProgress;
                        InstallProgressText = $"{(int)progress.DownloadProgress}%";
                        UpdateDownloadProgressText(progress.DownloadedBytes, progress.TotalDownloadBytes);
                        UpdateNetworkSpeed(progress.DownloadSpeed);
                        // Called at most once per 100 ms sample, so the rate it derives covers the
                        // time between delivered samples.
                        UpdateDiskUsage(progress.ProcessedBytes);
                    },
                    ex => _logger?.LogError(ex, "Error in ProgressUpdates subscription"));

                subscriptions.Add(progressUpdateSubscription);

                // The file counts are not sampled and only update fields. Nothing bound to the
                // view changes, so no change notification is raised here.
                var filesDownloadedSubscription = _progressService.FilesDownloadedUpdates
                    .Where(f => f != null)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(filesCount =>
                    {
                        _filesDownloadedCurrent = filesCount.CurrentCount;
                        _filesDownloadedTotal = filesCount.TotalCount;
                    },
                    ex => _logger?.LogError(ex, "Error in FilesDownloadedUpdates subscription"));

                subscriptions.Add(filesDownloadedSubscription);

                var filesProcessedSubscription = _progressService.FilesProcessedUpdates
                    .Where(f => f != null)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(filesCount =>
                    {
                        _filesProcessedCurrent = filesCount.CurrentCount;
                        _filesProcessedTotal = filesCount.TotalCount;
                    },
                    ex => _logger?.LogError(ex, "Error in FilesProcessedUpdates subscription"));

                subscriptions.Add(filesProcessedSubscription);

                // DistinctUntilChanged lets repeated false values through only once. A stop resets
                // the display a single time.
                var isActiveSubscription = _progressService.IsDownloadActive
                    .DistinctUntilChanged()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(isActive =>
                    {
                        // When a download becomes active again, nothing is reset here. The next
                        // samples overwrite the texts.
                        if (!isActive)
                        {
                            InitializeDefaultValues();
                            // _lastUpdateTime is not cleared here. UpdateDiskUsage instead skips
                            // the first sample after a restart when the processed count has gone
                            // down.
                            _peakSpeed = 0.0;
                        }
                    },
                    ex => _logger?.LogError(ex, "Error in IsDownloadActive subscription"));

                subscriptions.Add(isActiveSubscription);

                _logger?.LogInformation("Successfully setup reactive subscriptions to DownloadProgressService");
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Failed to setup reactive subscriptions");
            }

            return subscriptions.ToArray();
        }

        /// <summary>
        /// Sets the badge colours and the two progress labels for a download state. A state not
        /// listed leaves every badge property as it was. The Queued, Failed and Cancelled texts are
        /// fixed strings, while the other states read localized text.
        /// </summary>
        public void UpdateStatusBadgeForState(DownloadState state)
        {
            switch (state)
            {
                case DownloadState.Queued:
                    StatusBadgeText = "Queued";
                    StatusBadgeIndicatorColor = Colors.Gray;
                    StatusBadgeBorderColor = Color.FromRgb(0x75, 0x75, 0x75);
                    StatusBadgeBorderBackgroundColor = Color.FromRgb(0x2C, 0x2C, 0x2C);
                    StatusBadgeTextColor = Color.FromRgb(0xB8, 0xB8, 0xB8);
                    DownloadProgressLabel = "Download Progress";
                    InstallProgressLabel = "Overall Progress";
                    break;

                // Downloading and Processing share one blue badge and the same labels.
                case DownloadState.Downloading:
                case DownloadState.Processing:
                    StatusBadgeText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Downloading_Ellipsis);
                    StatusBadgeIndicatorColor = Color.FromRgb(0x21, 0x96, 0xF3);
                    StatusBadgeBorderColor = Color.FromRgb(0x21, 0x96, 0xF3);
                    StatusBadgeBorderBackgroundColor = Color.FromRgb(0x1F, 0x2F, 0x4A);
                    StatusBadgeTextColor = Color.FromRgb(0xA3, 0xC7, 0xE3);
                    DownloadProgressLabel = "Download Progress";
                    InstallProgressLabel = "Overall Progress";
                    break;

                case DownloadState.Verifying:
                    StatusBadgeText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Progress_VerifyingFiles);
                    StatusBadgeIndicatorColor = Color.FromRgb(0xFF, 0xA7, 0x26);
                    StatusBadgeBorderColor = Color.FromRgb(0xFF, 0xA7, 0x26);
                    StatusBadgeBorderBackgroundColor = Color.FromRgb(0x4A, 0x3C, 0x1F);
                    StatusBadgeTextColor = Color.FromRgb(0xFF, 0xD4, 0xA3);
                    DownloadProgressLabel = "Download Progress";
                    InstallProgressLabel = "Overall Progress";
                    break;

                case DownloadState.Completed:
                    StatusBadgeText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Status_Updated);
                    StatusBadgeIndicatorColor = Color.FromRgb(0x4C, 0xAF, 0x50);
                    StatusBadgeBorderColor = Color.FromRgb(0x4C, 0xAF, 0x50);
                    StatusBadgeBorderBackgroundColor = Color.FromRgb(0x1F, 0x4A, 0x2F);
                    StatusBadgeTextColor = Color.FromRgb(0xA5, 0xD6, 0xA7);
                    DownloadProgressLabel = "Download Progress";
                    InstallProgressLabel = "Overall Progress";
                    break;

                case DownloadState.Paused:
                    StatusBadgeText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_PAUSED);
                    StatusBadgeIndicatorColor = Color.FromRgb(0x75, 0x75, 0x75);
                    StatusBadgeBorderColor = Color.FromRgb(0x75, 0x75, 0x75);
                    StatusBadgeBorderBackgroundColor = Color.FromRgb(0x2C, 0x2C, 0x2C);
                    StatusBadgeTextColor = Color.FromRgb(0xB8, 0xB8, 0xB8);
                    DownloadProgressLabel = "Download Progress";
                    InstallProgressLabel = "Overall Progress";
                    break;

                // Failed swaps the two labels: DownloadProgressLabel reads "Overall Progress" and
                // InstallProgressLabel reads "Download Progress".
                case DownloadState.Failed:
                    StatusBadgeText = "Failed";
                    StatusBadgeIndicatorColor = Color.FromRgb(0xF4, 0x43, 0x36);
                    StatusBadgeBorderColor = Color.FromRgb(0xF4, 0x43, 0x36);
                    StatusBadgeBorderBackgroundColor = Color.FromRgb(0x4D, 0x1F, 0x1A);
                    StatusBadgeTextColor = Color.FromRgb(0xFF, 0xCD, 0xD2);
                    DownloadProgressLabel = "Overall Progress";
                    InstallProgressLabel = "Download Progress";
                    break;

                case DownloadState.Cancelled:
                    StatusBadgeText = "Cancelled";
                    StatusBadgeIndicatorColor = Color.FromRgb(0x75, 0x75, 0x75);
                    StatusBadgeBorderColor = Color.FromRgb(0x75, 0x75, 0x75);
                    StatusBadgeBorderBackgroundColor = Color.FromRgb(0x2C, 0x2C, 0x2C);
                    StatusBadgeTextColor = Color.FromRgb(0xB8, 0xB8, 0xB8);
                    DownloadProgressLabel = "Download Cancelled";
                    InstallProgressLabel = "Installation Cancelled";
                    break;
            }
        }

        /// <summary>
        /// Chooses one of three badges by checking in order: not installed, then update available,
        /// then ready. A game that is not installed but flags an update still shows "not
        /// installed". Unlike UpdateStatusBadgeForState, this also sets the status message,
        /// description, icon and icon colour.
        /// </summary>
        public void UpdateStatusBadgeForAppState(AppInfo? gameInfo)
        {
            // With no game there is nothing to show, and every badge property is left unchanged.
            if (gameInfo == null)
                return;

            if (!gameInfo.IsInstalledGlobally)
            {
                StatusBadgeText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_NotInstalled);
                StatusBadgeIndicatorColor = Color.FromRgb(0x75, 0x75, 0x75);
                StatusBadgeBorderColor = Color.FromRgb(0x75, 0x75, 0x75);
                StatusBadgeBorderBackgroundColor = Color.FromRgb(0x2C, 0x2C, 0x2C);
                StatusBadgeTextColor = Color.FromRgb(0xB8, 0xB8, 0xB8);
                StatusMessageText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_NotInstalled);
                StatusDescriptionText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_DownloadsPage_NotInstalledDescription);
                StatusIconValue = "fa-circle-xmark";
                StatusIconColor = Color.FromRgb(0x75, 0x75, 0x75);
            }
            else if (gameInfo.HasUpdateAvailable)
            {
                StatusBadgeText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Status_NeedUpdate);
                StatusBadgeIndicatorColor = Color.FromRgb(0xFF, 0xC1, 0x07);
                StatusBadgeBorderColor = Color.FromRgb(0xFF, 0xC1, 0x07);
                StatusBadgeBorderBackgroundColor = Color.FromRgb(0x4D, 0x3C, 0x1F);
                StatusBadgeTextColor = Color.FromRgb(0xFF, 0xE0, 0x82);
                StatusMessageText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Status_NeedUpdate);
                StatusDescriptionText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_DownloadsPage_NeedUpdateDescription);
                StatusIconValue = "fa-circle-exclamation";
                StatusIconColor = Color.FromRgb(0xFF, 0xC1, 0x07);
            }
            else
            {
                StatusBadgeText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Status_Updated);
                StatusBadgeIndicatorColor = Color.FromRgb(0x4C, 0xAF, 0x50);
                StatusBadgeBorderColor = Color.FromRgb(0x4C, 0xAF, 0x50);
                StatusBadgeBorderBackgroundColor = Color.FromRgb(0x1F, 0x4A, 0x2F);
                StatusBadgeTextColor = Color.FromRgb(0xA5, 0xD6, 0xA7);
                StatusMessageText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_DownloadsPage_ReadyToPlay);
                StatusDescriptionText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_DownloadsPage_ReadyToPlayDescription);
                StatusIconValue = "fa-check-circle";
                StatusIconColor = Color.FromRgb(0x4C, 0xAF, 0x50);
            }
        }

        /// <summary>
        /// Mixes units on purpose: the downloaded amount is shown in MB with one decimal, the total
        /// in GB with two. Example: 524288000 downloaded and 2147483648 total bytes give "500.0 MB
        /// / 2.00 GB". A zero total prints "0.00 GB" without dividing by it.
        /// </summary>
        public void UpdateDownloadProgressText(long downloadedBytes, long totalBytes)
        {
            double mbDownloaded = downloadedBytes / (1024.0 * 1024.0);
            double gbTotal = totalBytes / (1024.0 * 1024.0 * 1024.0);
            DownloadProgressText = $"{mbDownloaded:F1} MB / {gbTotal:F2} GB";
        }

        /// <summary>
        /// Turns bytes per second into binary MB/s. For example, 3145728 B/s shows "3.00 MB/s". The
        /// peak moves only on a strictly higher value, so an equal reading leaves PeakSpeedText
        /// untouched.
        /// </summary>
        public void UpdateNetworkSpeed(double speedBytesPerSecond)
        {
            double mbPerSecond = speedBytesPerSecond / (1024.0 * 1024.0);

            _currentNetworkSpeed = mbPerSecond;
            NetworkSpeedText = $"{mbPerSecond:F2} MB/s";

            if (mbPerSecond > _peakSpeed)
            {
                _peakSpeed = mbPerSecond;
                PeakSpeedText = $"{_peakSpeed:F2} MB/s";
            }
        }

        // Disk usage: bytes written to the install folder (processed) per second since the last sample.
        private void UpdateDiskUsage(long processedBytes)
        {
            // Uses UTC wall-clock time between calls, not a timestamp from the progress item.
            var now = DateTime.UtcNow;
            double seconds = (now - _lastUpdateTime).TotalSeconds;
            // The text changes only when there is a baseline, time has passed (avoiding a divide
            // by zero), and the count has not gone down. Example: 10485760 then 20971520 processed
            // bytes 0.5 s apart give 10 MB / 0.5 s = "20.00 MB/s". A lower count, as when a new
            // download starts from zero, skips the text but still resets the baseline below.
            if (_lastUpdateTime != DateTime.MinValue && seconds > 0 && processedBytes >= _lastProcessedBytes)
                DiskUsageText = $"{(processedBytes - _lastProcessedBytes) / seconds / (1024.0 * 1024.0):F2} MB/s";
            _lastUpdateTime = now;
            _lastProcessedBytes = processedBytes;
        }

        // The items still waiting (the running one has left the queue), in queue order.
        private void UpdateQueueDisplay()
        {
            // Replaces the collection with a fresh copy instead of editing it, so the view rebinds
            // to a snapshot of the state manager's queue.
            QueueItems = new ObservableCollection<DownloadQueueItem>(DownloadStateManager.Instance.GetQueueItems());
            HasQueuedItems = QueueItems.Count > 0;
        }

        private void UpdateCompletedDisplay()
        {
        }

        /// <summary>
        /// Unlike InitializeDefaultValues, this also clears the peak and current speed and the
        /// disk-sample baseline. The next UpdateDiskUsage call then only records a baseline.
        /// _lastProcessedBytes is kept, but without a baseline time it is not used for a rate.
        /// </summary>
        public void ResetStatistics()
        {
            NetworkSpeedText = "0.00 MB/s";
            PeakSpeedText = "0.00 MB/s";
            DiskUsageText = "0.00 MB/s";
            DownloadProgressText = "0 MB / 0 GB";
            DownloadProgressPercentText = "0%";
            InstallProgressText = "0%";
            _peakSpeed = 0.0;
            _currentNetworkSpeed = 0.0;
            _lastUpdateTime = DateTime.MinValue;
        }

        /// <summary>
        /// The two card flags are fixed values here and do not depend on the current download.
        /// </summary>
        private void UpdateCardVisibility()
        {
            ShowNoActiveDownloadsCard = true;
            ShowNoGameSelectedCard = false;

            // Statistics reset only when no download is active, so switching between active
            // downloads keeps the readouts running.
            if (!HasActiveDownload)
            {
                ResetStatistics();
            }
        }

        /// <summary>
        /// Order matters for the peak. When no download is active, UpdateCardVisibility first
        /// zeroes _currentNetworkSpeed, so the peak becomes "0.00 MB/s". With an active download,
        /// the peak restarts from the last measured speed, for example 2.50 MB/s.
        /// </summary>
        public void RefreshData()
        {
            UpdateCardVisibility();
            InitializeLocalizationStrings();
            _peakSpeed = _currentNetworkSpeed;
            PeakSpeedText = $"{_peakSpeed:F2} MB/s";
            _currentGameId = null;
        }

        /// <summary>
        /// Releases the stored progress subscriptions before the base class disposes, so no sampled
        /// update writes to a disposed object through them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_subscriptions is not null)
                {
                    foreach (var subscription in _subscriptions)
                    {
                        // The null-conditional call tolerates null entries in the array.
                        subscription?.Dispose();
                    }
                }
            }

            base.Dispose(disposing);
        }
    }
}
