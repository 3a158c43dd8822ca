using Avalonia.Threading;
using GameLauncher.Models.App;
using GameLauncher.Services.Download;
using GameLauncher.Services.Monitor;
using Microsoft.Extensions.Logging;

namespace GameLauncher.Models.Downloads;

/// <summary>
/// Manages the download queue and state for the entire application
/// This is the central authority for download management
/// </summary>
public class DownloadStateManager
{
    private static DownloadStateManager? _instance;
    private static readonly object _lock = new();

    /// <summary>
    /// The outer null test skips the lock once the instance exists. The inner ??= keeps two threads
    /// that both passed the outer test from each creating one.
    /// </summary>
    public static DownloadStateManager Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    _instance ??= new DownloadStateManager();
                }
            }
            return _instance;
        }
    }

    // Specialized services
    private IDownloadQueueService? _queueService;
    private IDownloadStateService? _stateService;
    private IDownloadHistoryService? _historyService;
    private IDownloadPersistenceService? _persistenceService;
    private DownloadProgressService? _progressService;
    private Services.Monitor.DownloadMonitorService? _downloadMonitorService;

    public IDownloadStateService StateService => _stateService!;
    /// <summary>The current download's game; the cancel paths' null needs nothing more, as the cancel ends that download.</summary>
    public AppInfo? CurrentDownloadingGame { get => GetCurrentDownload()?.GameInfo; set { } }
    public AppEnvironmentDto? CurrentDownloadingEnvironment { get; set; }
    public string? CurrentDownloadingDirectory { get; set; }
    public string? CurrentDownloadingVersionInfoUrl { get; set; }

    private MainWindow? _mainWindow;
    private Microsoft.Extensions.Logging.ILogger<DownloadStateManager>? _logger;

    // Events (delegate to underlying services)
    public event EventHandler<DownloadQueueItem>? DownloadStateChanged;
    public event EventHandler<DownloadQueueItem>? DownloadProgressUpdated;
    public event EventHandler<DownloadQueueItem>? DownloadQueued;
    public event EventHandler<DownloadQueueItem>? DownloadStarted;
    public event EventHandler<DownloadQueueItem>? DownloadCompleted;
    public event EventHandler<DownloadQueueItem>? DownloadFailed;
    public event EventHandler<DownloadQueueItem>? DownloadCancelled;
    public event EventHandler? QueueChanged;
    public event EventHandler? HistoryChanged;
    
    // Detailed download progress events from DownloadMonitorService
    public event EventHandler<Services.Monitor.DownloadProgressEventArgs>? DetailedProgressUpdated;
    public event EventHandler<Services.Monitor.FilesCountEventArgs>? FilesDownloadedUpdated;
    public event EventHandler<Services.Monitor.FilesCountEventArgs>? FilesProcessedUpdated;

    // Expose progress service for consumers who need direct access
    public IDownloadProgressService? ProgressService => _progressService;

    public bool UseNewDownloadMonitor { get; set; } = true;

    /// <summary>
    /// Private so Instance is the only source. Every service stays null until Initialize runs, and
    /// until then each public method does nothing or returns null, an empty list or false.
    /// </summary>
    private DownloadStateManager()
    {
    }

    /// <summary>
    /// May run more than once. Existing services are kept so the current download, queue and
    /// history survive, and only the handlers are rewired.
    /// </summary>
    public void Initialize(Services.Monitor.DownloadMonitorService downloadMonitorService, MainWindow mainWindow)
    {
        GameLauncher.App.LogErrorToFile("[DownloadStateManager] Initialize() called - creating ProgressService");
        _downloadMonitorService = downloadMonitorService;
        _mainWindow = mainWindow;

        // Initialize services
        var loggerFactory = Microsoft.Extensions.Logging.LoggerFactory.Create(builder => { });
        _logger = loggerFactory.CreateLogger<DownloadStateManager>();

        // CRITICAL: Only create ProgressService if it doesn't exist
        if (_progressService == null)
        {
            _progressService = new DownloadProgressService(loggerFactory.CreateLogger<DownloadProgressService>());
            GameLauncher.App.LogErrorToFile("[DownloadStateManager] ProgressService created successfully (new instance)");
        }
        else
        {
            GameLauncher.App.LogErrorToFile("[DownloadStateManager] ProgressService already exists, reusing existing instance");
        }

        // Only create QueueService if it doesn't exist
        if (_queueService == null)
        {
            _queueService = new DownloadQueueService(loggerFactory.CreateLogger<DownloadQueueService>());
            GameLauncher.App.LogErrorToFile("[DownloadStateManager] QueueService created (new instance)");
        }
        else
        {
            GameLauncher.App.LogErrorToFile("[DownloadStateManager] QueueService already exists, reusing");
        }

        // Only create StateService if it doesn't exist
        // CRITICAL: Never recreate StateService - it may hold the current download state
        if (_stateService == null)
        {
            // The monitor and progress service are captured only here. A later Initialize with a
            // different monitor does not reach a reused StateService.
            _stateService = new DownloadStateService(
                loggerFactory.CreateLogger<DownloadStateService>(),
                downloadMonitorService,
                _progressService); // Pass progress service
            GameLauncher.App.LogErrorToFile("[DownloadStateManager] StateService created (new instance)");
        }
        else
        {
            GameLauncher.App.LogErrorToFile("[DownloadStateManager] StateService already exists, reusing");
        }

        // Only create HistoryService if it doesn't exist
        if (_historyService == null)
        {
            _historyService = new DownloadHistoryService(loggerFactory.CreateLogger<DownloadHistoryService>());
            GameLauncher.App.LogErrorToFile("[DownloadStateManager] HistoryService created (new instance)");
        }
        else
        {
            GameLauncher.App.LogErrorToFile("[DownloadStateManager] HistoryService already exists, reusing");
        }

        // Only create PersistenceService if it doesn't exist
        if (_persistenceService == null)
        {
            _persistenceService = new DownloadPersistenceService(loggerFactory.CreateLogger<DownloadPersistenceService>());
            GameLauncher.App.LogErrorToFile("[DownloadStateManager] PersistenceService created (new instance)");
        }
        else
        {
            GameLauncher.App.LogErrorToFile("[DownloadStateManager] PersistenceService already exists, reusing");
        }

        // Wire up service events
        WireUpServiceEvents();

        // Load state
        LoadState();

        _logger?.LogInformation("DownloadStateManager initialized with specialized services");
    }

    /// <summary>
    /// Add a game to the download queue
    /// </summary>
    public void QueueDownload(AppInfo gameInfo, AppEnvironmentDto environment, string installDirectory, string versionInfoUrl, IReadOnlyList<string>? versionInfoUrls = null, DownloadOperationKind? operationKind = null)
    {
        // Before Initialize, the game status is left untouched and nothing is queued.
        if (_queueService == null)
        {
            GameLauncher.App.LogErrorToFile("DownloadStateManager: Queue service not initialized");
            return;
        }

        // Set status to indicate game is queued/checking
        // Use 0% progress since download hasn't actually started yet
        gameInfo.UpdateGameStatus(Patcher.AppStatus.checkingForUpdates, 0, "Queued");

        // Queued before ProcessQueue so that, when idle, this very item can start immediately.
        _queueService.QueueDownload(gameInfo, environment, installDirectory, versionInfoUrl, versionInfoUrls, operationKind);

        // Process queue (will start if no active download)
        ProcessQueue();

        // Update game list to show queued status immediately
        _mainWindow?.GameStatusManager?.UpdateGameStatus();
    }

    /// <summary>
    /// Pause the current download
    /// </summary>
    public async Task PauseCurrentDownloadAsync()
    {
        if (_stateService != null)
        {
            await _stateService.PauseCurrentDownloadAsync();
            // Saved after the state change so the persisted current download reflects the pause.
            await SaveStateAsync();
        }
    }

    /// <summary>
    /// Resume the current download
    /// </summary>
    public async Task ResumeCurrentDownloadAsync()
    {
        if (_stateService != null)
        {
            await _stateService.ResumeCurrentDownloadAsync();
            await SaveStateAsync();
        }
    }

    /// <summary>
    /// Cancel the current download
    /// </summary>
    public async Task CancelCurrentDownloadAsync()
    {
        if (_stateService == null) return;

        await _stateService.CancelCurrentDownloadAsync();
        await SaveStateAsync();
        Dispatcher.UIThread.Post(() => _mainWindow?.GameStatusManager?.UpdateGameStatus()); // the button leaves DOWNLOADING

        // Process next item in queue
        ProcessQueue();
    }

    /// <summary>
    /// Remove a specific item from the queue
    /// </summary>
    public void RemoveFromQueue(Guid itemId)
    {
        if (_queueService != null)
        {
            _queueService.RemoveFromQueue(itemId);
            // Blocks the caller until the save completes, as ClearHistory does. RemoveFromHistory
            // does not wait.
            Task.Run(SaveStateAsync).Wait(); // off the UI thread: waiting there on its own continuation would hang
        }
    }

    /// <summary>
    /// Clear all download history
    /// </summary>
    public void ClearHistory()
    {
        if (_historyService != null)
        {
            _historyService.ClearHistory();
            Task.Run(SaveStateAsync).Wait(); // off the UI thread: waiting there on its own continuation would hang
        }
    }

    /// <summary>
    /// Remove a specific item from history
    /// </summary>
    public void RemoveFromHistory(Guid itemId)
    {
        if (_historyService != null)
        {
            _historyService.RemoveFromHistory(itemId);
            // Not awaited: this returns before the state is written, and any save error is only
            // logged.
            _ = SaveStateAsync();
        }
    }

    /// <summary>
    /// Get the current download item
    /// </summary>
    public DownloadQueueItem? GetCurrentDownload()
    {
        return _stateService?.CurrentDownload;
    }

    /// <summary>
    /// Get all queued items
    /// </summary>
    public List<DownloadQueueItem> GetQueueItems()
    {
        return _queueService?.GetQueueItems() ?? [];
    }

    /// <summary>
    /// Get download history
    /// </summary>
    public List<DownloadQueueItem> GetHistory()
    {
        return _historyService?.GetHistory() ?? [];
    }

    /// <summary>
    /// Check if there's an active download
    /// </summary>
    public bool HasActiveDownload()
    {
        return _stateService?.HasActiveDownload ?? false;
    }

    /// <summary>
    /// Get download info for a specific game/environment
    /// </summary>
    public DownloadQueueItem? GetDownloadForGame(long gameId, long environmentId)
    {
        // Must match the format GetUniqueKey produces. For example, game 42 and environment 7 give
        // "42_7".
        var uniqueKey = $"{gameId}_{environmentId}";

        // Check current download
        if (_stateService?.CurrentDownload?.GetUniqueKey() == uniqueKey)
        {
            return _stateService.CurrentDownload;
        }

        // Check queue
        var queueItems = _queueService?.GetQueueItems();
        return queueItems?.FirstOrDefault(item => item.GetUniqueKey() == uniqueKey);
    }

    // Wire up events from specialized services
    private void WireUpServiceEvents()
    {
        // Unsubscribe from existing events first to prevent orphaned subscriptions
        // This is critical since we now reuse service instances on re-initialization
        UnwireServiceEvents();

        // Because UnwireServiceEvents runs first, each handler ends up attached exactly once
        // however many times Initialize is called.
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
            _stateService.DetailedProgressUpdated += OnDetailedProgressUpdated;
            _stateService.FilesDownloadedUpdated += OnFilesDownloadedUpdated;
            _stateService.FilesProcessedUpdated += OnFilesProcessedUpdated;
        }

        if (_historyService != null)
        {
            _historyService.HistoryChanged += OnHistoryChanged;
        }
    }

    // Unwire events from specialized services to prevent memory leaks and double event firing
    private void UnwireServiceEvents()
    {
        // Removing a handler that was never added has no effect, so this can run before the first
        // wiring.
        if (_queueService != null)
        {
            _queueService.DownloadQueued -= OnDownloadQueued;
            _queueService.QueueChanged -= OnQueueChanged;
        }

        if (_stateService != null)
        {
            _stateService.DownloadStarted -= OnDownloadStarted;
            _stateService.DownloadStateChanged -= OnDownloadStateChanged;
            _stateService.DownloadProgressUpdated -= OnDownloadProgressUpdated;
            _stateService.DownloadCompleted -= OnDownloadCompleted;
            _stateService.DownloadFailed -= OnDownloadFailed;
            _stateService.DownloadCancelled -= OnDownloadCancelled;
            _stateService.DetailedProgressUpdated -= OnDetailedProgressUpdated;
            _stateService.FilesDownloadedUpdated -= OnFilesDownloadedUpdated;
            _stateService.FilesProcessedUpdated -= OnFilesProcessedUpdated;
        }

        if (_historyService != null)
        {
            _historyService.HistoryChanged -= OnHistoryChanged;
        }
    }

    // Event handlers that forward to DownloadStateManager events
    private void OnDownloadQueued(object? s, DownloadQueueItem e) => DownloadQueued?.Invoke(this, e);
    private void OnQueueChanged(object? s, EventArgs e) => QueueChanged?.Invoke(this, e);
    private void OnDownloadStarted(object? s, DownloadQueueItem e) => DownloadStarted?.Invoke(this, e);
    private void OnDownloadStateChanged(object? s, DownloadQueueItem e) => DownloadStateChanged?.Invoke(this, e);
    private void OnDownloadProgressUpdated(object? s, DownloadQueueItem e) => DownloadProgressUpdated?.Invoke(this, e);
        
    /// <summary>
    /// Order matters: history and save first, then the next queued item is started, then the UI
    /// refresh is posted, and subscribers hear of the completion last. By then the next download
    /// may already be running.
    /// </summary>
    private void OnDownloadCompleted(object? s, DownloadQueueItem e)
    {
        // Add to history when download completes successfully
        if (e != null && _historyService != null)
        {
            _historyService.AddToHistory(e);
            GameLauncher.App.LogErrorToFile($"[DownloadStateManager] Added completed download to history: {e.GameInfo?.App?.Title}");
            _ = SaveStateAsync();
        }

        // Process queue immediately so next queued item starts downloading
        ProcessQueue();

        // Update game status when download completes to refresh context menu and UI
        // Post to UI thread since GameStatusManager touches Avalonia controls
        Dispatcher.UIThread.Post(() =>
        {
            _mainWindow?.GameStatusManager?.UpdateGameStatus();
            // The version under PLAY is read from the selected game's newly installed folder.
            if (e?.GameInfo?.App != null && e.GameInfo.App.Id == _mainWindow?.CurrentApp?.App?.Id && e.Environment?.Id == _mainWindow.GameEnvironmentService?.CurrentSelectedEnvironment?.Id)
                _mainWindow.VersionDisplayService?.UpdateRegionVersionDisplay(e.InstallDirectory);
            GameLauncher.App.LogErrorToFile($"[DownloadStateManager] Called UpdateGameStatus() after download completed for '{e?.GameInfo?.App?.Title}'");
        });

        // The null-forgiving operator only silences the compiler. A null item is passed on as it
        // arrived.
        DownloadCompleted?.Invoke(this, e!);
    }
        
    /// <summary>
    /// Same steps as completion, except for the version display.
    /// </summary>
    private void OnDownloadFailed(object? s, DownloadQueueItem e)
    {
        // Always add to history when download fails so user can see it
        if (e != null && _historyService != null)
        {
            _historyService.AddToHistory(e);
            GameLauncher.App.LogErrorToFile($"[DownloadStateManager] Added failed download to history: {e.GameInfo?.App?.Title}");
            _ = SaveStateAsync();
        }

        // Process queue immediately so next queued item starts downloading
        ProcessQueue();
        Dispatcher.UIThread.Post(() => _mainWindow?.GameStatusManager?.UpdateGameStatus());

        DownloadFailed?.Invoke(this, e!);
    }
        
    /// <summary>
    /// Not added to history, and the queue is not advanced here. CancelCurrentDownloadAsync does
    /// that itself after saving.
    /// </summary>
    private void OnDownloadCancelled(object? s, DownloadQueueItem e) => DownloadCancelled?.Invoke(this, e);
        
    // Forward detailed progress events from DownloadMonitorService
    private void OnDetailedProgressUpdated(object? s, Services.Monitor.DownloadProgressEventArgs e) 
        => DetailedProgressUpdated?.Invoke(this, e);
    private void OnFilesDownloadedUpdated(object? s, Services.Monitor.FilesCountEventArgs e) 
        => FilesDownloadedUpdated?.Invoke(this, e);
    private void OnFilesProcessedUpdated(object? s, Services.Monitor.FilesCountEventArgs e) 
        => FilesProcessedUpdated?.Invoke(this, e);
        
    private void OnHistoryChanged(object? s, EventArgs e) => HistoryChanged?.Invoke(this, e);

    /// <summary>
    /// Enforces one download at a time: it returns while one is active and otherwise starts only
    /// the head of the queue. Being async void, callers cannot await it and regain control at the
    /// first await inside StartDownloadAsync.
    /// </summary>
    private async void ProcessQueue()
    {
        // Check if already downloading
        if (_stateService?.HasActiveDownload == true)
        {
            _logger?.LogInformation("Download in progress, waiting...");
            return;
        }

        // Get next item from queue
        var nextItem = _queueService?.GetNextQueueItem();
        if (nextItem == null)
        {
            _logger?.LogInformation("Queue is empty");
            return;
        }

        // Remove from queue and start download
        _queueService!.RemoveFromQueue(nextItem.Id);
        await _stateService!.StartDownloadAsync(nextItem);
    }

    /// <summary>
    /// Being async void, Initialize returns before this finishes. History items are added to
    /// whatever the history service already holds. Restored queue items are not started until the
    /// next ProcessQueue call, and the saved CurrentDownload is not restored.
    /// </summary>
    private async void LoadState()
    {
        if (_persistenceService == null) return;

        try
        {
            var state = await _persistenceService.LoadStateAsync();
            // A null state means nothing was saved, and the services are left as they are.
            if (state != null)
            {
                // Restore history
                if (state.HistoryItems != null && _historyService != null)
                {
                    foreach (var item in state.HistoryItems)
                    {
                        _historyService.AddToHistory(item);
                    }
                    GameLauncher.App.LogErrorToFile($"[DownloadStateManager] Restored {state.HistoryItems.Count} history items");
                }

                // Restore queue (but not active download - that should be resumed later)
                if (state.QueueItems != null && _queueService != null)
                {
                    foreach (var item in state.QueueItems)
                    {
                        // Make sure AppInfo is properly linked to App object
                        var correctAppInfo = LinkCorrectAppInfo(item.GameInfo);
                        _queueService.QueueDownload(correctAppInfo, item.Environment, item.InstallDirectory, item.VersionInfoUrl, item.VersionInfoUrls, item.OperationKind);
                    }
                    GameLauncher.App.LogErrorToFile($"[DownloadStateManager] Restored {state.QueueItems.Count} queue items");
                }
            }

            _logger?.LogInformation("Download state loaded");
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error loading download state");
            GameLauncher.App.LogErrorToFile($"[DownloadStateManager] Error loading state: {ex.Message}");
        }
    }

    /// <summary>
    /// Matches on App.Id. It falls back to the deserialized object, which may be null, when the
    /// main window or library is missing, nothing matches or an exception occurs.
    /// </summary>
    private AppInfo? LinkCorrectAppInfo(AppInfo? deserializedAppInfo)
    {
        if (deserializedAppInfo == null || _mainWindow == null)
        {
            GameLauncher.App.LogErrorToFile($"[DownloadStateManager] Cannot link AppInfo - deserializedAppInfo or mainWindow is null");
            return deserializedAppInfo;
        }

        try
        {
            // Get the current game library from MainWindow
            var gameLibrary = _mainWindow.GameLibraryService;
            if (gameLibrary?.AvailableGames == null)
            {
                GameLauncher.App.LogErrorToFile($"[DownloadStateManager] Cannot link AppInfo - game library not available");
                return deserializedAppInfo;
            }

            // Find the actual AppInfo with proper App reference
            var correctAppInfo = gameLibrary.AvailableGames.FirstOrDefault(g => g?.App?.Id == deserializedAppInfo?.App?.Id);
            
            if (correctAppInfo != null)
            {
                GameLauncher.App.LogErrorToFile($"[DownloadStateManager] Linked AppInfo for '{correctAppInfo.App.Title}'");
                return correctAppInfo;
            }

            // If not found, return the deserialized one (might fail later, but at least we tried)
            GameLauncher.App.LogErrorToFile(
                $"[DownloadStateManager] Could not find AppInfo in library for AppId: {deserializedAppInfo?.App?.Id}, using deserialized version");
            return deserializedAppInfo;
        }
        catch (Exception ex)
        {
            GameLauncher.App.LogErrorToFile($"[DownloadStateManager] Error linking AppInfo: {ex.Message}");
            return deserializedAppInfo;
        }
    }

    /// <summary>
    /// Saves a snapshot of the current download, queue and history. Errors are logged and never
    /// thrown, so callers cannot tell whether a save failed.
    /// </summary>
    private async Task SaveStateAsync()
    {
        if (_persistenceService == null) return;

        try
        {
            var state = new DownloadStateData
            {
                CurrentDownload = _stateService?.CurrentDownload,
                QueueItems = _queueService?.GetQueueItems(),
                HistoryItems = _historyService?.GetHistory()
            };

            await _persistenceService.SaveStateAsync(state);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error saving download state");
        }
    }
}
