using System.Threading.Tasks;
using GameLauncher.Models.Downloads;

namespace GameLauncher.Services.Download
{
    /// <summary>
    /// Service for persisting and restoring download state across application restarts
    /// </summary>
    public interface IDownloadPersistenceService
    {
        /// <summary>
        /// Saves the current download queue and state to disk
        /// </summary>
        /// <param name="stateData">Download state data to save</param>
        /// <returns>Task representing the async operation</returns>
        Task SaveStateAsync(DownloadStateData stateData);

        /// <summary>
        /// Loads the download queue and state from disk
        /// </summary>
        /// <returns>Loaded download state data, or null if no saved state exists</returns>
        Task<DownloadStateData?> LoadStateAsync();

        /// <summary>
        /// Clears the saved download state from disk
        /// </summary>
        /// <returns>Task representing the async operation</returns>
        Task ClearStateAsync();

        /// <summary>
        /// Checks if there is any saved download state
        /// </summary>
        /// <returns>True if saved state exists, false otherwise</returns>
        bool StateExists();
    }
}
