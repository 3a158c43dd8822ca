using GameLauncher.Models.App;
using GameLauncher.Models.Downloads;

namespace GameLauncher.Services.Download
{
    /// <summary>
    /// Extended download queue service that supports adding full games to queue
    /// </summary>
    public interface IDownloadQueueService
    {
        /// <summary>Raised when a new download is queued</summary>
        event EventHandler<DownloadQueueItem> DownloadQueued;

        /// <summary>Raised when the queue changes (items added, removed, or reordered)</summary>
        event EventHandler QueueChanged;

        /// <summary>
        /// Queues a game for download, optionally with multiple version info URLs and an explicit operation kind
        /// </summary>
        /// <param name="gameInfo">Complete game information with all builds</param>
        /// <param name="environment">Environment containing the build to download</param>
        /// <param name="installDirectory">Target installation directory</param>
        /// <param name="versionInfoUrl">URL to version-info.txt file</param>
        /// <param name="versionInfoUrls">All version info URLs for multi-build builds</param>
        /// <param name="operationKind">Download operation kind (FullInstall, Repair, Update)</param>
        void QueueDownload(AppInfo gameInfo, AppEnvironmentDto environment, string installDirectory, string versionInfoUrl, IReadOnlyList<string>? versionInfoUrls = null, DownloadOperationKind? operationKind = null);

        /// <summary>
        /// Removes an item from the download queue
        /// </summary>
        /// <param name="itemId">The ID of the item to remove</param>
        void RemoveFromQueue(Guid itemId);

        /// <summary>
        /// Gets the current queue items
        /// </summary>
        /// <returns>List of queue items</returns>
        List<DownloadQueueItem> GetQueueItems();

        /// <summary>
        /// Gets the next item in queue to download
        /// </summary>
        /// <returns>Next queue item, or null if queue is empty</returns>
        DownloadQueueItem GetNextQueueItem();

        /// <summary>
        /// Gets the count of items in queue
        /// </summary>
        int QueueCount { get; }

        /// <summary>
        /// Checks if a game is already in the queue
        /// </summary>
        /// <param name="gameId">Game ID to check</param>
        /// <param name="environmentId">Environment ID to check</param>
        /// <returns>True if already queued, false otherwise</returns>
        bool IsQueued(long gameId, long environmentId);

        /// <summary>
        /// Clears the entire download queue
        /// </summary>
        void ClearQueue();
    }
}
