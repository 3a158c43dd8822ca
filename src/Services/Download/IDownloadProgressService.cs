using System;
using GameLauncher.Services.Monitor;

namespace GameLauncher.Services.Download
{
    /// <summary>
    /// Enhanced download progress service that tracks download and installation progress using GameLauncherCore.DownloadMonitor
    /// </summary>
    public interface IDownloadProgressService
    {
        /// <summary>Observable stream of download progress updates</summary>
        IObservable<DownloadProgressEventArgs> ProgressUpdates { get; }

        /// <summary>Observable stream of files downloaded updates（只计数下载阶段）</summary>
        IObservable<FilesCountEventArgs> FilesDownloadedUpdates { get; }

        /// <summary>Observable stream of files processed updates（下载+校验）</summary>
        IObservable<FilesCountEventArgs> FilesProcessedUpdates { get; }

        /// <summary>Observable stream of download active status</summary>
        IObservable<bool> IsDownloadActive { get; }

        /// <summary>Observable stream of current download stage</summary>
        IObservable<GameLauncherCore.DownloadMonitor.Models.DownloadStage> CurrentStage { get; }

        /// <summary>Observable stream of combined progress</summary>
        IObservable<double> CombinedProgress { get; }

        /// <summary>Get the current progress data</summary>
        DownloadProgressEventArgs GetCurrentProgress();

        /// <summary>Check if there is an active download with any meaningful progress</summary>
        bool HasActiveDownload { get; }
    }
}
