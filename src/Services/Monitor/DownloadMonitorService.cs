using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using GameLauncher.Models;
using GameLauncherCore;
using GameLauncherCore.DownloadMonitor.Interfaces;
using GameLauncherCore.DownloadMonitor.Models;
using GameLauncherCore.DownloadMonitor.Services;
using System.Collections.Generic;
namespace GameLauncher.Services.Monitor
{
    using App = global::GameLauncher.App;
    /// <summary>
    /// Service for managing downloads with real-time progress monitoring.
    ///
    /// All consumer-facing events are marshalled onto the Avalonia UI thread so
    /// subscribers may directly update view-model properties without needing to
    /// manually invoke the dispatcher.
    /// </summary>
    public class DownloadMonitorService
    {
        private readonly DownloadManager _downloadManager;
        private readonly IMirrorTelemetrySink _telemetrySink;
        private CancellationTokenSource? _cts;
        public event EventHandler<DownloadProgressEventArgs>? ProgressChanged;
        public event EventHandler<DownloadStage>? StageChanged;
        public event EventHandler<FileProgress>? CurrentDownloadFileChanged;
        public event EventHandler<FileProgress>? CurrentProcessingFileChanged;
        public event EventHandler<DownloadSession>? DownloadCompleted;
        public event EventHandler<Exception>? DownloadFailed;
        public event EventHandler<FilesCountEventArgs>? FilesAnalyzedCountChanged;
        public event EventHandler<FilesCountEventArgs>? FilesDownloadedCountChanged;
        public event EventHandler<FilesCountEventArgs>? FilesProcessedCountChanged;

        public DownloadMonitorService()
        {
            // Telemetry sink — fan-out to Sentry breadcrumbs and the backend
            // HTTP endpoint. The HTTP sink batches and ships events in the background.
            _telemetrySink = new CompositeMirrorTelemetrySink(
                new SentryMirrorTelemetrySink(), new HttpMirrorTelemetrySink());

            _downloadManager = new DownloadManager(LogMessage, 4, _telemetrySink);
            SubscribeToEvents();
        }

        private void SubscribeToEvents()
        {
            _downloadManager.ProgressChanged += OnDownloadManagerProgressChanged;
            _downloadManager.StageChanged += OnDownloadManagerStageChanged;
            _downloadManager.CurrentDownloadFileChanged += OnDownloadManagerCurrentDownloadFileChanged;
            _downloadManager.CurrentProcessingFileChanged += OnDownloadManagerCurrentProcessingFileChanged;

            // Event handlers for file count changes
            _downloadManager.FilesAnalyzedCountChanged += OnDownloadManagerFilesAnalyzedCountChanged;
            _downloadManager.FilesDownloadedCountChanged += OnDownloadManagerFilesDownloadedCountChanged;
            _downloadManager.FilesProcessedCountChanged += OnDownloadManagerFilesProcessedCountChanged;

            _downloadManager.DownloadCompleted += OnDownloadManagerCompleted;
            _downloadManager.DownloadFailed += OnDownloadManagerFailed;
        }

        /// <summary>
        /// Starts a download and verification process using a pre-parsed VersionInfo object
        /// </summary>
        /// <param name="gameId">The game ID (numeric)</param>
        /// <param name="gameName">The game name</param>
        /// <param name="installDirectory">The installation directory</param>
        /// <param name="versionInfo">The parsed VersionInfo object</param>
        /// <param name="environmentId">Optional environment ID for cache segmentation (e.g., "live", "pudding", "um")</param>
        /// <returns>The download session</returns>
        public async Task<DownloadSession> StartDownloadFromVersionInfoAsync(
            string gameId,
            string gameName,
            string installDirectory,
            VersionInfo versionInfo,
            string? environmentId = null)
        {
            // Cancel any existing download
            await CancelDownloadAsync();

            // Created after CancelDownloadAsync, which cancels, disposes and nulls whatever _cts
            // holds. Creating it first would cancel the token this session is about to use.
            _cts = new CancellationTokenSource();

            // Cache VersionInfo locally for next launch (offline support)
            CacheVersionInfo(gameId, environmentId, versionInfo);

            // Get checkpoint file path
            string checkpointPath = GetChecksumCachePath(gameId, environmentId);

            // Start download
            DownloadSession result = await _downloadManager.StartDownloadFromVersionInfoAsync(
                gameId,
                gameName,
                installDirectory,
                versionInfo,
                checkpointPath,
                _cts.Token);

            return result;
        }

