using Microsoft.Extensions.Logging;
using GameLauncher.Models.App.Interfaces;
using GameLauncher.Models.Downloads;
using GameLauncher.Services.Analytics;
using GameLauncher.Services.App;
using GameLauncher.Services.Monitor;
using GameLauncherCore.DownloadMonitor.Models;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GameLauncher.Services.Download
{
    using App = GameLauncher.App;

    /// <summary>
    /// Implementation of download state management service
    /// </summary>
    public class DownloadStateService : IDownloadStateService
    {
        private volatile DownloadQueueItem? _currentDownload;
        private DownloadMonitorService? _downloadMonitorService;
        private DownloadProgressService? _progressService;
        private readonly ILogger<DownloadStateService> _logger;
        private readonly GameLauncher.Services.Discord.IDiscordPresenceManager? _presenceManager;
        private readonly object _currentDownloadLock = new();

        public DownloadStateService(
            ILogger<DownloadStateService> logger,
            DownloadMonitorService? downloadMonitorService = null,
            DownloadProgressService? progressService = null)
        {
            _logger = logger;
            _downloadMonitorService = downloadMonitorService;
            _progressService = progressService;

            // Get presence manager from service provider
            _presenceManager = App.ServiceProvider.GetService<GameLauncher.Services.Discord.IDiscordPresenceManager>();

            // Subscribe to download monitor events
            if (_downloadMonitorService != null)
            {
                _downloadMonitorService.ProgressChanged += OnDownloadMonitorProgressChanged;
                _downloadMonitorService.StageChanged += OnDownloadMonitorStageChanged;
                _downloadMonitorService.DownloadCompleted += OnDownloadMonitorCompleted;
                _downloadMonitorService.DownloadFailed += OnDownloadMonitorFailed;
                _downloadMonitorService.FilesDownloadedCountChanged += OnDownloadMonitorFilesDownloadedCountChanged;
                _downloadMonitorService.FilesProcessedCountChanged += OnDownloadMonitorFilesProcessedCountChanged;
            }

            _logger.LogInformation("DownloadStateService initialized");
        }

        public event EventHandler<DownloadQueueItem>? DownloadStateChanged;
        public event EventHandler<DownloadQueueItem>? DownloadStarted;
        public event EventHandler<DownloadQueueItem>? DownloadCompleted;
        public event EventHandler<DownloadQueueItem>? DownloadFailed;
        public event EventHandler<DownloadQueueItem>? DownloadCancelled;
        public event EventHandler<DownloadQueueItem>? DownloadProgressUpdated;
        public event EventHandler<DownloadProgressEventArgs>? DetailedProgressUpdated;
        
        // File count events forwarded from DownloadProgressService
        public event EventHandler<FilesCountEventArgs>? FilesDownloadedUpdated;
        public event EventHandler<FilesCountEventArgs>? FilesProcessedUpdated;

        /// <summary>
        /// Gets the currently active download (null if none active)
        /// </summary>
        public DownloadQueueItem? CurrentDownload
        {
            // Compare-exchanging null with null never changes the field; it only gives a
            // full-fence read of the latest reference. Every reader in this class takes its
            // snapshot this way and then works on the local copy.
            get => System.Threading.Interlocked.CompareExchange(ref _currentDownload, null, null);
        }

        /// <summary>
        /// Checks if any download is currently active
        /// </summary>
        public bool HasActiveDownload
        {
            get
            {
                // Paused still counts as active because the item keeps its slot until it is
                // completed, failed or cancelled. Completed, Failed and Cancelled items return
                // false even in the short window before the field is cleared.
                var current = System.Threading.Interlocked.CompareExchange(ref _currentDownload, null, null);
                return current != null &&
                       (current.State == DownloadState.Downloading ||
                        current.State == DownloadState.Paused ||
                        current.State == DownloadState.Verifying ||
                        current.State == DownloadState.Processing);
            }
        }

        /// <summary>
        /// Starts a download by calling DownloadMonitorService
        /// </summary>
        public async Task StartDownloadAsync(DownloadQueueItem queueItem)
        {
            if (queueItem == null)
            {
                _logger.LogWarning("Cannot start download: queueItem is null");
                return;
            }

            App.LogErrorToFile($"[DownloadStateService] Starting download for '{queueItem.GameInfo.App.Title}'");

            _logger.LogInformation("Starting download for " + queueItem.GameInfo.App.Title);

            // Set state to Downloading
            queueItem.State = DownloadState.Downloading;
            // Local time is used; CompletedAt uses the same clock, so durations stay consistent.
            queueItem.StartedAt = DateTime.Now;

            // Update game status to show download is about to start
            // This ensures the UI shows "Analyzing files..." or similar status
            queueItem.GameInfo.UpdateGameStatus(GameLauncher.Models.Patcher.AppStatus.checkingForUpdates, 0, "Analyzing files");

            // Fire events
            DownloadStarted?.Invoke(this, queueItem);
            DownloadStateChanged?.Invoke(this, queueItem);

            // Mark progress service as active
            _progressService?.SetActive(true);

            // Emit initial progress event with "Analyzing files..." to ensure UI shows correct state
            // This is critical because SDK events arrive on wrong thread and may be lost
            var initialProgressEvent = new DownloadProgressEventArgs
            {
                CurrentStage = DownloadStage.VerifyingFileHash,
                StatusMessage = "Analyzing files...",
                OverallProgress = 0,
                DownloadProgress = 0,
                ProcessingProgress = 0,
                DownloadedBytes = 0,
                TotalDownloadBytes = 0,
                DownloadSpeed = 0,
                FilesAnalyzed = 0,
                TotalFilesToAnalyze = 0
            };
            // A zeroed, synthetic VerifyingFileHash event lets the progress service show
            // "Analyzing files..." without waiting for the first monitor event.
            _progressService?.UpdateProgress(initialProgressEvent);
            App.LogErrorToFile("[DownloadStateService] Emitted initial progress for 'Analyzing files...'");

            // Set _currentDownload BEFORE starting the download so that events fired
            // immediately from the SDK background thread find the active item.
            // Use Interlocked for atomic thread-safe assignment
            var previousDownload = System.Threading.Interlocked.Exchange(ref _currentDownload, queueItem);
            // The previous item is only logged, not cancelled or reset. Starting while another
            // download is active drops it from the slot, and its later monitor events are
            // attributed to the new item.
            App.LogErrorToFile($"[DownloadStateService] Set _currentDownload atomically for '{queueItem.GameInfo.App.Title}' (previous: {previousDownload?.GameInfo.App.Title ?? "null"})");

            // CRITICAL: Set Discord presence to downloading game state
            // This ensures instant Discord update when download starts
            _presenceManager?.SetDownloadingPresence(queueItem.GameInfo.App.Title, false, 0);

            // Track install initiated event
            if (queueItem.OperationKind == Models.Downloads.DownloadOperationKind.Install ||
                queueItem.OperationKind == Models.Downloads.DownloadOperationKind.Update)
            {
                // Event type 1 uses the environment's intended build in TrackAppEventSafe. Repairs
                // send no start event.
                TrackAppEventSafe(queueItem, 1);
            }

            // Call DownloadMonitorService to start actual download
            if (_downloadMonitorService != null)
            {
                try
                {
                    // Use multiple version_info URLs when provided so the SDK can fan out
                    // across descriptors; otherwise fall back to the single URL.
                    var urls = (queueItem.VersionInfoUrls is { Count: > 0 })
                        ? (IReadOnlyList<string>)queueItem.VersionInfoUrls
                        : new[] { queueItem.VersionInfoUrl };

                    await _downloadMonitorService.StartDownloadFromVersionInfoUrlsAsync(
                        queueItem.GameInfo.App.Id.ToString(),
                        queueItem.GameInfo.App.Title,
                        queueItem.InstallDirectory,
                        urls,
                        queueItem.Environment?.Id.ToString());
                }
                catch (Exception ex)
                {
                    // Log error but don't crash - download errors are handled via progress events
                    if (!ex.Message.Contains("Call from invalid thread"))
                    {
                        App.LogErrorToFile($"[DownloadStateService] StartDownloadFromVersionInfoUrlAsync failed: {ex.Message}");
                        _logger.LogError(ex, "Failed to start download");
                        // MarkAsFailed clears the slot only if this item is still the current one.
                        MarkAsFailed(queueItem, ex.Message);
                    }
                    else
                    {
                        App.LogErrorToFile($"[DownloadStateService] Ignoring 'Call from invalid thread' error - download will continue via events");
                    }
                }
            }
            else
            {
                App.LogErrorToFile("[DownloadStateService] _downloadMonitorService is null!");
            }
        }

        /// <summary>
        /// Pauses the currently active download
        /// </summary>
        public async Task PauseCurrentDownloadAsync()
        {
            // Capture download atomically to prevent TOCTOU race where download completes between check and use
            var currentDownload = System.Threading.Interlocked.CompareExchange(ref _currentDownload, null, null);
            App.LogErrorToFile($"[DownloadStateService.PauseCurrentDownloadAsync] Called");
            App.LogErrorToFile($"[DownloadStateService.PauseCurrentDownloadAsync] currentDownload is null: {currentDownload == null}");
            if (currentDownload != null)
            {
                App.LogErrorToFile($"[DownloadStateService.PauseCurrentDownloadAsync] currentDownload.State BEFORE: {currentDownload.State}");
            }

            // Verifying is active but cannot be paused; only Downloading and Processing pass this
            // check.
            if (currentDownload == null || (currentDownload.State != DownloadState.Downloading && currentDownload.State != DownloadState.Processing))
            {
                App.LogErrorToFile($"[DownloadStateService.PauseCurrentDownloadAsync] VALIDATION FAILED - Cannot pause");
                App.LogErrorToFile($"[DownloadStateService.PauseCurrentDownloadAsync] Reason: currentDownload is null={currentDownload == null}, State={currentDownload?.State}");
                App.LogErrorToFile($"[DownloadStateService.PauseCurrentDownloadAsync] Can only pause Downloading or Processing states");
                _logger.LogWarning("No active download to pause");
                return;
            }

            // Capture local variable for use throughout the method (prevents TOCTOU races)
            var download = currentDownload;

            _logger.LogInformation("Pausing download for " + download.GameInfo.App.Title);
            App.LogErrorToFile($"[DownloadStateService] ===== PAUSING DOWNLOAD =====");
            App.LogErrorToFile($"[DownloadStateService] Game: {download.GameInfo.App.Title}");
            App.LogErrorToFile($"[DownloadStateService] Current state: {download.State}");
            App.LogErrorToFile($"[DownloadStateService] Current progress: {download.Progress}%");

            // Update state BEFORE calling monitor service to ensure events check the correct state
            // This prevents race condition where events check state before SDK pause completes
            download.State = DownloadState.Paused;
            App.LogErrorToFile($"[DownloadStateService.PauseCurrentDownloadAsync] State changed to: {download.State}");
            download.GameInfo.UpdateGameStatus(GameLauncher.Models.Patcher.AppStatus.downloadingPaused, download.Progress, "Paused");

            // Call DownloadMonitorService pause
            if (_downloadMonitorService != null)
            {
                App.LogErrorToFile("[DownloadStateService] Calling DownloadMonitorService.PauseDownloadAsync()");
                await _downloadMonitorService.PauseDownloadAsync();
                App.LogErrorToFile("[DownloadStateService] PauseDownloadAsync() completed");
            }
            else
            {
                App.LogErrorToFile("[DownloadStateService] ERROR: _downloadMonitorService is null!");
            }

            // Update Discord presence to paused state with current progress (singular - download stops on pause)
            _presenceManager?.SetDownloadPausedPresence(download.GameInfo.App.Title, (int)download.Progress);

            // Fire state changed event - State was already set above
            DownloadStateChanged?.Invoke(this, download);
        }

        /// <summary>
        /// Resumes the currently paused download
        /// </summary>
        public async Task ResumeCurrentDownloadAsync()
        {
            // Capture download atomically to prevent TOCTOU race where download completes between check and use
            var currentDownload = System.Threading.Interlocked.CompareExchange(ref _currentDownload, null, null);
            App.LogErrorToFile($"[DownloadStateService.ResumeCurrentDownloadAsync] Called");
            App.LogErrorToFile($"[DownloadStateService.ResumeCurrentDownloadAsync] currentDownload is null: {currentDownload == null}");
            if (currentDownload != null)
            {
                App.LogErrorToFile($"[DownloadStateService.ResumeCurrentDownloadAsync] currentDownload.State: {currentDownload.State}");
                App.LogErrorToFile($"[DownloadStateService.ResumeCurrentDownloadAsync] Expected State: {DownloadState.Paused}");
                App.LogErrorToFile($"[DownloadStateService.ResumeCurrentDownloadAsync] States match: {currentDownload.State == DownloadState.Paused}");
            }

            // Resume requires exactly Paused. Any other state, or no item, only logs and returns.
            if (currentDownload == null || currentDownload.State != DownloadState.Paused)
            {
                App.LogErrorToFile($"[DownloadStateService.ResumeCurrentDownloadAsync] VALIDATION FAILED - Cannot resume");
                _logger.LogWarning("No paused download to resume");
                return;
            }

            // Capture local variable for use throughout the method (prevents TOCTOU races)
            var download = currentDownload;

            _logger.LogInformation("Resuming download for " + download.GameInfo.App.Title);
            App.LogErrorToFile($"[DownloadStateService] ===== RESUMING DOWNLOAD =====");
            App.LogErrorToFile($"[DownloadStateService] Game: {download.GameInfo.App.Title}");
            App.LogErrorToFile($"[DownloadStateService] Current state before resume: {download.State}");
            App.LogErrorToFile($"[DownloadStateService] Current progress: {download.Progress}%");

            // Update status to download from paused
            download.State = DownloadState.Downloading;
            download.GameInfo.UpdateGameStatus(GameLauncher.Models.Patcher.AppStatus.downloadingUpdate, download.Progress, "Downloading");

            // Call DownloadMonitorService resume
            if (_downloadMonitorService != null)
            {
                App.LogErrorToFile("[DownloadStateService] Calling DownloadMonitorService.ResumeDownloadAsync()");
                await _downloadMonitorService.ResumeDownloadAsync();
                App.LogErrorToFile("[DownloadStateService] ResumeDownloadAsync() completed");
            }
            else
            {
                App.LogErrorToFile("[DownloadStateService] ERROR: _downloadMonitorService is null!");
            }

            // Update Discord presence to downloading with current progress
            _presenceManager?.SetDownloadingPresence(download.GameInfo.App.Title, false, (int)download.Progress);

            // Fire state changed event
            DownloadStateChanged?.Invoke(this, download);
        }

        /// <summary>
        /// Cancels the currently active download
        /// </summary>
        public async Task CancelCurrentDownloadAsync()
        {
            // Capture download atomically to prevent TOCTOU race where download completes between check and use
            var currentDownload = System.Threading.Interlocked.CompareExchange(ref _currentDownload, null, null);

            if (currentDownload == null)
            {
                _logger.LogWarning("No active download to cancel");
                App.LogErrorToFile($"[DownloadStateService.CancelCurrentDownloadAsync] No active download to cancel");
                return;
            }

            _logger.LogInformation("Cancelling download for " + currentDownload.GameInfo.App.Title);
            App.LogErrorToFile($"[DownloadStateService] ===== CANCELLING DOWNLOAD =====");
            App.LogErrorToFile($"[DownloadStateService] Game: {currentDownload.GameInfo.App.Title}");
            App.LogErrorToFile($"[DownloadStateService] State BEFORE cancel: {currentDownload.State}");

            // Set state to cancelled first so events arriving during cancellation are rejected
            // This prevents race condition where ProcessingProgress events restore Processing status
            currentDownload.State = DownloadState.Cancelled;
            currentDownload.CompletedAt = DateTime.Now;

            // A cancelled install leaves the environment not installed again (saved), with INSTALL on the
            // button; a cancelled update or repair leaves the installed game installed.
            if (currentDownload.OperationKind == Models.Downloads.DownloadOperationKind.Install && currentDownload.Environment != null)
            {
                currentDownload.Environment.IsInstalled = false;
                App.ServiceProvider.GetService<IAppLibraryManager>()?.SaveGamesInfo();
                currentDownload.GameInfo.UpdateGameStatus(GameLauncher.Models.Patcher.AppStatus.requireInstall);
            }
            else
                currentDownload.GameInfo.ResetGameStatus();

            App.LogErrorToFile($"[DownloadStateService] State AFTER cancel: {currentDownload.State}");

            // Call DownloadMonitorService cancel BEFORE firing DownloadCancelled event
            // This ensures the monitor resets its session before any subscribers react
            App.LogErrorToFile($"[DownloadStateService] Calling DownloadMonitorService.CancelDownloadAsync()");
            if (_downloadMonitorService != null)
            {
                // If the cancel call throws, the method exits before the event is raised and the
                // slot is cleared, so the item stays current in the Cancelled state.
                await _downloadMonitorService.CancelDownloadAsync();
                App.LogErrorToFile($"[DownloadStateService] DownloadMonitorService.CancelDownloadAsync() completed");
            }
            else
            {
                App.LogErrorToFile($"[DownloadStateService] ERROR: _downloadMonitorService is null!");
            }

            // Fire cancelled event AFTER monitor has been reset
            DownloadCancelled?.Invoke(this, currentDownload);

            // Clear the slot only while it still holds this item: a subscriber may have started the next queued download
            System.Threading.Interlocked.CompareExchange(ref _currentDownload, null, currentDownload);

            // Clear Discord download tracking and return to library view
            _presenceManager?.ClearDownloadTracking();

            // Reset Discord presence to idle (Browsing App Library) after cancellation
            _presenceManager?.SetLauncherIdlePresence();

            // Cancel does not raise DownloadStateChanged; subscribers only learn of it through
            // DownloadCancelled.
            _progressService?.Reset();
            App.LogErrorToFile($"[DownloadStateService] Reset() called successfully");
            App.LogErrorToFile($"[DownloadStateService] ===== CANCEL COMPLETED =====");
        }

        /// <summary>
        /// Updates progress for a download
        /// </summary>
        public void UpdateProgress(DownloadQueueItem queueItem, double progress, string statusMessage)
        {
            var currentDownload = System.Threading.Interlocked.CompareExchange(ref _currentDownload, null, null);

            // Items are matched by Id, not by reference. Calls for any item that is not current
            // are ignored silently.
            if (queueItem == null || currentDownload == null || queueItem.Id != currentDownload.Id)
            {
                return;
            }

            currentDownload.Progress = progress;
            currentDownload.StatusMessage = statusMessage;

            _logger.LogInformation($"Download progress: {progress:F1}% - {statusMessage}");

            // Update Discord presence - check if installing or downloading
            _presenceManager?.SetDownloadingPresence(
                currentDownload.GameInfo.App.Title,
                statusMessage?.Contains("Installing") ?? false,
                (int)progress);

            DownloadProgressUpdated?.Invoke(this, currentDownload);
        }

        /// <summary>
        /// Marks download as completed successfully
        /// </summary>
        public void MarkAsCompleted(DownloadQueueItem queueItem)
        {
            var current = System.Threading.Interlocked.CompareExchange(ref _currentDownload, null, null);
            // The item is matched by Id, and all updates go to the stored current instance rather
            // than the argument.
            if (queueItem == null || current == null || queueItem.Id != current.Id)
            {
                return;
            }

            _logger.LogInformation("Download completed for " + queueItem.GameInfo.App.Title);

            current.State = DownloadState.Completed;
            current.CompletedAt = DateTime.Now;
            // Progress is forced to 100 whatever the last reported value was.
            current.Progress = 100;

            // Update game info
            current.GameInfo.InstallDate = DateTime.Now;
            current.GameInfo.ResetGameStatus();

            // Fire completed event BEFORE setting _currentDownload to null
            // This ensures subscribers can read DownloadQueueItem.Id before _currentDownload is cleared
            DownloadCompleted?.Invoke(this, current);

            // Fire state changed event too
            DownloadStateChanged?.Invoke(this, current);

            // Track analytics events for the finished operation
            switch (current.OperationKind)
            {
                case Models.Downloads.DownloadOperationKind.Install:
                    // Install sends 2 then 3, Update sends 2 then 6, Repair sends only 7, and
                    // other kinds send nothing. Each call resolves the build from the install
                    // directory at the moment of the call.
                    TrackAppEventSafe(current, 2);
                    TrackAppEventSafe(current, 3);
                    break;
                case Models.Downloads.DownloadOperationKind.Update:
                    TrackAppEventSafe(current, 2);
                    TrackAppEventSafe(current, 6);
                    break;
                case Models.Downloads.DownloadOperationKind.Repair:
                    TrackAppEventSafe(current, 7);
                    break;
            }

            // Clear the slot only while it still holds this item: a subscriber may have started the next queued download
            System.Threading.Interlocked.CompareExchange(ref _currentDownload, null, current);

            // CRITICAL: Clear Discord download tracking and return to library view
            // SetDownloadingPresence continues to re-apply download tracking presence
            _presenceManager?.ClearDownloadTracking();
            _presenceManager?.SetViewingGamePresence(current.GameInfo.App.Id, current.GameInfo.App.Title);

            App.LogErrorToFile($"[DownloadStateService.MarkAsCompleted] About to call Reset() - _progressService is null: {_progressService == null}");
            // The reset happens last, after events and presence updates, so subscribers can read
            // the final progress values during the events.
            _progressService?.Reset();
        }

        /// <summary>
        /// Marks download as failed with error message
        /// </summary>
        public void MarkAsFailed(DownloadQueueItem queueItem, string errorMessage)
        {
            var current = System.Threading.Interlocked.CompareExchange(ref _currentDownload, null, null);

            // A call for a stale or foreign item does nothing apart from writing a log line.
            if (queueItem == null || current == null || queueItem.Id != current.Id)
            {
                App.LogErrorToFile($"[DownloadStateService] MarkAsFailed called but conditions not met - queueItem: {queueItem != null}, currentDownload: {current != null}, IDs match: {queueItem?.Id == current?.Id}");
                return;
            }

            App.LogErrorToFile($"[DownloadStateService] MarkAsFailed called for '{queueItem.GameInfo.App.Title}' - Error: {errorMessage}");

            _logger.LogError("Download failed for " + queueItem.GameInfo.App.Title + ": " + errorMessage);

            current.State = DownloadState.Failed;
            current.CompletedAt = DateTime.Now;
            current.StatusMessage = errorMessage;

            // Reset game info status to NotInstalled so game shows "Install" button again
            current.GameInfo.ResetGameStatus();

            DownloadFailed?.Invoke(this, current);
            DownloadStateChanged?.Invoke(this, current);

            // Explicitly clear _currentDownload on failure
            App.LogErrorToFile($"[DownloadStateService] Clearing _currentDownload after failure");

            // Clear the slot only while it still holds this item: a subscriber may have started the next queued download
            System.Threading.Interlocked.CompareExchange(ref _currentDownload, null, current);

            // Clear Discord download tracking and return to library view
            _presenceManager?.ClearDownloadTracking();
            _presenceManager?.SetViewingGamePresence(current.GameInfo.App.Id, current.GameInfo.App.Title);

            App.LogErrorToFile($"[DownloadStateService.MarkAsFailed] About to call Reset() - _progressService is null: {_progressService == null}");
            _progressService?.Reset();
        }

        /// <summary>
        /// This never throws; all failures, whether synchronous or in the background task, end up
        /// in the log file. The analytics call runs as fire-and-forget on the thread pool, so the
        /// order of events 2 and 3 on the server is not guaranteed.
        /// </summary>
        private static void TrackAppEventSafe(DownloadQueueItem queueItem, int eventType)
        {
            try
            {
                var analytics = App.AnalyticsService;
                // It returns quietly when there is no analytics service or no app info on the
                // item.
                if (analytics == null || queueItem?.GameInfo?.App == null) return;

                var appId = queueItem.GameInfo.App.Id;
                var title = queueItem.GameInfo.App.Title ?? string.Empty;

                // Resolve buildId/Version:
                //  -- Install initiated: use what the server intends to deliver from env config
                //  -- Otherwise: read the installed build from install_dir; fall back to env config
                (long? AppBuildId, string? Version) resolvedBuild = eventType == 1
                    ? (queueItem.Environment?.AppBuildId, queueItem.Environment?.CustomVersion)
                    : ResolveInstalledBuild(queueItem);

                var appBuildId = resolvedBuild.AppBuildId;
                var appVersion = resolvedBuild.Version;

                // The "from" build and version are sent only with event 6, the update-finished
                // event.
                var isUpdateEvent = eventType == 6;
                var fromAppBuildId = isUpdateEvent ? queueItem.FromAppBuildId : null;
                var fromAppVersion = isUpdateEvent ? queueItem.FromAppVersion : null;

                _ = Task.Run(async () =>
                {
                    try
                    {
                        await analytics.TrackAppEventAsync(
                            appId,
                            eventType,
                            title,
                            appBuildId: appBuildId,
                            appVersion: appVersion,
                            fromAppBuildId: fromAppBuildId,
                            fromAppVersion: fromAppVersion);
                    }
                    catch (Exception ex)
                    {
                        App.LogErrorToFile($"[DownloadStateService] Analytics event {eventType} failed for app {appId}: {ex.Message}");
                    }
                });
            }
            catch (Exception ex)
            {
                App.LogErrorToFile("[DownloadStateService] Analytics event dispatch failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Resolves the actual installed build id / version for a game by reading
        /// the install directory (falling back to the env config if no install is found).
        /// </summary>
        private static (long? AppBuildId, string? Version) ResolveInstalledBuild(DownloadQueueItem queueItem)
        {
            var installed = InstalledVersionReader.GetInstalledBuild(queueItem.InstallDirectory);
            // The install directory is used only when it yields a build id. Its version falls back
            // to the environment's custom version when it is missing.
            if (installed.BuildId != null)
                return (installed.BuildId, installed.BranchVersion ?? queueItem.Environment?.CustomVersion);

            // Fallback: environment defines a single build (old flow without version_info.config)
            return (queueItem.Environment?.AppBuildId, queueItem.Environment?.CustomVersion);
        }

        /// <summary>
        /// Sets the DownloadMonitorService after service localization
        /// </summary>
        public void SetDownloadMonitorService(DownloadMonitorService downloadMonitorService)
        {
            // Unsubscribe from previous instance if it exists
            if (_downloadMonitorService != null)
            {
                _downloadMonitorService.ProgressChanged -= OnDownloadMonitorProgressChanged;
                _downloadMonitorService.StageChanged -= OnDownloadMonitorStageChanged;
                _downloadMonitorService.DownloadCompleted -= OnDownloadMonitorCompleted;
                _downloadMonitorService.DownloadFailed -= OnDownloadMonitorFailed;
                _downloadMonitorService.FilesDownloadedCountChanged -= OnDownloadMonitorFilesDownloadedCountChanged;
                _downloadMonitorService.FilesProcessedCountChanged -= OnDownloadMonitorFilesProcessedCountChanged;
            }

            // Only the new monitor is swapped in. An item already in the slot stays current, and
            // later events from the new monitor are attributed to it.
            _downloadMonitorService = downloadMonitorService;

            // Subscribe to new instance
            if (_downloadMonitorService != null)
            {
                _downloadMonitorService.ProgressChanged += OnDownloadMonitorProgressChanged;
                _downloadMonitorService.StageChanged += OnDownloadMonitorStageChanged;
                _downloadMonitorService.DownloadCompleted += OnDownloadMonitorCompleted;
                _downloadMonitorService.DownloadFailed += OnDownloadMonitorFailed;
                _downloadMonitorService.FilesDownloadedCountChanged += OnDownloadMonitorFilesDownloadedCountChanged;
                _downloadMonitorService.FilesProcessedCountChanged += OnDownloadMonitorFilesProcessedCountChanged;
            }
        }

        // ==================== DownloadMonitorService Event Handlers ====================

        private void OnDownloadMonitorProgressChanged(object? sender, DownloadProgressEventArgs e)
        {
            // Update progress service first
            _progressService?.UpdateProgress(e);

            var currentDownload = System.Threading.Interlocked.CompareExchange(ref _currentDownload, null, null);
            if (currentDownload == null)
            {
                // Log when progress events arrive but no current download is set
                if (e.OverallProgress > 1)  // Log if we're past "Analyzing files"
                {
                    App.LogErrorToFile($"[DownloadStateService] Progress event received but no active download - Stage: {e.CurrentStage}, Progress: {e.OverallProgress:F1}%");
                }
                // Still fire detailed progress for UI subscribers even if no active download
                DetailedProgressUpdated?.Invoke(this, e);
                return;
            }

            // Update queue item progress
            currentDownload.Progress = e.OverallProgress;
            // "Analyzing files" is a progress message, not a status - don't display it while downloading
            if (e.CurrentStage == GameLauncherCore.DownloadMonitor.Models.DownloadStage.Downloading)
            {
                // Only show status message if it's not progress text
                if (!e.StatusMessage.Contains("Analyzing files"))
                {
                    currentDownload.StatusMessage = e.StatusMessage;
                }
                else
                {
                    // Show downloading progress instead
                    currentDownload.StatusMessage = $"Downloading... {e.OverallProgress:F1}%";
                }

                // Update Discord every 5% progress during download
                if ((int)e.OverallProgress % 5 == 0)
                {
                    _presenceManager?.SetDownloadingPresence(
                        currentDownload.GameInfo.App.Title,
                        false,
                        (int)e.OverallProgress);
                }
            }
            else
            {
                currentDownload.StatusMessage = e.StatusMessage;
            }

            // Check if download was paused before updating GameInfo status
            // This prevents progress events from overwriting "Paused" status
            if (currentDownload.State == DownloadState.Paused || currentDownload.State == DownloadState.Cancelled)
            {
                App.LogErrorToFile($"[DownloadStateService] Progress event received but download is paused - ignoring status update");
                return;
            }

            // Update game status - Combine download (70%) + processing (30%) for "Installing" state
            var combinedProgress = e.DownloadProgress * 0.7 + e.ProcessingProgress * 0.3;

            // Map stage to game status
            var appStatus = e.CurrentStage switch
            {
                DownloadStage.VerifyingFileHash => GameLauncher.Models.Patcher.AppStatus.checkingForUpdates,
                DownloadStage.Downloading => GameLauncher.Models.Patcher.AppStatus.downloadingUpdate,
                DownloadStage.Processing => GameLauncher.Models.Patcher.AppStatus.downloadingUpdate,
                DownloadStage.Verifying => GameLauncher.Models.Patcher.AppStatus.verifyingFiles,
                _ => GameLauncher.Models.Patcher.AppStatus.downloadingUpdate
            };

            var stageMessage = e.CurrentStage switch
            {
                DownloadStage.VerifyingFileHash => e.StatusMessage,
                DownloadStage.Downloading => $"Downloading: {combinedProgress:F1}%",
                DownloadStage.Processing => $"Downloading: {combinedProgress:F1}%",
                DownloadStage.Verifying => "Verifying files...",
                _ => e.StatusMessage
            };

            // The combined value weights download as 70% and processing as 30%. For example,
            // download at 100 and processing at 50 gives 70 + 15 = 85, so the bar keeps moving
            // forward through both phases instead of restarting at zero.
            currentDownload.GameInfo.UpdateGameStatus(
                appStatus,
                combinedProgress,  // Combined progress (download 0-70% + processing 0-30%)
                stageMessage
            );

            // Fire progress updated event (queue item)
            DownloadProgressUpdated?.Invoke(this, currentDownload);

            // Fire detailed progress updated event (with speed, bytes, etc.) - LAST progress event before Completed
            // This ensures Completed events don't get overwritten by final progress updates
            DetailedProgressUpdated?.Invoke(this, e);
        }

        private void OnDownloadMonitorStageChanged(object? sender, GameLauncherCore.DownloadMonitor.Models.DownloadStage stage)
        {
            var currentDownload = System.Threading.Interlocked.CompareExchange(ref _currentDownload, null, null);
            if (currentDownload == null)
            {
                return;
            }

            // Don't allow stage changes to overwrite paused state
            // SDK keeps firing events after We pause, which would change state from Paused to Downloading
            if (currentDownload.State == DownloadState.Paused || currentDownload.State == DownloadState.Cancelled)
            {
                Console.WriteLine($"[DownloadStateService] Stage change event received but download is paused, ignoring");
                return;
            }

            _logger.LogInformation($"Download stage changed to: {stage}");

            // Update state based on stage
            currentDownload.State = stage switch
            {
                GameLauncherCore.DownloadMonitor.Models.DownloadStage.VerifyingFileHash => DownloadState.Verifying,
                GameLauncherCore.DownloadMonitor.Models.DownloadStage.Downloading => DownloadState.Downloading,
                GameLauncherCore.DownloadMonitor.Models.DownloadStage.Processing => DownloadState.Processing,
                GameLauncherCore.DownloadMonitor.Models.DownloadStage.Verifying => DownloadState.Verifying,
                _ => DownloadState.Downloading
            };

            // Update Discord presence when Processing starts (including "Installing" state)
            if (stage == GameLauncherCore.DownloadMonitor.Models.DownloadStage.Processing)
            {
                _presenceManager?.SetDownloadingPresence(
                    currentDownload.GameInfo.App.Title,
                    true,
                    (int)currentDownload.Progress);
            }

            DownloadStateChanged?.Invoke(this, currentDownload);
        }

        private void OnDownloadMonitorCompleted(object? sender, DownloadSession session)
        {
            var currentDownload = System.Threading.Interlocked.CompareExchange(ref _currentDownload, null, null);
            if (currentDownload == null)
            {
                return;
            }

            _logger.LogInformation("Download completed for " + currentDownload.GameInfo.App.Title);
            // MarkAsCompleted matches by Id, and the Id is taken from the same snapshot, so the
            // check always passes unless the slot changed in between.
            MarkAsCompleted(currentDownload);
        }

        private void OnDownloadMonitorFailed(object? sender, Exception exception)
        {
            var currentDownload = System.Threading.Interlocked.CompareExchange(ref _currentDownload, null, null);
            if (currentDownload == null)
            {
                return;
            }

            _logger.LogError(exception, "Download failed for " + currentDownload.GameInfo.App.Title);
            // The exception message becomes the item's StatusMessage.
            MarkAsFailed(currentDownload, exception.Message);
        }

        private void OnDownloadMonitorFilesDownloadedCountChanged(object? sender, FilesCountEventArgs e)
        {
            // File counts are forwarded without checking for an active item, so they also reach
            // subscribers between downloads.
            _progressService?.UpdateFilesDownloaded(e);
            // Forward event to those who subscribed directly to DownloadStateService
            FilesDownloadedUpdated?.Invoke(this, e);
        }

        private void OnDownloadMonitorFilesProcessedCountChanged(object? sender, FilesCountEventArgs e)
        {
            _progressService?.UpdateFilesProcessed(e);
            // Forward event to those who subscribed directly to DownloadStateService
            FilesProcessedUpdated?.Invoke(this, e);
        }
    }
}
