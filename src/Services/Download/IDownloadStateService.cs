using System;
using System.Threading.Tasks;
using GameLauncher.Models.Downloads;
using GameLauncher.Services.Monitor;

namespace GameLauncher.Services.Download
{
    /// <summary>
    /// Enhanced download state service that supports both single downloads and full games with queuing
    /// </summary>
    public interface IDownloadStateService
    {
        /// <summary>Raised when the download state changes</summary>
        event EventHandler<DownloadQueueItem> DownloadStateChanged;

        /// <summary>Raised when a new download starts</summary>
        event EventHandler<DownloadQueueItem> DownloadStarted;

        /// <summary>Raised when a download completes successfully</summary>
        event EventHandler<DownloadQueueItem> DownloadCompleted;

        /// <summary>Raised when a download fails</summary>
        event EventHandler<DownloadQueueItem> DownloadFailed;

        /// <summary>Raised when a download is cancelled</summary>
        event EventHandler<DownloadQueueItem> DownloadCancelled;

        /// <summary>Raised when download progress updates</summary>
        event EventHandler<DownloadQueueItem> DownloadProgressUpdated;

        /// <summary>Raised when detailed download progress updates</summary>
        event EventHandler<DownloadProgressEventArgs> DetailedProgressUpdated;

        /// <summary>Raised when the number of downloaded files changes (per-file)</summary>
        event EventHandler<FilesCountEventArgs> FilesDownloadedUpdated;

        /// <summary>Raised when the number of processed files changes (download + integrity check)</summary>
        event EventHandler<FilesCountEventArgs> FilesProcessedUpdated;

        /// <summary>Currently active download item, null if no active download</summary>
        DownloadQueueItem CurrentDownload { get; }

        /// <summary>Checks if there is an active download in progress</summary>
        bool HasActiveDownload { get; }

        /// <summary>
        /// Starts a download operation for a download queue item
        /// </summary>
        /// <param name="queueItem">The queue item containing download information</param>
        /// <returns>Task representing the async operation</returns>
        Task StartDownloadAsync(DownloadQueueItem queueItem);

        /// <summary>
        /// Pauses the current download if one is active
        /// </summary>
        /// <returns>Task representing the async operation</returns>
        Task PauseCurrentDownloadAsync();

        /// <summary>
        /// Resumes a paused download
        /// </summary>
        /// <returns>Task representing the async operation</returns>
        Task ResumeCurrentDownloadAsync();

        /// <summary>
        /// Cancels the current download if one is active
        /// </summary>
        /// <returns>Task representing the async operation</returns>
        Task CancelCurrentDownloadAsync();

        /// <summary>
        /// Updates the progress of the current download
        /// </summary>
        /// <param name="queueItem">The queue item to update</param>
        /// <param name="progress">Progress percentage (0-100)</param>
        /// <param name="statusMessage">Current status message</param>
        void UpdateProgress(DownloadQueueItem queueItem, double progress, string statusMessage);

        /// <summary>
        /// Marks the current download as completed successfully
        /// </summary>
        /// <param name="queueItem">The queue item to mark as completed</param>
        void MarkAsCompleted(DownloadQueueItem queueItem);

        /// <summary>
        /// Marks the current download as failed with an error message
        /// </summary>
        /// <param name="queueItem">The queue item to mark as failed</param>
        /// <param name="errorMessage">Error message describing the failure</param>
        void MarkAsFailed(DownloadQueueItem queueItem, string errorMessage);
    }
}