        /// <summary>
        /// Starts a download from a single VersionInfo.info URL.
        /// </summary>
        /// <param name="gameId">The game ID (numeric)</param>
        /// <param name="gameName">The game name</param>
        /// <param name="installDirectory">The installation directory</param>
        /// <param name="versionInfoUrl">The VersionInfo.info URL</param>
        /// <param name="environmentId">Optional environment ID for cache segmentation (e.g., "live", "pudding", "um")</param>
        /// <returns>The download session</returns>
        /// <exception cref="Exception">Thrown when the URL fails</exception>
        public Task<DownloadSession> StartDownloadFromVersionInfoUrlAsync(
            string gameId,
            string gameName,
            string installDirectory,
            string versionInfoUrl,
            string? environmentId = null)
            => StartDownloadFromVersionInfoUrlsAsync(gameId, gameName, installDirectory,
                new[] { versionInfoUrl }, environmentId);

        /// <summary>
        /// Tries each URL in order and uses the first that returns non-empty, valid content.
        /// </summary>
        public async Task<DownloadSession> StartDownloadFromVersionInfoUrlsAsync(
            string gameId,
            string gameName,
            string installDirectory,
            IReadOnlyList<string> versionInfoUrls,
            string? environmentId = null)
        {
            // A missing or empty list is rejected before anything is cancelled, so a bad call
            // leaves a running download untouched.
            if (versionInfoUrls == null || versionInfoUrls.Count == 0)
                throw new ArgumentException("At least one VersionInfo URL is required.", nameof(versionInfoUrls));

            // The previous session is stopped before any URL is fetched, so it stays cancelled
            // even if every candidate then fails.
            await CancelDownloadAsync();
            _cts = new CancellationTokenSource();
            CancellationToken token = _cts.Token;

            // Null covers two cases: every candidate failed, or a failure ended the chain early.
            // Both reach the same exception below.
            VersionInfo? versionInfo = await DownloadVersionInfoAsync(versionInfoUrls);
            if (versionInfo == null)
            {
                throw new Exception(
                    $"Failed to download or parse VersionInfo from any of {versionInfoUrls.Count} candidate URL(s)");
            }

            // Multi-CDN: every further URL in the chain becomes an additional
            // fallback base for file entries whose primary mirror fails.
            ApplyMirrorBaseUrls(versionInfo, versionInfoUrls);

            CacheVersionInfo(gameId, environmentId, versionInfo);
            // The checkpoint file sits in the same per-game, per-environment folder as the cached
            // VersionInfo.info.
            string checkpointPath = GetChecksumCachePath(gameId, environmentId);
            return await _downloadManager.StartDownloadFromVersionInfoAsync(
                gameId,
                gameName,
                installDirectory,
                versionInfo,
                checkpointPath,
                token);
        }

        /// <summary>
        /// Walks <paramref name="candidateUrls"/> in order, returning the first
        /// VersionInfo that downloads cleanly and produces a non-null result.
        /// A blank body, an unparsable result, a parse error or a failure the
        /// classifier deems eligible for fallback advances to the next candidate;
        /// any other failure aborts the chain.
        /// </summary>
        private async Task<VersionInfo?> DownloadVersionInfoAsync(IReadOnlyList<string> candidateUrls)
        {
            // attempts counts every URL tried, including empty or unparsable ones, and totalSw
            // spans the whole chain. If the third URL wins, attemptsBefore is 2 and the total
            // latency includes both failed tries.
            IMirrorTelemetrySink sink = _telemetrySink;
            var totalSw = System.Diagnostics.Stopwatch.StartNew();
            int attempts = 0;

            foreach (var url in candidateUrls)
            {
                attempts++;
                var sw = System.Diagnostics.Stopwatch.StartNew();
                try
                {
                    using var client = new HttpClient();
                    client.Timeout = TimeSpan.FromSeconds(30);
                    string manifestXml = await client.GetStringAsync(url);
                    sw.Stop();

                    // GetStringAsync gives an empty string, not null, for an empty body. It is
                    // recorded as "empty" and the next URL is tried.
                    if (string.IsNullOrEmpty(manifestXml))
                    {
                        sink.TrackAttempt("versioninfo", url, "empty", sw.ElapsedMilliseconds);
                        // Continue to the next candidate.
                        continue;
                    }

                    // "success" is recorded once the body arrives, before parsing. An unparsable
                    // body therefore shows as a successful attempt with no matching TrackUsed.
                    sink.TrackAttempt("versioninfo", url, "success", sw.ElapsedMilliseconds);
                    VersionInfo? parsed = PatchUtils.DeserializeXMLToVersionInfo(manifestXml);
                    if (parsed != null)
                    {
                        // bytesDownloaded is 0 here. The HTTP sink sends that as null because it
                        // keeps only positive values, while the Sentry breadcrumb records "0".
                        sink.TrackUsed("versioninfo", url, attemptsBefore: attempts - 1,
                            totalLatencyMs: totalSw.ElapsedMilliseconds, bytesDownloaded: 0);
                        return parsed;
                    }
                    // A null parse result moves on without a further telemetry event.
                    continue;
                }
                catch (Exception ex)
                {
                    sw.Stop();
                    var outcome = MirrorEligibilityClassifier.Classify(ex, CancellationToken.None);
                    // The lower-cased outcome name becomes the telemetry outcome. The HTTP sink
                    // cuts it to 32 characters.
                    sink.TrackAttempt("versioninfo", url, outcome.ToString().ToLowerInvariant(),
                        sw.ElapsedMilliseconds);

                    Console.WriteLine(
                        $"[DownloadVersionInfoAsync] Error downloading from {url}: [{outcome}] {ex.GetType().Name}: {ex.Message}");

                    // Only fallback-eligible failures and parse exceptions fall through
                    // to the next URL; anything else aborts the whole chain.
                    if (outcome != MirrorAttemptOutcome.Eligible
                        && !(ex is System.Xml.XmlException)
                        && !(ex is InvalidOperationException))
                        return null;
                }
            }

            // Reached only when every candidate was empty, unparsable or failed with a continuing
            // error.
            return null;
        }

