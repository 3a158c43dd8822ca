/*
 * Shares the state of one download with any number of subscribers through Rx BehaviorSubjects, so
 * a subscriber that joins late immediately receives the latest value. UpdateProgress is the main
 * entry point: it publishes the raw progress and its stage, a weighted combined percentage, and
 * the active flag derived from OverallProgress whenever that flag flips. File counts and the
 * active flag can also be pushed separately, and Reset returns every stream to its starting value.
 * Once disposed, every update method silently does nothing.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GameLauncherCore.DownloadMonitor.Models;
using GameLauncher.Services.Monitor;
using Microsoft.Extensions.Logging;

namespace GameLauncher.Services.Download;

/// <summary>
/// Shared download progress service implementation
/// </summary>
public class DownloadProgressService : IDownloadProgressService, IDisposable
{
    private readonly ILogger<DownloadProgressService> _logger;
    /// <summary>
    /// Nullable so Reset can clear it; the public ProgressUpdates stream filters the nulls out.
    /// </summary>
    private readonly BehaviorSubject<DownloadProgressEventArgs?> _progressSubject;
    private readonly BehaviorSubject<FilesCountEventArgs?> _filesDownloadedSubject;
    private readonly BehaviorSubject<FilesCountEventArgs?> _filesProcessedSubject;
    private readonly BehaviorSubject<bool> _isActiveSubject;
    private readonly BehaviorSubject<DownloadStage> _stageSubject;
    private readonly BehaviorSubject<double> _combinedProgressSubject;
    /// <summary>
    /// Set only by Dispose; every mutating method checks it first so no OnNext reaches a disposed
    /// subject.
    /// </summary>
    private bool _disposed;

    public IObservable<DownloadProgressEventArgs> ProgressUpdates { get; }
    public IObservable<FilesCountEventArgs> FilesDownloadedUpdates { get; }
    public IObservable<FilesCountEventArgs> FilesProcessedUpdates { get; }
    public IObservable<bool> IsDownloadActive { get; }
    public IObservable<DownloadStage> CurrentStage { get; }
    public IObservable<double> CombinedProgress { get; }

    /// <summary>
    /// Reads the subject's current value synchronously, without subscribing.
    /// </summary>
    public bool HasActiveDownload => _isActiveSubject.Value;

    public DownloadProgressService(ILogger<DownloadProgressService> logger)
    {
        _logger = logger;

        _progressSubject = new BehaviorSubject<DownloadProgressEventArgs?>(null);
        _filesDownloadedSubject = new BehaviorSubject<FilesCountEventArgs?>(null);
        _filesProcessedSubject = new BehaviorSubject<FilesCountEventArgs?>(null);
        _isActiveSubject = new BehaviorSubject<bool>(false);
        _stageSubject = new BehaviorSubject<DownloadStage>(DownloadStage.Queued);
        _combinedProgressSubject = new BehaviorSubject<double>(0);

        // Nulls from construction and from Reset are never delivered, so after a Reset a new
        // subscriber receives nothing until the next real update.
        ProgressUpdates = _progressSubject.Where(p => p != null).Select(p => p!);
        FilesDownloadedUpdates = _filesDownloadedSubject.Where(f => f != null).Select(f => f!);
        FilesProcessedUpdates = _filesProcessedSubject.Where(f => f != null).Select(f => f!);
        // DistinctUntilChanged drops repeats, so calling SetActive(true) twice in a row notifies
        // subscribers only once.
        IsDownloadActive = _isActiveSubject.DistinctUntilChanged();
        CurrentStage = _stageSubject.DistinctUntilChanged();
        CombinedProgress = _combinedProgressSubject.DistinctUntilChanged();

        _logger.LogInformation("DownloadProgressService initialized");
    }

    public void UpdateProgress(DownloadProgressEventArgs progress)
    {
        if (_disposed) return;

        _progressSubject.OnNext(progress);
        _stageSubject.OnNext(progress.CurrentStage);
        
        // Calculate combined progress: 70% network, 30% processing
        var combined = (progress.DownloadProgress * 0.7) + (progress.ProcessingProgress * 0.3);
        _combinedProgressSubject.OnNext(combined);
        
        // Update active status
        var isActive = progress.OverallProgress < 100;
        // Pushes only when the value flips, so the raw subject is not fed the same flag on every
        // tick.
        if (_isActiveSubject.Value != isActive)
        {
            _isActiveSubject.OnNext(isActive);
        }
    }

    public void UpdateFilesDownloaded(FilesCountEventArgs filesCount)
    {
        if (_disposed) return;
        _filesDownloadedSubject.OnNext(filesCount);
    }

    public void UpdateFilesProcessed(FilesCountEventArgs filesCount)
    {
        if (_disposed) return;
        _filesProcessedSubject.OnNext(filesCount);
    }

    public void SetActive(bool isActive)
    {
        if (_disposed) return;
        // No change check here; the DistinctUntilChanged on IsDownloadActive filters repeats for
        // subscribers.
        _isActiveSubject.OnNext(isActive);
    }

    public void Reset()
    {
        if (_disposed) return;

        GameLauncher.App.LogErrorToFile("[DownloadProgressService.Reset] Resetting all progress - setting IsActive to FALSE");
        // After this, GetCurrentProgress returns null while ProgressUpdates subscribers see
        // nothing.
        _progressSubject.OnNext(null);
        _filesDownloadedSubject.OnNext(null);
        _filesProcessedSubject.OnNext(null);
        _isActiveSubject.OnNext(false);
        _stageSubject.OnNext(DownloadStage.Queued);
        _combinedProgressSubject.OnNext(0);
        GameLauncher.App.LogErrorToFile("[DownloadProgressService.Reset] Reset complete");
    }

    public DownloadProgressEventArgs? GetCurrentProgress() => _progressSubject.Value;

    public void Dispose()
    {
        // Repeated calls are ignored, so each subject is disposed only once.
        if (_disposed) return;

        _disposed = true;
        _progressSubject?.Dispose();
        _filesDownloadedSubject?.Dispose();
        _filesProcessedSubject?.Dispose();
        _isActiveSubject?.Dispose();
        _stageSubject?.Dispose();
        _combinedProgressSubject?.Dispose();
        
        _logger.LogInformation("DownloadProgressService disposed");
    }
}
