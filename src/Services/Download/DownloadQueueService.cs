/*
 * Keeps pending install, update and verify requests in one first-in-first-out queue behind a
 * single lock, so every read and change sees a consistent queue. QueueDownload rejects null input
 * and duplicate app and environment pairs, reads the installed build from the install directory,
 * settles the operation kind and enqueues the item, then raises DownloadQueued and QueueChanged.
 * GetNextQueueItem reads the head without removing it, while DequeueNextItem takes it off. Removal
 * by id and clearing raise QueueChanged, but dequeuing raises no event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameLauncher.Models.App;
using GameLauncher.Models.Downloads;
using GameLauncher.Services.App;
using Microsoft.Extensions.Logging;

namespace GameLauncher.Services.Download;

public class DownloadQueueService : IDownloadQueueService
{
    /// <summary>
    /// Items are served in the order they were queued. Every access to this queue happens inside a
    /// lock on _queueLock.
    /// </summary>
    private readonly Queue<DownloadQueueItem> _downloadQueue = new();
    private readonly object _queueLock = new();
    private readonly ILogger<DownloadQueueService> _logger;

    /// <summary>
    /// Both events are raised while the lock is held, so handlers run synchronously before the
    /// calling method returns.
    /// </summary>
    public event EventHandler<DownloadQueueItem>? DownloadQueued;
    public event EventHandler? QueueChanged;

    public int QueueCount
    {
        get
        {
            lock (_queueLock)
            {
                return _downloadQueue.Count;
            }
        }
    }

    public DownloadQueueService(ILogger<DownloadQueueService> logger)
    {
        _logger = logger;
        _logger.LogInformation("DownloadQueueService initialized");
    }

    public void QueueDownload(AppInfo gameInfo, AppEnvironmentDto environment, string installDirectory, string versionInfoUrl, IReadOnlyList<string>? versionInfoUrls = null, DownloadOperationKind? operationKind = null)
    {
        lock (_queueLock)
        {
            if (gameInfo == null || environment == null)
            {
                _logger.LogWarning("Cannot queue download: gameInfo or environment is null");
                return;
            }

            // The key joins app id and environment id, so app 5 in environment 2 gives "5_2". One
            // pair can be queued only once, whatever its operation kind.
            string uniqueKey = $"{gameInfo.App.Id}_{environment.Id}";

            // Check if already queued
            if (_downloadQueue.Any(item => item.GetUniqueKey() == uniqueKey))
            {
                _logger.LogWarning($"Download already queued for {gameInfo.App.Title} - {environment.Name}");
                return;
            }

            // A null or empty list falls back to a one-element list holding versionInfoUrl.
            IReadOnlyList<string> versionUrlsToUse = versionInfoUrls != null && versionInfoUrls.Count > 0 ? versionInfoUrls : new[] { versionInfoUrl };
            var installedBuild = InstalledVersionReader.GetInstalledBuild(installDirectory);
            // An explicit kind wins. Without one, an installed environment becomes an Update and
            // anything else becomes an Install.
            var kind = operationKind ?? (environment.IsInstalled ? DownloadOperationKind.Update : DownloadOperationKind.Install);
            if (kind == DownloadOperationKind.Verify)
            {
                // A requested verification is checked against the build id read from disk and may
                // be turned into an Update.
                kind = ResolveVerifyKind(gameInfo, environment, installedBuild.BuildId);
            }
            var queueItem = new DownloadQueueItem
            {
                GameInfo = gameInfo,
                Environment = environment,
                InstallDirectory = installDirectory,
                VersionInfoUrl = versionInfoUrl,
                VersionInfoUrls = versionUrlsToUse,
                State = Models.Downloads.DownloadState.Queued,
                QueuedAt = DateTime.Now,
                IsFreshInstall = kind == DownloadOperationKind.Install,
                OperationKind = kind,
                FromAppBuildId = installedBuild.BuildId,
                FromAppVersion = installedBuild.BranchVersion
            };

            _downloadQueue.Enqueue(queueItem);
            _logger.LogInformation($"Queued download for {gameInfo.App.Title} (Queue size: {_downloadQueue.Count})");

            DownloadQueued?.Invoke(this, queueItem);
            QueueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public void RemoveFromQueue(Guid itemId)
    {
        lock (_queueLock)
        {
            // Queue has no removal by key, so the queue is rebuilt from the items that remain, in
            // their original order. An unknown id leaves the contents unchanged, but the method
            // still logs and raises QueueChanged.
            var itemsToKeep = _downloadQueue.Where(item => item.Id != itemId).ToList();
            _downloadQueue.Clear();
            foreach (var item in itemsToKeep)
            {
                _downloadQueue.Enqueue(item);
            }

            _logger.LogInformation($"Removed item {itemId} from queue");
            QueueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public List<DownloadQueueItem> GetQueueItems()
    {
        lock (_queueLock)
        {
            // Returns a copy, so callers can enumerate it without holding the lock while the queue
            // changes.
            return _downloadQueue.ToList();
        }
    }

    public DownloadQueueItem? GetNextQueueItem()
    {
        lock (_queueLock)
        {
            if (_downloadQueue.Count == 0)
            {
                return null;
            }

            // Peek leaves the item at the head, so repeated calls return the same item until
            // DequeueNextItem removes it.
            return _downloadQueue.Peek();
        }
    }

    public DownloadQueueItem? DequeueNextItem()
    {
        lock (_queueLock)
        {
            if (_downloadQueue.Count == 0)
            {
                return null;
            }

            return _downloadQueue.Dequeue();
        }
    }

    public bool IsQueued(long gameId, long environmentId)
    {
        // The key is built outside the lock because it only uses the arguments.
        string uniqueKey = $"{gameId}_{environmentId}";
        lock (_queueLock)
        {
            return _downloadQueue.Any(item => item.GetUniqueKey() == uniqueKey);
        }
    }

    public void ClearQueue()
    {
        lock (_queueLock)
        {
            _downloadQueue.Clear();
            _logger.LogInformation("Queue cleared");
            QueueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    // A verification stays a verification when the installed or target build is unknown, or when both match.
    // If a different build has been published since the last install, it is promoted to an update.
    private DownloadOperationKind ResolveVerifyKind(AppInfo gameInfo, AppEnvironmentDto environment, long? installedBuildId)
    {
        if (!environment.AppBuildId.HasValue || !installedBuildId.HasValue)
        {
            _logger.LogInformation("Verification for " + gameInfo.App.Title + " stays a verification (installed build: " + (installedBuildId?.ToString() ?? "unknown") + ", target build: " + (environment.AppBuildId?.ToString() ?? "unknown") + ")");
            return DownloadOperationKind.Verify;
        }

        // Installed build 42 and target build 42 stay a verification, while installed 41 against
        // target 42 falls through and becomes an update.
        if (installedBuildId == environment.AppBuildId)
        {
            return DownloadOperationKind.Verify;
        }

        _logger.LogInformation($"Verification for {gameInfo.App.Title} promoted to update (installed build {installedBuildId} -> target build {environment.AppBuildId})");
        return DownloadOperationKind.Update;
    }
}