        /// <summary>
        /// Populates <see cref="VersionInfo.MirrorBaseDownloadURLs"/> from
        /// the alternative URLs the patcher knows about for this launch.
        /// Each URL is <c>{baseDownloadURL}/VersionInfo.xml</c>; we strip
        /// the trailing filename and keep only the base. Distinct values only.
        /// </summary>
        private static void ApplyMirrorBaseUrls(
            VersionInfo versionInfo,
            IReadOnlyList<string> candidateUrls)
        {
            // The list is cleared first, so bases never pile up if the same VersionInfo is passed
            // again. With one URL the list ends up empty, not null.
            versionInfo.MirrorBaseDownloadURLs ??= new List<string>();
            versionInfo.MirrorBaseDownloadURLs.Clear();

            if (candidateUrls.Count <= 1)
            {
                Console.WriteLine(
                    $"[ApplyMirrorBaseUrls] Skipped — only {candidateUrls.Count} candidate URL(s), no mirrors to inject.");
                return;
            }

            // The first URL is the primary. Every following URL
            // becomes a mirror, stripped of its filename to give the
            // base-URL form the DownloadManager expects.
            for (int i = 1; i < candidateUrls.Count; i++)
            {
                string raw = candidateUrls[i];
                int lastSlash = raw.LastIndexOf('/');
                // Entries with no slash, or with a slash only at index 0, are skipped.
                if (lastSlash <= 0) continue;
                // The trailing slash is kept: "a/b/VersionInfo.info" becomes "a/b/". Contains
                // compares ordinally, so bases that differ only in case are both kept.
                string baseUrl = raw.Substring(0, lastSlash + 1);
                if (!string.IsNullOrEmpty(baseUrl) && !versionInfo.MirrorBaseDownloadURLs.Contains(baseUrl))
                    versionInfo.MirrorBaseDownloadURLs.Add(baseUrl);
            }

            Console.WriteLine(
                $"[ApplyMirrorBaseUrls] Injected {versionInfo.MirrorBaseDownloadURLs.Count} mirror(s) " +
                $"from {candidateUrls.Count} candidate URL(s).");
            for (int i = 0; i < versionInfo.MirrorBaseDownloadURLs.Count; i++)
                Console.WriteLine($"[ApplyMirrorBaseUrls]   Mirror[{i}]: {versionInfo.MirrorBaseDownloadURLs[i]}");
        }

        /// <summary>
        /// Pauses the current download
        /// </summary>
        public async Task PauseDownloadAsync()
        {
            // The state is logged before delegating, so pause and resume requests can be matched
            // to the manager's state in the file log.
            App.LogErrorToFile("[DownloadMonitorService] PauseDownloadAsync() called");
            App.LogErrorToFile($"[DownloadMonitorService] IsDownloadActive: {IsDownloadActive()}");
            App.LogErrorToFile($"[DownloadMonitorService] IsPaused: {IsPaused()}");
            await _downloadManager.PauseAsync();
            App.LogErrorToFile("[DownloadMonitorService] PauseAsync() completed");
        }

