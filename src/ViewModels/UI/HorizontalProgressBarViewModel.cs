using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using GameLauncher.Localization;
using GameLauncher.Services.Download;
using GameLauncher.Services.Monitor;
using GameLauncher.Models.Downloads;
using GameLauncherCore.DownloadMonitor.Models;
using GameLauncherCore;
using Microsoft.Extensions.Logging;
using Avalonia;
using Avalonia.Controls;

namespace GameLauncher.ViewModels.UI
{
    /// <summary>
    /// View-model for the download progress strip: overall and per-step bars, status and detail
    /// text, file counts and a slow-download warning, all driven by the download progress service
    /// and reset when the download ends.
    /// </summary>
    public class HorizontalProgressBarViewModel : ReactiveUI.ReactiveObject, IDisposable
    {
        private readonly IDownloadProgressService? _progressService;
        private readonly ILogger<HorizontalProgressBarViewModel>? _logger;
        /// <summary>
        /// Stays empty when design mode returns early, when setup throws or when no progress
        /// service exists, so Dispose has nothing to release.
        /// </summary>
        private readonly IDisposable[] _subscriptions;

        // Property that switches IsVisible once the state changes
        public bool IsVisible
        {
            get => field;
            set { _ = this.RaiseAndSetIfChanged(ref field, value); }
        }

        // Property used to control whether the progress bar should be tracked
        public bool IsActive { get; set; } = true;

        // Property that will hold the progress value
        public float OverallProgressValue
        {
            get => field;
            set { _ = this.RaiseAndSetIfChanged(ref field, value); }
        }
        
        // Property that will control if progress bars should remain visible
        public bool OverallProgressBarVisible
        {
            get => field;
            set { _ = this.RaiseAndSetIfChanged(ref field, value); }
        }
        
        // Property that will hold the percentage text
        public string OverallProgressText
        {
            get => field;
            set { _ = this.RaiseAndSetIfChanged(ref field, value); }
        } = "0%";

        // Property that will hold the progress value
        public float SingleProcessProgressValue
        {
            get => field;
            set { _ = this.RaiseAndSetIfChanged(ref field, value); }
        }
        
        // Property that will control if progress bars should remain visible
        public bool SingleProcessProgressBarVisible
        {
            get => field;
            set { _ = this.RaiseAndSetIfChanged(ref field, value); }
        }

        // Property to hold the status text content
        public string StatusText
        {
            get => field;
            set { _ = this.RaiseAndSetIfChanged(ref field, value); }
        } = "";

        // Property to control if status text should be visible or not
        public bool StatusTextVisible
        {
            get => field;
            set { _ = this.RaiseAndSetIfChanged(ref field, value); }
        }

        // Property to hold detailed progress text (download info, speed, etc.)
        public string ProgressTextDetail
        {
            get => field;
            set { _ = this.RaiseAndSetIfChanged(ref field, value); }
        } = "";

        // Property to control if detailed progress text should be visible
        public bool ProgressTextDetailVisible
        {
            get => field;
            set { _ = this.RaiseAndSetIfChanged(ref field, value); }
        }

        // Property to control slow download warning visibility
        public bool IsSlowDownloadWarningVisible
        {
            get => field;
            set { _ = this.RaiseAndSetIfChanged(ref field, value); }
        }

        // Property to hold the tooltip text for slow download warning
        public string SlowDownloadWarningTooltip
        {
            get => field;
            set { _ = this.RaiseAndSetIfChanged(ref field, value); }
        } = "";

        // Property to hold the files downloaded count text (X / Y files downloaded)
        public string FilesDownloadedCount
        {
            get => field;
            set { _ = this.RaiseAndSetIfChanged(ref field, value); }
        } = "";

        // Property to control if files downloaded count should be visible
        public bool FilesDownloadedCountVisible
        {
            get => field;
            set { _ = this.RaiseAndSetIfChanged(ref field, value); }
        }

        // Property to hold the files processed count text (X / Y files processed)
        public string FilesProcessedCount
        {
            get => field;
            set { _ = this.RaiseAndSetIfChanged(ref field, value); }
        } = "";

