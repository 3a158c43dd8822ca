using Avalonia.Controls;
using GameLauncher.Models.Downloads;
using GameLauncher.Services.Download;
using GameLauncher.Services.Monitor;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;

namespace GameLauncher.ViewModels.UI;

/// <summary>
/// ViewModel for managing progress indicators, including circular progress bars and percentage text, with reactive updates from download services.
/// </summary>
public class ProgressIndicatorViewModel : ReactiveObject, IDisposable
{
    /// <summary>
    /// Service for accessing download progress information.
    /// </summary>
    private readonly IDownloadProgressService? _progressService;
    
    /// <summary>
    /// Logger for diagnostic output.
    /// </summary>
    private readonly ILogger<ProgressIndicatorViewModel>? _logger;
    
    /// <summary>
    /// Disposables for reactive subscriptions.
    /// </summary>
    private readonly IDisposable[] _subscriptions;

    /// <summary>
    /// Only the getter reads this field, and the setter never writes it, so OverallProgressBarValue
    /// reads 0 whatever was last assigned.
    /// </summary>
    private float _overallProgressBarValue;

    /// <summary>
    /// Circular progress bar for overall progress.
    /// </summary>
    public CircleProgressBarViewModel OverallProgressBarVM { get; set; }
    
    /// <summary>
    /// Circular progress bar for single process progress.
    /// </summary>
    public CircleProgressBarViewModel SingleProcessProgressBarVM { get; set; }

    /// <summary>
    /// Value for the overall progress bar, delegates to OverallProgressBarVM.
    /// </summary>
    public float OverallProgressBarValue
    {
        // Reads the unwritten backing field rather than OverallProgressBarVM.Value, unlike
        // SingleProcessProgressBarValue.
        get => _overallProgressBarValue;
        set
        {
            if (OverallProgressBarVM != null)
            {
                // The cast truncates toward zero, so 99.9 shows as 99 on the bar while the text
                // can read "99.90%".
                OverallProgressBarVM.Value = (int)value;
            }
        }
    }

    /// <summary>
    /// Value for the single process progress bar, delegates to SingleProcessProgressBarVM.
    /// </summary>
    public float SingleProcessProgressBarValue
    {
        // Reads back the bar's integer value, so a set of 42.7 reads back as 42; returns 0 when
        // the bar view model is null.
        get => SingleProcessProgressBarVM?.Value ?? 0;
        set
        {
            if (SingleProcessProgressBarVM != null)
            {
                // The setter raises no change notification of its own; the bound bar updates only
                // if CircleProgressBarViewModel notifies on Value.
                SingleProcessProgressBarVM.Value = (int)value;
            }
        }
    }

    /// <summary>
    /// Text for the overall percentage display.
    /// </summary>
    public string OverallProgressText
    {
        get => _overallProgressText;
        set => this.RaiseAndSetIfChanged(ref _overallProgressText, value);
    }

    /// <summary>
    /// Determines if the overall progress text is visible.
    /// </summary>
    public bool OverallProgressTextVisible
    {
        get => _overallProgressTextVisible;
        set => this.RaiseAndSetIfChanged(ref _overallProgressTextVisible, value);
    }
    
    /// <summary>
    /// Determines if the overall progress bar is visible.
    /// </summary>
    public bool OverallProgressBarVisible
    {
        get => _overallProgressBarVisible;
        set => this.RaiseAndSetIfChanged(ref _overallProgressBarVisible, value);
    }
    
    /// <summary>
    /// Determines if the single process progress bar is visible.
    /// </summary>
    public bool SingleProcessProgressBarVisible
    {
        get => _singleProcessProgressBarVisible;
        set => this.RaiseAndSetIfChanged(ref _singleProcessProgressBarVisible, value);
    }
    
    /// <summary>
    /// Gets or sets whether the progress indicator container is visible.
    /// </summary>
    public bool IsVisible
    {
        get => _isVisible;
        set => this.RaiseAndSetIfChanged(ref _isVisible, value);
    }
    
    /// <summary>
    /// All parts start visible; outside design mode the constructor hides them before the first
    /// download.
    /// </summary>
    private bool _overallProgressBarVisible = true;
    private bool _singleProcessProgressBarVisible = true;
    private string _overallProgressText = "0.00%";
    private bool _overallProgressTextVisible = true;
    private bool _isVisible = true;

    /// <summary>
    /// Updates the progress values and displays.
    /// </summary>
    /// <param name="overallProgress">Overall progress percentage.</param>
    /// <param name="singleProgress">Single process progress percentage.</param>
    /// <param name="statusText">Optional status text; not used.</param>
    public void UpdateProgress(float overallProgress, float singleProgress, string? statusText = null)
    {
        // The bars get truncated integers while the text keeps two decimals, so 75.456 gives a bar
        // value of 75 and the text "75.46%".
        if (OverallProgressBarVM != null)
        {
            OverallProgressBarVM.Value = (int)overallProgress;
        }
        if (SingleProcessProgressBarVM != null)
        {
            SingleProcessProgressBarVM.Value = (int)singleProgress;
        }
        // The format uses the current culture, so the decimal separator follows the user's locale.
        OverallProgressText = $"{overallProgress:F2}%";
    }

    /// <summary>
    /// Shows the progress indicator.
    /// </summary>
    public void ShowProgress()
    {
        IsVisible = true;
        OverallProgressBarVisible = true;
        OverallProgressTextVisible = true;
        SingleProcessProgressBarVisible = true;
    }