        /// <summary>
        /// Resumes the last paused download
        /// </summary>
        public async Task ResumeDownloadAsync()
        {
            App.LogErrorToFile("[DownloadMonitorService] ResumeDownloadAsync() called");
            App.LogErrorToFile($"[DownloadMonitorService] IsDownloadActive: {IsDownloadActive()}");
            App.LogErrorToFile($"[DownloadMonitorService] IsPaused: {IsPaused()}");
            await _downloadManager.ResumeAsync();
            App.LogErrorToFile("[DownloadMonitorService] ResumeAsync() completed");
        }

        /// <summary>
        /// Cancels the current download
        /// </summary>
        public async Task CancelDownloadAsync()
        {
            // The IsCancellationRequested check avoids a second Cancel on a source that is already
            // cancelled. With no session, _cts is null and only the manager's cancel runs.
            if (_cts != null && !_cts.IsCancellationRequested)
            {
                _cts.Cancel();
            }

            await _downloadManager.CancelAsync();
            // Disposed only after the manager's cancel completes, so the token it was given stays
            // valid while it stops. Nulling the field makes a repeated call skip straight to the
            // manager.
            _cts?.Dispose();
            _cts = null;
        }

        /// <summary>
        /// Gets the current progress information
        /// </summary>
        public DownloadMonitorProgress GetCurrentProgress()
        {
            return _downloadManager.GetProgress();
        }

        /// <summary>
        /// Checks if a download is currently active
        /// </summary>
        public bool IsDownloadActive()
        {
            return _downloadManager.IsDownloadActive;
        }

        /// <summary>
        /// Checks if the current download is paused
        /// </summary>
        public bool IsPaused()
        {
            return _downloadManager.IsPaused;
        }

        /// <summary>
        /// Disposes the service and cleans up resources
        /// </summary>
        public void Dispose()
        {
            // Whether the sink is disposed depends on the composite implementing IDisposable. For
            // the HTTP sink, disposing sends what is still buffered, waiting at most 3 s.
            _cts?.Dispose();
            (_telemetrySink as IDisposable)?.Dispose();
        }

        // Event handlers — all post to the Avalonia UI thread so subscribers may
        // freely update view-model properties without extra marshalling.

        private void OnDownloadManagerProgressChanged(object? sender, DownloadMonitorProgress progress)
        {
            // Post queues the work rather than waiting, so the manager's thread never blocks on
            // the UI. The progress object is read when the UI thread runs the closure.
            Dispatcher.UIThread.Post(() =>
            {
                var eventArgs = new DownloadProgressEventArgs
                {
                    OverallProgress = progress.OverallProgressPercentage,
                    DownloadProgress = progress.DownloadProgressPercentage,
                    ProcessingProgress = progress.ProcessingProgressPercentage,
                    DownloadSpeed = progress.DownloadSpeed,
                    ElapsedTime = progress.ElapsedTime,
                    EstimatedTimeRemaining = progress.EstimatedTimeRemaining,
                    DownloadedBytes = progress.BytesDownloaded,
                    TotalDownloadBytes = progress.TotalBytesToDownload,
                    ProcessedBytes = progress.BytesProcessed,
                    TotalProcessBytes = progress.TotalBytesToProcess,
                    FilesAnalyzed = progress.FilesAnalyzed,
                    TotalFilesToAnalyze = progress.TotalFilesToAnalyze,
                    CurrentStage = progress.CurrentStage,
                    StatusMessage = progress.StatusMessage
                };
                ProgressChanged?.Invoke(this, eventArgs);
            });
        }

        /// <summary>
        /// Every handler posts at the same default priority, so subscribers receive events in the
        /// order the manager raised them.
        /// </summary>
        private void OnDownloadManagerStageChanged(object? sender, DownloadStage stage)
        {
            Dispatcher.UIThread.Post(() => StageChanged?.Invoke(this, stage));
        }

        private void OnDownloadManagerCurrentDownloadFileChanged(object? sender, FileProgress fileProgress)
        {
            Dispatcher.UIThread.Post(() => CurrentDownloadFileChanged?.Invoke(this, fileProgress));
        }

        private void OnDownloadManagerCurrentProcessingFileChanged(object? sender, FileProgress fileProgress)
        {
            Dispatcher.UIThread.Post(() => CurrentProcessingFileChanged?.Invoke(this, fileProgress));
        }

        /// <summary>
        /// The (current, total) tuple is repackaged as an EventArgs type for subscribers.
        /// </summary>
        private void OnDownloadManagerFilesAnalyzedCountChanged(object? sender, (int current, int total) counts)
        {
            Dispatcher.UIThread.Post(() => FilesAnalyzedCountChanged?.Invoke(this,
                new FilesCountEventArgs { CurrentCount = counts.current, TotalCount = counts.total }));
        }