        // Property to control if files processed count should be visible
        public bool FilesProcessedCountVisible
        {
            get => field;
            set { _ = this.RaiseAndSetIfChanged(ref field, value); }
        }

        // Property to control if file counts panel should be visible
        public bool FileCountsVisible
        {
            get => field;
            set { _ = this.RaiseAndSetIfChanged(ref field, value); }
        }

        // Property to control whether to preserve the status text after download completes
        public bool PreserveStatusText { get; set; }

        // Property to control the overall progress bar corner radius (default:10)
        public CornerRadius OverallCornerRadius
        {
            get => field;
            set { _ = this.RaiseAndSetIfChanged(ref field, value); }
        } = new(10);

        // Property to control the single process progress bar corner radius (default: 7)
        public CornerRadius SingleProcessCornerRadius
        {
            get => field;
            set { _ = this.RaiseAndSetIfChanged(ref field, value); }
        } = new(7);

        /// <summary>
        /// 1 MiB per second (1024 * 1024 bytes); a speed at or above this never shows the
        /// slow-download warning.
        /// </summary>
        private const double SlowDownloadWarningThresholdBytesPerSecond = 1048576;

        public HorizontalProgressBarViewModel()
        {
            // Design mode fills sample values and returns before any service lookup or
            // subscription, so nothing needs disposing in the designer.
            if (Design.IsDesignMode)
            {
                // Design-time data - show the progress bar with sample values
                IsVisible = true;
                OverallProgressBarVisible = true;
                SingleProcessProgressBarVisible = true;
                OverallProgressValue = 73f;
                SingleProcessProgressValue = 45f;
                OverallProgressText = "73%";
                StatusText = "Checking file: textures.zip";
                StatusTextVisible = true;
                ProgressTextDetail = "0.04/0.09 GB (@35.44 MB/s)";
                ProgressTextDetailVisible = true;
                FilesDownloadedCount = "4 / 6 files downloaded";
                FilesProcessedCount = "96 / 140 files processed";
                FilesDownloadedCountVisible = true;
                FilesProcessedCountVisible = true;
                FileCountsVisible = true;
                return;
            }

            // Hidden until IsDownloadActive reports true and IsActive allows showing.
            IsVisible = false;
            _subscriptions = Array.Empty<IDisposable>();

            try
            {
                // Get the download progress service from the state manager
                _progressService = DownloadStateManager.Instance.ProgressService;

                // Create logger
                var loggerFactory = LoggerFactory.Create(builder => { });
                // The factory is built with no providers, so these log calls go nowhere unless
                // providers are added here.
                _logger = loggerFactory.CreateLogger<HorizontalProgressBarViewModel>();

                // If the progress service is null this yields an empty array and every bar stays
                // hidden.
                _subscriptions = SetupReactiveSubscriptions();
            }
            catch (Exception ex)
            {
                // Runs only if the logger was already created; a failure before that point goes
                // unlogged.
                _logger?.LogError(ex, "Failed to initialize HorizontalProgressBarViewModel");
            }
        }

        private static string BytesToGB(long bytes)
        {
            // Binary gigabytes: 1,073,741,824 bytes gives "1.00", and 536,870,912 gives "0.50".
            var gb = bytes / 1024.0 / 1024.0 / 1024.0;
            return $"{gb:F2}";
        }

        private static string BytesToMBps(double bytesPerSecond)
        {
            // Binary megabytes: 1,048,576 bytes per second gives "1.00", so it agrees with the
            // slow-speed threshold.
            var mbps = bytesPerSecond / 1024.0 / 1024.0;
            return $"{mbps:F2}";
        }