    /// <summary>
    /// Hides the progress indicator.
    /// </summary>
    public void HideProgress()
    {
        // IsVisible and all three part flags flip together, so one flag alone never hides only
        // part of the display.
        IsVisible = false;
        OverallProgressBarVisible = false;
        OverallProgressTextVisible = false;
        SingleProcessProgressBarVisible = false;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProgressIndicatorViewModel"/> class.
    /// </summary>
    public ProgressIndicatorViewModel()
    {
        OverallProgressBarVM = new CircleProgressBarViewModel();
        SingleProcessProgressBarVM = new CircleProgressBarViewModel();
        
        // The designer previewer gets a filled, visible sample (75% and 50%) and skips service
        // lookup, so no subscriptions exist there and _subscriptions stays null.
        if (Design.IsDesignMode)
        {
            ShowProgress();
            UpdateProgress(75f, 50f);
            return;
        }
        
        // Initialize values
        OverallProgressBarValue = 0;
        SingleProcessProgressBarValue = 0;
        OverallProgressText = "0.00%";
        
        // Hidden by default until downloads start
        HideProgress();
        
        // Try to get service from static state manager, but don't crash if not available
        try
        {
            // If this lookup throws, _logger is still null here, so the catch below logs nothing.
            _progressService = DownloadStateManager.Instance.ProgressService;
            
            // Initialize logger
            var factory = LoggerFactory.Create(builder => { });
            // The factory is built with no providers, so this logger emits nothing unless
            // providers are added to the builder.
            _logger = factory.CreateLogger<ProgressIndicatorViewModel>();
            _subscriptions = SetupReactiveSubscriptions();
            _logger?.LogInformation("ProgressIndicatorViewModel initialized with reactive subscriptions");
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to initialize ProgressIndicatorViewModel");
            // With an empty array Dispose has nothing to release and the view stays hidden, since
            // no stream will call ShowProgress.
            _subscriptions = Array.Empty<IDisposable>();
        }
    }
    
    /// <summary>
    /// Returns whatever subscriptions were made before any failure, so Dispose can still release a
    /// partial set.
    /// </summary>
    private IDisposable[] SetupReactiveSubscriptions()
    {
        if (_progressService == null)
        {
            _logger?.LogWarning("ProgressService is null, cannot setup reactive subscriptions");
            return Array.Empty<IDisposable>();
        }
        
        var subscriptions = new List<IDisposable>();
        
        // Sample emits the latest value at most once every 100 ms, so a steady stream still keeps
        // the bars moving; ObserveOn then moves the handlers onto the UI thread, which the bound
        // properties need.
        try
        {
            // Subscribe to combined progress for overall progress bar
            var combinedProgressSub = _progressService.CombinedProgress
                .Sample(TimeSpan.FromMilliseconds(100))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(new System.Action<double>(combinedProgress =>
                {
                    // This goes through OverallProgressBarValue, so the bar gets the truncated
                    // integer while the text below keeps two decimals.
                    OverallProgressBarValue = (float)combinedProgress;
                    OverallProgressText = $"{combinedProgress:F2}%";
                }), new System.Action<Exception>(ex => _logger?.LogError(ex, "Error in CombinedProgress subscription")));
            subscriptions.Add(combinedProgressSub);
            
            // Subscribe to progress updates for single process progress bar
            var progressUpdatesSub = _progressService.ProgressUpdates
                .Where(p => p != null)
                .Sample(TimeSpan.FromMilliseconds(100))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(new System.Action<DownloadProgressEventArgs>(progress =>
                {
                    // Null items are filtered out before this point, so progress is never null
                    // here.
                    SingleProcessProgressBarValue = (float)progress.DownloadProgress;
                }), new System.Action<Exception>(ex => _logger?.LogError(ex, "Error in ProgressUpdates subscription")));
            subscriptions.Add(progressUpdatesSub);
            
            // Subscribe to IsDownloadActive to show/hide the progress bar
            var isActiveSub = _progressService.IsDownloadActive
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(new System.Action<bool>(isActive =>
                {
                    // DistinctUntilChanged means repeated true or false values neither re-show nor
                    // re-reset the display.
                    _logger?.LogInformation($"IsDownloadActive changed to: {isActive}");
                    if (isActive)
                    {
                        ShowProgress();
                    }
                    else
                    {
                        // IMPORTANT: Reset values when download ends
                        // This ensures a fresh state for the next game update
                        _logger?.LogInformation("Resetting ProgressIndicatorViewModel - clearing progress bars");
                        // Values are cleared before hiding so the next download starts from 0% and
                        // not the last run's figures.
                        OverallProgressBarValue = 0;
                        SingleProcessProgressBarValue = 0;
                        OverallProgressText = "0.00%";
                        HideProgress();
                        _logger?.LogInformation("ProgressIndicatorViewModel reset complete");
                    }
                }), new System.Action<Exception>(ex => _logger?.LogError(ex, "Error in IsDownloadActive subscription")));
            subscriptions.Add(isActiveSub);
            
            _logger?.LogInformation("Successfully setup reactive subscriptions to DownloadProgressService");
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to setup reactive subscriptions");
        }
        
        return subscriptions.ToArray();
    }
    
    public void Dispose()
    {
        if (_subscriptions != null)
        {
            foreach (var sub in _subscriptions)
            {
                // Null check covers the design-mode path, where the constructor returns before
                // assigning _subscriptions.
                sub?.Dispose();
            }
        }
        
        _logger?.LogInformation("ProgressIndicatorViewModel disposed");
    }
}