        private void OnDownloadManagerFilesDownloadedCountChanged(object? sender, (int current, int total) counts)
        {
            Dispatcher.UIThread.Post(() => FilesDownloadedCountChanged?.Invoke(this,
                new FilesCountEventArgs { CurrentCount = counts.current, TotalCount = counts.total }));
        }

        private void OnDownloadManagerFilesProcessedCountChanged(object? sender, (int current, int total) counts)
        {
            Dispatcher.UIThread.Post(() => FilesProcessedCountChanged?.Invoke(this,
                new FilesCountEventArgs { CurrentCount = counts.current, TotalCount = counts.total }));
        }

        private void OnDownloadManagerCompleted(object? sender, DownloadSession session)
        {
            Dispatcher.UIThread.Post(() => DownloadCompleted?.Invoke(this, session));
        }

        private void OnDownloadManagerFailed(object? sender, Exception exception)
        {
            Dispatcher.UIThread.Post(() => DownloadFailed?.Invoke(this, exception));
        }

        /// <summary>
        /// Logs a message using the centralized logging system
        /// </summary>
        private void LogMessage(string message)
        {
            // Use the centralized logging system from App
            App.LogErrorToFile(message);
        }

        /// <summary>
        /// Caches VersionInfo locally for offline support on next launch.
        /// </summary>
        private static void CacheVersionInfo(string gameId, string? environmentId, VersionInfo versionInfo)
        {
            // Any caching failure is swallowed and logged; the download goes on without an offline
            // copy.
            try
            {
                string cachePath = GetVersionInfoCachePath(gameId, environmentId);
                PatchUtils.SerializeVersionInfoToXML(versionInfo, cachePath);
                App.LogErrorToFile(
                    $"[DownloadMonitorService] Cached VersionInfo.info for game {gameId} env {environmentId}: Version={versionInfo.Version}");
            }
            catch (Exception ex)
            {
                App.LogErrorToFile(
                    $"[DownloadMonitorService] Warning: Could not cache VersionInfo.info for game {gameId}: {ex.Message}");
                // Non-fatal: game can still be verified, just slower first time
            }
        }

        /// <summary>
        /// Gets the cache path for VersionInfo.info for a given game
        /// </summary>
        public static string GetVersionInfoCachePath(string gameId, string? environmentId = null)
        {
            // A null or empty environment both map to the game folder itself. Layout:
            // cache/Apps/gameId[/environmentId]/VersionInfo.info. The folder is created even when
            // the path is only wanted for reading.
            string cacheDir = string.IsNullOrEmpty(environmentId)
                ? Path.Combine(Utility.GetAppDataCacheDirectory(), "Apps", gameId)
                : Path.Combine(Utility.GetAppDataCacheDirectory(), "Apps", gameId, environmentId);
            Directory.CreateDirectory(cacheDir);
            return Path.Combine(cacheDir, "VersionInfo.info");
        }

        private static string GetChecksumCachePath(string gameId, string? environmentId = null)
        {
            // Same folder rule as GetVersionInfoCachePath, so checksums.json sits next to
            // VersionInfo.info.
            string cacheDir = string.IsNullOrEmpty(environmentId)
                ? Path.Combine(Utility.GetAppDataCacheDirectory(), "Apps", gameId)
                : Path.Combine(Utility.GetAppDataCacheDirectory(), "Apps", gameId, environmentId);
            Directory.CreateDirectory(cacheDir);
            return Path.Combine(cacheDir, "checksums.json");
        }
    }

    /// <summary>
    /// Event arguments for download progress changes
    /// </summary>
    public class DownloadProgressEventArgs : EventArgs
    {
        public double OverallProgress { get; set; }
        public double DownloadProgress { get; set; }
        public double ProcessingProgress { get; set; }
        public double DownloadSpeed { get; set; }
        public TimeSpan ElapsedTime { get; set; }
        public TimeSpan EstimatedTimeRemaining { get; set; }
        public long DownloadedBytes { get; set; }
        public long TotalDownloadBytes { get; set; }
        public long ProcessedBytes { get; set; }
        public long TotalProcessBytes { get; set; }
        public int FilesAnalyzed { get; set; }
        public int TotalFilesToAnalyze { get; set; }
        public DownloadStage CurrentStage { get; set; }
        public string StatusMessage { get; set; } = string.Empty;
    }

    /// <summary>
    /// Event arguments for file count changes
    /// </summary>
    public class FilesCountEventArgs : EventArgs
    {
        public int CurrentCount { get; set; }
        public int TotalCount { get; set; }
    }
}