        private IDisposable[] SetupReactiveSubscriptions()
        {
            if (_progressService == null)
                return Array.Empty<IDisposable>();

            var subscriptions = new List<IDisposable>();

            // A throw partway through keeps the subscriptions already added, and they are still
            // returned for disposal.
            try
            {
                // Subscribe to combined progress updates (sampled)
                var combinedProgressSub = _progressService.CombinedProgress
                    .Sample(TimeSpan.FromMilliseconds(100))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(
                        onNext: combinedProgress =>
                        {
                            // Used as a percentage in the 0–100 range: the text appends "%" with
                            // no scaling, so 73.4 shows "73%".
                            OverallProgressValue = (float)(combinedProgress);
                            OverallProgressText = $"{combinedProgress:F0}%";
                        },
                        onError: ex => _logger?.LogError(ex, "Error in CombinedProgress subscription"));

                // The overall bar is not gated on IsDownloadActive, so values arriving while idle
                // still update it, though the bar stays hidden.
                subscriptions.Add(combinedProgressSub);

                // Subscribe to progress updates with slow speed detection
                var progressUpdatesSub = _progressService.ProgressUpdates
                    .Where(p => p != null)
                    .CombineLatest(_progressService.IsDownloadActive, (progress, isActive) => new { progress, isActive })
                    .Where(x => x.isActive)
                    .Select(x => x.progress)
                    .Sample(TimeSpan.FromMilliseconds(100))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(
                        onNext: progress =>
                        {
                            // Updates are passed on only while the latest IsDownloadActive value
                            // is true; CombineLatest waits until both streams have produced a
                            // value.
                            SingleProcessProgressValue = (float)(progress.DownloadProgress);

                            // Known stages get fixed English text; any other stage shows the
                            // service's own StatusMessage.
                            var statusText = progress.CurrentStage switch
                            {
                    DownloadStage.Analyzing => "Analyzing files...",
                    DownloadStage.DifferentialSeeking => "Downloading files...",
                    DownloadStage.Downloading => "Downloading files...",
                    DownloadStage.Verifying => "Verifying files...",
                                _ => progress.StatusMessage
                            };
                            StatusText = statusText;

                            var detailText = progress.CurrentStage switch
                            {
                                DownloadStage.Analyzing => $"Analyzed: {progress.FilesAnalyzed}/{progress.TotalFilesToAnalyze}",
                    DownloadStage.DifferentialSeeking or DownloadStage.Downloading =>
                        $"{BytesToGB(progress.DownloadedBytes)}/{BytesToGB(progress.TotalDownloadBytes)} GB (@{BytesToMBps(progress.DownloadSpeed)} MB/s)",
                    DownloadStage.Verifying => "Verifying...",
                                _ => ""
                            };
                            ProgressTextDetail = detailText;
                            // Hidden for stages that give no detail text, so no empty line takes
                            // space.
                            ProgressTextDetailVisible = !string.IsNullOrEmpty(detailText);

                            // Check for slow download speed (1 MB/s threshold) - only show warning during download phases
                            bool isDownloading = progress.CurrentStage is DownloadStage.DifferentialSeeking or DownloadStage.Downloading;
                            // A speed of zero is treated as unknown, not slow, so a stalled or
                            // just-started download shows no warning.
                            bool isSlowSpeed = progress.DownloadSpeed > 0 && progress.DownloadSpeed < SlowDownloadWarningThresholdBytesPerSecond;
                            IsSlowDownloadWarningVisible = isDownloading && isSlowSpeed;

                            // Set tooltip text for slow download warning with optional speed limit info
                            if (IsSlowDownloadWarningVisible)
                            {
                                var tooltip = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Tooltip_SlowDownloadWarning, BytesToMBps(progress.DownloadSpeed));
                                // The limit is shown in decimal megabytes (divided by 1,000,000),
                                // unlike the binary speed in the same tooltip: 2,000,000 bytes per
                                // second shows "2 MB/s".
                                if (PatchParameters.MaxBandwidthBytesPerSecond > 0)
                                {
                                    var mbpsCap = PatchParameters.MaxBandwidthBytesPerSecond / 1_000_000.0;
                                    tooltip += $"\n\n\u26a0 Speed limit active: {mbpsCap:0.##} MB/s";
                                }
                                // Left unchanged when the warning hides; it is rebuilt the next
                                // time the warning shows.
                                SlowDownloadWarningTooltip = tooltip;
                            }
                        },
                        onError: ex => _logger?.LogError(ex, "Error in ProgressUpdates subscription"));

                subscriptions.Add(progressUpdatesSub);

                // Subscribe to files downloaded count updates
                var filesDownloadedSub = _progressService.FilesDownloadedUpdates
                    .Where(f => f != null)
                    .CombineLatest(_progressService.IsDownloadActive, (filesCount, isActive) => new { filesCount, isActive })
                    .Where(x => x.isActive)
                    .Select(x => x.filesCount)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(
                        onNext: filesCount =>
                        {
                            // Not sampled, unlike the progress streams, so each count change
                            // reaches the UI.
                            FilesDownloadedCount = $"{filesCount.CurrentCount} / {filesCount.TotalCount} files downloaded";
                            FilesDownloadedCountVisible = true;
                            // Shown as soon as either counter reports and hidden only when the
                            // download ends.
                            FileCountsVisible = true;
                        },
                        onError: ex => _logger?.LogError(ex, "Error in FilesDownloadedUpdates subscription"));

                subscriptions.Add(filesDownloadedSub);

                // Subscribe to files processed count updates
                var filesProcessedSub = _progressService.FilesProcessedUpdates
                    .Where(f => f != null)
                    .CombineLatest(_progressService.IsDownloadActive, (filesCount, isActive) => new { filesCount, isActive })
                    .Where(x => x.isActive)
                    .Select(x => x.filesCount)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(
                        onNext: filesCount =>
                        {
                            FilesProcessedCount = $"{filesCount.CurrentCount} / {filesCount.TotalCount} files processed";
                            FilesProcessedCountVisible = true;
                            FileCountsVisible = true;
                        },
                        onError: ex => _logger?.LogError(ex, "Error in FilesProcessedUpdates subscription"));

                subscriptions.Add(filesProcessedSub);

                // Subscribe to download active state changes
                var isDownloadActiveSub = _progressService.IsDownloadActive
                    .DistinctUntilChanged()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(
                        onNext: isActive =>
                        {
                            // Showing and hiding also depend on IsActive and PreserveStatusText,
                            // which are read each time the state changes, not watched.
                            if (isActive)
                            {
                                // Download started - only show if ProgressBars are active
                                if (!IsActive)
                                    return;

                                // The detail text and file counts show themselves when their own
                                // updates arrive.
                                IsVisible = true;
                                OverallProgressBarVisible = true;
                                SingleProcessProgressBarVisible = true;
                                StatusTextVisible = true;
                        }
                        else
                        {
                            // Download completed - only hide status text if not preserving
                            if (!PreserveStatusText)
                            {
                                StatusTextVisible = false;
                                StatusText = "";
                                // With PreserveStatusText set, the view and its status text stay
                                // shown after the download ends while the bars and counts reset.
                                IsVisible = false;
                            }

                            // Bar values and text reset so the next download starts from 0%
                            // instead of the previous final value.
                            OverallProgressValue = 0;
                            SingleProcessProgressValue = 0;
                            OverallProgressText = "0%";
                            OverallProgressBarVisible = false;
                            SingleProcessProgressBarVisible = false;
                            ProgressTextDetail = "";
                            ProgressTextDetailVisible = false;
                            IsSlowDownloadWarningVisible = false;

                            // Hide file count labels
                            FilesDownloadedCount = "";
                            FilesProcessedCount = "";
                            FilesDownloadedCountVisible = false;
                            FilesProcessedCountVisible = false;
                            FileCountsVisible = false;
                            }
                        },
                        onError: ex => _logger?.LogError(ex, "Error in IsDownloadActive subscription"));

                subscriptions.Add(isDownloadActiveSub);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Failed to setup reactive subscriptions");
            }

            return subscriptions.ToArray();
        }

        public void Dispose()
        {
            // Safe to call more than once; disposing a subscription again has no further effect.
            if (_subscriptions != null)
            {
                foreach (var subscription in _subscriptions)
                {
                    subscription?.Dispose();
                }
            }
        }
    }
}
