/*
 * Turns the download progress service's streams into bindable status strings and visibility flags
 * for a status strip. The constructor takes the service from DownloadStateManager.Instance and
 * sets up four Rx subscriptions. Progress updates, downloaded-file counts and processed-file
 * counts are each gated on IsDownloadActive and moved to the UI thread. The IsDownloadActive
 * stream itself shows the whole panel or resets it on each change. The Show and Hide methods set
 * individual flags and then recompute the overall IsControlVisible, and Dispose detaches every
 * subscription held in _subscriptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using GameLauncher.Localization;
using GameLauncher.Models.Downloads;
using GameLauncher.Services.Download;
using GameLauncher.Views;
using GameLauncherCore.DownloadMonitor.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ReactiveUI;

namespace GameLauncher.ViewModels.UI;
using App = global::GameLauncher.App;

public class StatusTextViewModel : ReactiveObject, IDisposable
{
    /// <summary>
    /// Source of all four observables. When it is null, SetupReactiveSubscriptions returns an empty
    /// array and every property keeps its default.
    /// </summary>
    private readonly IDownloadProgressService _progressService;
    private readonly ILogger<StatusTextViewModel> _logger;
    /// <summary>
    /// Assigned on every constructor path, either to the subscriptions built in
    /// SetupReactiveSubscriptions or to an empty array, so Dispose has a non-null array to walk.
    /// </summary>
    private readonly IDisposable[] _subscriptions;
    
    public StatusTextViewModel()
    {
        try
        {
            _progressService = DownloadStateManager.Instance.ProgressService;
            
            // The builder lambda is empty, so the factory is created without any providers
            // configured here.
            var loggerFactory = Microsoft.Extensions.Logging.LoggerFactory.Create(builder => { });
            _logger = loggerFactory.CreateLogger<StatusTextViewModel>();
            
            // Must run after _progressService and _logger are assigned, because
            // SetupReactiveSubscriptions reads both of them.
            _subscriptions = SetupReactiveSubscriptions();
            
            _logger?.LogInformation("StatusTextViewModel initialized with reactive subscriptions");
        }
        catch (Exception ex)
        {
            // If the failure happens at the service lookup, _logger is still null and the
            // null-conditional call skips the log.
            _logger?.LogError(ex, "Failed to initialize StatusTextViewModel");
            // An empty fallback leaves Dispose with nothing to detach.
            _subscriptions = [];
        }
    }

    #region Properties
    
    /// <summary>
    /// Shown until the first progress update replaces it. The inactive-state reset never writes
    /// StatusText, so this default is not restored later.
    /// </summary>
    private string _StatusText = "Ready";
    public string StatusText
    {
        get => _StatusText;
        set => this.RaiseAndSetIfChanged(ref _StatusText, value);
    }

    private bool _StatusTextVisible;
    public bool StatusTextVisible
    {
        get => _StatusTextVisible;
        set => this.RaiseAndSetIfChanged(ref _StatusTextVisible, value);
    }

    private string _ProgressTextDetail = "";
    public string ProgressTextDetail
    {
        get => _ProgressTextDetail;
        set => this.RaiseAndSetIfChanged(ref _ProgressTextDetail, value);
    }

    private bool _ProgressTextDetailVisible;
    public bool ProgressTextDetailVisible
    {
        get => _ProgressTextDetailVisible;
        set => this.RaiseAndSetIfChanged(ref _ProgressTextDetailVisible, value);
    }

    /// <summary>
    /// Matches the text the inactive-state reset writes back, so a fresh instance and a reset one
    /// read the same.
    /// </summary>
    private string _FilesDownloadedCount = "0 / 0 files downloaded";
    public string FilesDownloadedCount
    {
        get => _FilesDownloadedCount;
        set => this.RaiseAndSetIfChanged(ref _FilesDownloadedCount, value);
    }

    private bool _FilesDownloadedCountVisible;
    public bool FilesDownloadedCountVisible
    {
        get => _FilesDownloadedCountVisible;
        set => this.RaiseAndSetIfChanged(ref _FilesDownloadedCountVisible, value);
    }

    private string _FilesProcessedCount = "0 / 0 files processed";
    public string FilesProcessedCount
    {
        get => _FilesProcessedCount;
        set => this.RaiseAndSetIfChanged(ref _FilesProcessedCount, value);
    }

    private bool _FilesProcessedCountVisible;
    public bool FilesProcessedCountVisible
    {
        get => _FilesProcessedCountVisible;
        set => this.RaiseAndSetIfChanged(ref _FilesProcessedCountVisible, value);
    }

    /// <summary>
    /// True whenever any of the four element flags is true. Within this class only
    /// UpdateControlVisibility writes it.
    /// </summary>
    private bool _IsControlVisible;
    public bool IsControlVisible
    {
        get => _IsControlVisible;
        set => this.RaiseAndSetIfChanged(ref _IsControlVisible, value);
    }

    private bool _IsSlowDownloadWarningVisible;
    public bool IsSlowDownloadWarningVisible
    {
        get => _IsSlowDownloadWarningVisible;
        set => this.RaiseAndSetIfChanged(ref _IsSlowDownloadWarningVisible, value);
    }

    private string _SlowDownloadWarningTooltip = "";
    public string SlowDownloadWarningTooltip
    {
        get => _SlowDownloadWarningTooltip;
        set => this.RaiseAndSetIfChanged(ref _SlowDownloadWarningTooltip, value);
    }

    /// <summary>
    /// Threshold for displaying the slow download warning.
    /// 1 MB/s = 1048576 bytes per second
    /// </summary>
    private const double SlowDownloadWarningThresholdBytesPerSecond = 1.048576e+06;

    /// <summary>
    /// When true, the InfoStrip won't hide its status text when download completes.
    /// Used for update scenarios where we want to show "Please restart" after completion.
    /// </summary>
    public bool PreserveStatusText { get; set; }

    #endregion

    #region Utility Methods
    
    private static string BytesToGB(long bytes)
    {
        // Divides by 1024 three times, so 1610612736 bytes becomes 1.5 and formats as "1.50". F2
        // uses the current culture's decimal separator.
        double gb = bytes / 1024.0 / 1024.0 / 1024.0;
        return $"{gb:F2}";
    }

    private static string BytesToMBps(double bytesPerSecond)
    {
        // Divides by 1024 twice, so 524288 bytes per second becomes 0.5 and formats as "0.50".
        double mbps = bytesPerSecond / 1024.0 / 1024.0;
        return $"{mbps:F2}";
    }

    #endregion

    #region Reactive Subscription Setup

    /// <summary>
    /// Builds the three data pipelines and the activity pipeline, returning their disposables for
    /// Dispose.
    /// </summary>
    private IDisposable[] SetupReactiveSubscriptions()
    {
        // Without a service there is nothing to subscribe to, so an empty array is returned
        // instead of throwing.
        if (_progressService == null)
        {
            _logger?.LogWarning("ProgressService is null, cannot setup reactive subscriptions");
            return [];
        }

        // Each subscription is added as soon as it is created, so an exception partway through
        // still leaves the earlier ones in the list.
        var subscriptions = new List<IDisposable>();

        // CombineLatest emits nothing until both the data stream and IsDownloadActive have
        // produced a value, and then re-emits on either one. Switching active to true therefore
        // replays the last data value, and the following Where drops pairs whose flag is false.
        // Sample in the progress pipeline forwards only the newest value once per 100 ms window,
        // and only if a new one arrived.
        try
        {
            // Subscribe to ProgressUpdates
            var progressSubscription = _progressService.ProgressUpdates
                .Where(p => p != null)
                .CombineLatest(_progressService.IsDownloadActive, (progress, isActive) => new { progress, isActive })
                .Where(x => x.isActive)
                .Select(x => x.progress)
                .Sample(TimeSpan.FromMilliseconds(100))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(progress =>
                {
                    // Critical: Check if download is still active before updating visibility flags
                    // This prevents race condition where CompleteDownload() sets IsActive=false
                    // but sampled events still arrive and set StatusTextVisible back to true
                    if (_progressService == null || !_progressService.IsDownloadActive.FirstAsync().Wait())
                    {
                        // The flag paired by CombineLatest can be stale by the time Sample and
                        // ObserveOn deliver the value. The guard above calls FirstAsync().Wait(),
                        // which blocks until a new subscription to IsDownloadActive yields its
                        // first value, and the update is dropped when that value is false.
                        App.LogErrorToFile("[StatusTextViewModel] Skipping progress update - download no longer active");
                        return;
                    }
                    
                    // Installing reuses the Downloading wording. Any stage not listed falls back
                    // to the service's own StatusMessage.
                    var detailText = progress.CurrentStage switch
                    {
                        DownloadStage.Initialization => "Analyzing files...",
                        DownloadStage.Downloading => "Downloading files...",
                        DownloadStage.Installing => "Downloading files...",
                        DownloadStage.Verifying => "Verifying files...",
                        _ => progress.StatusMessage
                    };

                    StatusText = detailText;

                    // For example, Downloading with 1610612736 of 5368709120 bytes at 524288 bytes
                    // per second gives "1.50/5.00 GB (@0.50 MB/s)". Initialization with 3 of 10
                    // files gives "Analyzed: 3/10", and unlisted stages give an empty string.
                    var progressText = progress.CurrentStage switch
                    {
                        DownloadStage.Initialization => $"Analyzed: {progress.FilesAnalyzed}/{progress.TotalFilesToAnalyze}",
                        DownloadStage.Downloading => $"{BytesToGB(progress.DownloadedBytes)}/{BytesToGB(progress.TotalDownloadBytes)} GB (@{BytesToMBps(progress.DownloadSpeed)} MB/s)",
                        DownloadStage.Installing => $"{BytesToGB(progress.DownloadedBytes)}/{BytesToGB(progress.TotalDownloadBytes)} GB (@{BytesToMBps(progress.DownloadSpeed)} MB/s)",
                        DownloadStage.Verifying => "Verifying...",
                        _ => ""
                    };
                    
                    ProgressTextDetail = progressText;

                    // An empty detail string hides the detail line. This setter does not call
                    // UpdateControlVisibility, so IsControlVisible is not recomputed here.
                    var isVisible = !String.IsNullOrEmpty(progressText);
                    ProgressTextDetailVisible = isVisible;

                    // Slow download warning logic
                    // Only show when actively downloading or installing
                    // and speed is positive but below 1 MB/s
                    var isProgressable = progress.CurrentStage == DownloadStage.Downloading || 
                                         progress.CurrentStage == DownloadStage.Installing;
                    // The comparison is strict on both ends. At 524288 bytes per second the
                    // warning shows, while speeds of 0, exactly 1048576 or 2097152 do not.
                    var hasPositiveSpeed = progress.DownloadSpeed > 0 && progress.DownloadSpeed < SlowDownloadWarningThresholdBytesPerSecond;
                    IsSlowDownloadWarningVisible = isProgressable && hasPositiveSpeed;

                    // The tooltip is rebuilt only while the warning is visible. When hidden, the
                    // previous tooltip text is left in place.
                    if (IsSlowDownloadWarningVisible)
                    {
                        var tooltipText = DesktopLocalization.Get(
                            DesktopLocalizationID.Desktop_Tooltip_SlowDownloadWarning,
                            BytesToMBps(progress.DownloadSpeed));
                        
                        // Append speed limit info if active
                        long limit = GameLauncherCore.PatchParameters.MaxBandwidthBytesPerSecond;
                        // Zero or a negative limit adds nothing. A limit of 2500000 divided by
                        // 1000000 prints as "2.5", and 3000000 prints as "3" because the 0.##
                        // format drops trailing zeros.
                        if (limit > 0)
                        {
                            double limitMBps = limit / 1_000_000.0;
                            tooltipText += $"\n\n⚠ Speed limit active: {limitMBps:0.##} MB/s";
                        }
                        
                        SlowDownloadWarningTooltip = tooltipText;
                    }
                },
                ex =>
                {
                    // The error handler only logs. Under Rx rules an errored sequence ends, so
                    // this pipeline delivers no further updates.
                    _logger?.LogError(ex, "Error in ProgressUpdates subscription");
                });

            // Each disposable goes into the list right after its pipeline is built.
            subscriptions.Add(progressSubscription);

            // Subscribe to FilesDownloadedUpdates
            var filesDownloadedSubscription = _progressService.FilesDownloadedUpdates
                .Where(f => f != null)
                .CombineLatest(_progressService.IsDownloadActive, (filesCount, isActive) => new { filesCount, isActive })
                .Where(x => x.isActive)
                .Select(x => x.filesCount)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(filesCount =>
                {
                    // Critical: Check if download is still active before updating visibility flags
                    // This prevents race condition where CompleteDownload() sets IsActive=false
                    // but late events still arrive and set visibility flags back to true
                    if (_progressService == null || !_progressService.IsDownloadActive.FirstAsync().Wait())
                    {
                        // Same active re-check as the progress pipeline. This pipeline has no
                        // Sample, so every count update that passes the gate is applied.
                        App.LogErrorToFile("[StatusTextViewModel] Skipping files downloaded update - download no longer active");
                        return;
                    }
                    
                    // For example, 12 of 40 gives "12 / 40 files downloaded". Setting the flag
                    // directly here does not recompute IsControlVisible.
                    FilesDownloadedCount = $"{filesCount.CurrentCount} / {filesCount.TotalCount} files downloaded";
                    FilesDownloadedCountVisible = true;
                },
                ex =>
                {
                    _logger?.LogError(ex, "Error in FilesDownloadedUpdates subscription");
                });

            subscriptions.Add(filesDownloadedSubscription);

            // Subscribe to FilesProcessedUpdates
            var filesProcessedSubscription = _progressService.FilesProcessedUpdates
                .Where(f => f != null)
                .CombineLatest(_progressService.IsDownloadActive, (filesCount, isActive) => new { filesCount, isActive })
                .Where(x => x.isActive)
                .Select(x => x.filesCount)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(filesCount =>
                {
                    // Critical: Check if download is still active before updating visibility flags
                    // This prevents race condition where CompleteDownload() sets IsActive=false
                    // but late events still arrive and set visibility flags back to true
                    if (_progressService == null || !_progressService.IsDownloadActive.FirstAsync().Wait())
                    {
                        App.LogErrorToFile("[StatusTextViewModel] Skipping files processed update - download no longer active");
                        return;
                    }
                    
                    // For example, 5 of 40 gives "5 / 40 files processed". As with downloaded
                    // counts, the flag is set without recomputing IsControlVisible.
                    FilesProcessedCount = $"{filesCount.CurrentCount} / {filesCount.TotalCount} files processed";
                    FilesProcessedCountVisible = true;
                },
                ex =>
                {
                    _logger?.LogError(ex, "Error in FilesProcessedUpdates subscription");
                });

            subscriptions.Add(filesProcessedSubscription);

            // Subscribe to IsDownloadActive state changes (force reset on cancellation)
            var isActiveSubscription = _progressService.IsDownloadActive
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(isActive =>
                {
                    // DistinctUntilChanged drops repeated values, so the show path and the reset
                    // path each run once per actual transition.
                    _logger?.LogInformation($"IsDownloadActive changed to: {isActive}");
                    App.LogErrorToFile($"[StatusTextViewModel] IsDownloadActive changed to: {isActive}");
                    
                    // Both count lines are shown at once, displaying their current text (the "0 /
                    // 0" defaults after a reset) until the first counts arrive.
                    if (isActive)
                    {
                        App.LogErrorToFile("[StatusTextViewModel] Calling ShowStatus() - StatusTextVisible will become TRUE");
                        ShowStatus();
                        ShowFileCount();
                    }
                    else
                    {
                        // Force reset everything when download stops (cancel/success/failure)
                        _logger?.LogInformation("Resetting StatusTextViewModel - hiding and clearing values");
                        
                        // With PreserveStatusText set, StatusTextVisible and
                        // ProgressTextDetailVisible keep their current values, and StatusText
                        // keeps whatever text was last written.
                        if (PreserveStatusText)
                        {
                            // Update flow: Keep status visible to show "Please restart to apply changes"
                            App.LogErrorToFile("[StatusTextViewModel] Download inactive - Skipping HideStatus() because PreserveStatusText is true");
                        }
                        else
                        {
                            App.LogErrorToFile("[StatusTextViewModel] Download inactive - Calling HideStatus() - StatusTextVisible will become FALSE");
                            HideStatus();
                        }
                        
                        // Runs on both branches. Its recomputation of IsControlVisible stays true
                        // when the preserved status line is still visible, and otherwise becomes
                        // false.
                        HideFileCount();
                        
                        // Clear all text values
                        ProgressTextDetail = "";
                        // Cleared after the visibility changes. StatusText and
                        // SlowDownloadWarningTooltip are not touched by the reset.
                        IsSlowDownloadWarningVisible = false;
                        FilesDownloadedCount = "0 / 0 files downloaded";
                        FilesProcessedCount = "0 / 0 files processed";
                        
                        _logger?.LogInformation("StatusTextViewModel reset complete");
                    }
                },
                ex =>
                {
                    _logger?.LogError(ex, "Error in IsDownloadActive subscription");
                });

            // The activity subscription is the last one added, after all three data pipelines.
            subscriptions.Add(isActiveSubscription);

            _logger?.LogInformation("Successfully setup reactive subscriptions to DownloadProgressService");
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to setup reactive subscriptions");
        }

        // Returns a copy of the list as an array, including only the subscriptions created before
        // any exception.
        return [.. subscriptions];
    }

    #endregion

    #region Public Methods
    
    /// <summary>
    /// Shows status text visibility
    /// </summary>
    public void ShowStatus()
    {
        // Leaves ProgressTextDetailVisible unchanged. The progress pipeline sets that flag from
        // whether the detail text is empty.
        StatusTextVisible = true;
        UpdateControlVisibility();
    }

    /// <summary>
    /// Hides status text visibility
    /// </summary>
    public void HideStatus()
    {
        StatusTextVisible = false;
        // Unlike ShowStatus, this also hides the detail line, so both status lines go away
        // together.
        ProgressTextDetailVisible = false;
        UpdateControlVisibility();
    }

    /// <summary>
    /// Shows file count visibility
    /// </summary>
    public void ShowFileCount()
    {
        FilesDownloadedCountVisible = true;
        FilesProcessedCountVisible = true;
        UpdateControlVisibility();
    }

    /// <summary>
    /// Hides file count visibility
    /// </summary>
    public void HideFileCount()
    {
        FilesDownloadedCountVisible = false;
        FilesProcessedCountVisible = false;
        UpdateControlVisibility();
    }

    /// <summary>
    /// Updates the overall control visibility based on individual element states
    /// </summary>
    private void UpdateControlVisibility()
    {
        // For example, with only FilesProcessedCountVisible true the control remains visible, and
        // it hides only when all four flags are false.
        var newValue = StatusTextVisible || ProgressTextDetailVisible || FilesDownloadedCountVisible || FilesProcessedCountVisible;
        // The comparison keeps the trace line to actual changes. RaiseAndSetIfChanged would
        // already suppress a notification for an unchanged value.
        if (IsControlVisible != newValue)
        {
            App.LogErrorToFile($"[StatusTextViewModel.UpdateControlVisibility] Changing IsControlVisible from {IsControlVisible} to {newValue}");
            IsControlVisible = newValue;
        }
    }

    #endregion

    #region IDisposable Implementation

    public void Dispose()
    {
        if (_subscriptions != null)
        {
            // Disposing each subscription detaches its handler, so no property is written after
            // this point. Null entries are skipped.
            foreach (var subscription in _subscriptions)
            {
                subscription?.Dispose();
            }
        }

        _logger?.LogInformation("StatusTextViewModel disposed");
    }

    #endregion
}
