/*
 * Tracks the download queue, the active download and the download history for display, updating
 * entirely from events raised by the queue, state and history services. Each handler posts its
 * work to the Avalonia UI thread, where it sets the current-download properties or rebuilds
 * QueueItems or HistoryItems through the two refresh methods. A download's lifetime runs from
 * DownloadStarted, which records CurrentDownload, through DownloadStateChanged updates matched by
 * Id, to one of the completed, failed or cancelled events, which clear HasActiveDownload and
 * reload history. With the parameterless constructor no service is attached, so nothing subscribes
 * and the view model stays at its initial values.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using ReactiveUI;
using Avalonia.Threading;
using GameLauncher.Localization;
using GameLauncher.Models.Downloads;
using GameLauncher.Services.Download;
using GameLauncher.ViewModels.Base;
using Microsoft.Extensions.Logging;

namespace GameLauncher.ViewModels.Downloads;
using App = global::GameLauncher.App;

/// <summary>
/// ViewModel for the Download Monitor (embedded in DownloadBar)
/// </summary>
public class DownloadMonitorViewModel : ControlViewModelBase
{
    /// <summary>
    /// These references stay null when the parameterless constructor is used, which is why the
    /// subscription block and every handler reach them through null checks or null-conditional
    /// access.
    /// </summary>
    protected readonly IDownloadQueueService _queueService;
    protected readonly IDownloadStateService _stateService;
    protected readonly IDownloadHistoryService _historyService;
    protected readonly IDownloadPersistenceService _persistenceService;
    protected readonly ILogger<DownloadMonitorViewModel> _logger;

    /// <summary>
    /// The refresh methods clear and refill these collections rather than assigning new instances,
    /// so a view bound to them keeps the same object.
    /// </summary>
    private ObservableCollection<DownloadQueueItem> _queueItems = new();
    private ObservableCollection<DownloadQueueItem> _historyItems = new();
    private DownloadQueueItem? _currentDownload;
    private bool _hasActiveDownload = false;
    private bool _hasQueuedItems = false;
    private double _currentProgress = 0.0;
    private string _currentStatus = "Ready";
    private string _currentGameTitle = "";
    private string _currentEnvironmentName = "";

    public ObservableCollection<DownloadQueueItem> QueueItems
    {
        get => _queueItems;
        set => this.RaiseAndSetIfChanged(ref _queueItems, value);
    }

    public ObservableCollection<DownloadQueueItem> HistoryItems
    {
        get => _historyItems;
        set => this.RaiseAndSetIfChanged(ref _historyItems, value);
    }

    public DownloadQueueItem? CurrentDownload
    {
        get => _currentDownload;
        set => this.RaiseAndSetIfChanged(ref _currentDownload, value);
    }

    public bool HasActiveDownload
    {
        get => _hasActiveDownload;
        set => this.RaiseAndSetIfChanged(ref _hasActiveDownload, value);
    }

    public bool HasQueuedItems
    {
        get => _hasQueuedItems;
        set => this.RaiseAndSetIfChanged(ref _hasQueuedItems, value);
    }

    public double CurrentProgress
    {
        get => _currentProgress;
        set => this.RaiseAndSetIfChanged(ref _currentProgress, value);
    }

    public string CurrentStatus
    {
        get => _currentStatus;
        set => this.RaiseAndSetIfChanged(ref _currentStatus, value);
    }

    public string CurrentGameTitle
    {
        get => _currentGameTitle;
        set => this.RaiseAndSetIfChanged(ref _currentGameTitle, value);
    }

    public string CurrentEnvironmentName
    {
        get => _currentEnvironmentName;
        set => this.RaiseAndSetIfChanged(ref _currentEnvironmentName, value);
    }

    /// <summary>
    /// For design mode and XAML preview
    /// </summary>
    public DownloadMonitorViewModel()
    {
    }

    /// <summary>
    /// Chains to the parameterless constructor first, then subscribes to the events of each service
    /// that is not null; a null service contributes no events, so the monitor never updates from
    /// it.
    /// </summary>
    public DownloadMonitorViewModel(
        IDownloadQueueService queueService,
        IDownloadStateService stateService,
        IDownloadHistoryService historyService,
        IDownloadPersistenceService persistenceService,
        ILogger<DownloadMonitorViewModel> logger) : this()
    {
        _queueService = queueService;
        _stateService = stateService;
        _historyService = historyService;
        _persistenceService = persistenceService;
        _logger = logger;

        // Subscribe to events if services are available
        if (_queueService != null)
        {
            _queueService.DownloadQueued += OnDownloadQueued;
            _queueService.QueueChanged += OnQueueChanged;
        }

        if (_stateService != null)
        {
            _stateService.DownloadStarted += OnDownloadStarted;
            _stateService.DownloadStateChanged += OnDownloadStateChanged;
            _stateService.DownloadProgressUpdated += OnDownloadProgressUpdated;
            _stateService.DownloadCompleted += OnDownloadCompleted;
            _stateService.DownloadFailed += OnDownloadFailed;
            _stateService.DownloadCancelled += OnDownloadCancelled;
        }

        if (_historyService != null)
        {
            _historyService.HistoryChanged += OnHistoryChanged;
        }

        _logger?.LogInformation("DownloadMonitorViewModel initialized");
    }

    public ReactiveCommand<Unit, Unit> PauseCommand { get; set; }
    public ReactiveCommand<Unit, Unit> ResumeCommand { get; set; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; set; }
    public ReactiveCommand<DownloadQueueItem, Unit> RemoveQueueItemCommand { get; set; }
    public ReactiveCommand<Unit, Unit> ClearHistoryCommand { get; set; }

    /// <summary>
    /// Posting to Dispatcher.UIThread queues the work on the UI thread, so the bound collection and
    /// properties change there whatever thread raised the event, and the handler returns before the
    /// work runs. With no queue service, the lifted comparison null &gt; 0 yields false.
    /// </summary>
    private void OnDownloadQueued(object? sender, DownloadQueueItem item)
    {
        Dispatcher.UIThread.Post(() =>
        {
            RefreshQueueItems();
            HasQueuedItems = _queueService?.QueueCount > 0;
        });
    }

    /// <summary>
    /// Repeats the OnDownloadQueued work, so either event leaves QueueItems and HasQueuedItems
    /// matching the queue service.
    /// </summary>
    private void OnQueueChanged(object? sender, EventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            RefreshQueueItems();
            HasQueuedItems = _queueService?.QueueCount > 0;
        });
    }

    /// <summary>
    /// Records the started item as CurrentDownload, which later state changes are matched against
    /// by Id; missing game info or environment show as Unknown. The queue list is rebuilt so it
    /// reflects the queue service at this point.
    /// </summary>
    private void OnDownloadStarted(object? sender, DownloadQueueItem item)
    {
        Dispatcher.UIThread.Post(() =>
        {
            CurrentDownload = item;
            CurrentGameTitle = item.GameInfo?.App?.Title ?? "Unknown";
            CurrentEnvironmentName = item.Environment?.Name ?? "Unknown";
            HasActiveDownload = true;
            RefreshQueueItems();
        });
    }

    /// <summary>
    /// Only an item whose Id equals CurrentDownload's Id can change CurrentStatus; events for other
    /// items are ignored, and a null StatusMessage shows as In Progress.
    /// </summary>
    private void OnDownloadStateChanged(object? sender, DownloadQueueItem item)
    {
        Dispatcher.UIThread.Post(() =>
        {
            if (item?.Id == CurrentDownload?.Id)
            {
                CurrentStatus = item.StatusMessage ?? "In Progress";
            }
        });
    }

    private void OnDownloadProgressUpdated(object? sender, DownloadQueueItem item)
    {
    }

    /// <summary>
    /// Completion, failure and cancellation share one pattern: set a final status, clear
    /// HasActiveDownload and rebuild HistoryItems. CurrentDownload and CurrentGameTitle keep their
    /// last values, so the finished item stays the one state changes are matched against until the
    /// next start.
    /// </summary>
    private void OnDownloadCompleted(object? sender, DownloadQueueItem item)
    {
        App.LogErrorToFile($"[DownloadMonitorViewModel] OnDownloadCompleted called for '{item.GameInfo?.App?.Title}'");
        Dispatcher.UIThread.Post(() =>
        {
            CurrentStatus = "Completed";
            HasActiveDownload = false;
            RefreshHistoryItems();
            App.LogErrorToFile($"[DownloadMonitorViewModel] HasActiveDownload set to false");
        });
    }

    /// <summary>
    /// The status is the text Failed: followed by the item's StatusMessage, which interpolates as
    /// nothing when null.
    /// </summary>
    private void OnDownloadFailed(object? sender, DownloadQueueItem item)
    {
        Dispatcher.UIThread.Post(() =>
        {
            CurrentStatus = $"Failed: {item.StatusMessage}";
            HasActiveDownload = false;
            RefreshHistoryItems();
        });
    }

    private void OnDownloadCancelled(object? sender, DownloadQueueItem item)
    {
        Dispatcher.UIThread.Post(() =>
        {
            CurrentStatus = "Cancelled";
            HasActiveDownload = false;
            RefreshHistoryItems();
        });
    }

    private void OnHistoryChanged(object sender, EventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            RefreshHistoryItems();
        });
    }

    /// <summary>
    /// Rebuilds QueueItems from the queue service through the base class's ExecuteAsync under the
    /// label Refresh queue items; the returned task is discarded, so callers do not wait for it.
    /// When the service or its result is null, the existing list is left as it was.
    /// </summary>
    private void RefreshQueueItems()
    {
        _ = ExecuteAsync(async () =>
        {
            var items = _queueService?.GetQueueItems();
            if (items != null)
            {
                QueueItems.Clear();
                foreach (var item in items)
                {
                    QueueItems.Add(item);
                }
            }
        }, "Refresh queue items");
    }

    /// <summary>
    /// Uses the same clear-and-refill approach for HistoryItems from the history service; a null
    /// result leaves the current history in place.
    /// </summary>
    private void RefreshHistoryItems()
    {
        _ = ExecuteAsync(async () =>
        {
            var items = _historyService?.GetHistory();
            if (items != null)
            {
                HistoryItems.Clear();
                foreach (var item in items)
                {
                    HistoryItems.Add(item);
                }
            }
        }, "Refresh history items");
    }
}
