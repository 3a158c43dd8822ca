using GameLauncher.Models.Downloads;

namespace GameLauncher.Services.Download
{
    /// <summary>
    /// Service for managing download history
    /// </summary>
    public interface IDownloadHistoryService
    {
        /// <summary>Event raised when the history changes</summary>
        event EventHandler HistoryChanged;

        /// <summary>
        /// Adds a completed/failed/cancelled download to history
        /// </summary>
        /// <param name="queueItem">The queue item to add to history</param>
        void AddToHistory(DownloadQueueItem queueItem);

        /// <summary>
        /// Gets all download history items
        /// </summary>
        /// <returns>List of download history items</returns>
        List<DownloadQueueItem> GetHistory();

        /// <summary>
        /// Clears all download history
        /// </summary>
        void ClearHistory();

        /// <summary>
        /// Removes a specific item from history
        /// </summary>
        /// <param name="itemId">The ID of the item to remove from history</param>
        void RemoveFromHistory(Guid itemId);

        /// <summary>
        /// Gets the count of history items
        /// </summary>
        int HistoryCount { get; }

        /// <summary>
        /// Gets all history items for a specific game
        /// </summary>
        /// <param name="gameId">Game ID</param>
        /// <param name="environmentId">Environment ID</param>
        /// <returns>List of history items for the specified game</returns>
        List<DownloadQueueItem> GetHistoryForGame(long gameId, long environmentId);
    }
}
