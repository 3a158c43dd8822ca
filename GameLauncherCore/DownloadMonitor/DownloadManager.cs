/*
 * Synchronises an install folder with a build's file list in two parallel passes: one finds
 * missing or changed files, the other fetches each from the base URL or a mirror into a .part
 * file, checks size and XxHash64, and renames it into place. Session state, the progress snapshot
 * and the pause gate share one lock and are reset on each start. Pause cancels transfers in flight
 * through a separate token and holds workers at a gate until resume, while a JSON checkpoint and
 * surviving .part files let later work be skipped. The version stamp is written only after every
 * file is in place.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using GameLauncherCore.DownloadMonitor.Interfaces;
using GameLauncherCore.DownloadMonitor.Models;

namespace GameLauncherCore.DownloadMonitor.Services;

/// <summary>
/// Brings a folder in line with a build: hashes the local files, fetches only the missing or
/// different ones (base URL first, then the mirrors), verifies each, then stamps the version.
/// Partial files (*.part) and a checksum checkpoint let an interrupted session pick up where it stopped.
/// </summary>
public sealed class DownloadManager
{
    private const string ResourceType = "file";
    /// <summary>
    /// A single read that yields nothing for this long is cancelled; the classifier treats that as
    /// a timeout and the next source is tried.
    /// </summary>
    private static readonly TimeSpan StallTimeout = TimeSpan.FromSeconds(30);
    /// <summary>
    /// One client for all workers and sessions, with no overall timeout so large files are not cut
    /// off; stalled reads are caught by StallTimeout instead.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = Timeout.InfiniteTimeSpan };

    private readonly Action<string> _log;
    private readonly int _workers;
    private readonly IMirrorTelemetrySink? _sink;
    /// <summary>
    /// Guards session fields, the pause gate and token, _progress and the throttle slot; byte
    /// counters are changed with Interlocked outside it.
    /// </summary>
    private readonly object _lock = new();
    private readonly Stopwatch _clock = new();

    private CancellationTokenSource? _cts;
    private Task? _running;
    private bool _paused;
    /// <summary>
    /// Starts completed so workers pass straight through until a pause swaps in an uncompleted
    /// gate.
    /// </summary>
    private TaskCompletionSource _resumeGate = NewGate(completed: true);
    private CancellationTokenSource _pauseCts = new();
    private DownloadMonitorProgress _progress = new();
    /// <summary>
    /// _downloaded counts bytes held for pending files, including resumed .part data, and drops
    /// when an attempt is undone; _processed adds each finished file's size; _transferred counts
    /// only network bytes and feeds the speed.
    /// </summary>
    private long _downloaded, _processed, _transferred;
    /// <summary>
    /// Times on _clock: last published report, last speed sample, and the next free slot of the
    /// shared bandwidth budget.
    /// </summary>
    private TimeSpan _lastReport, _speedAt, _throttleNext;
    private long _speedBytes;
    private double _speed;

    public event EventHandler<DownloadMonitorProgress>? ProgressChanged;
    public event EventHandler<DownloadStage>? StageChanged;
    public event EventHandler<FileProgress>? CurrentDownloadFileChanged;
    public event EventHandler<FileProgress>? CurrentProcessingFileChanged;
    public event EventHandler<(int current, int total)>? FilesAnalyzedCountChanged;
    public event EventHandler<(int current, int total)>? FilesDownloadedCountChanged;
    public event EventHandler<(int current, int total)>? FilesProcessedCountChanged;
    public event EventHandler<DownloadSession>? DownloadCompleted;
    public event EventHandler<Exception>? DownloadFailed;

    public DownloadManager(Action<string> log, int workers = 4, IMirrorTelemetrySink? telemetrySink = null)
    {
        // A null log becomes a no-op, and a worker count below 1, such as 0, is raised to 1.
        _log = log ?? (_ => { });
        _workers = Math.Max(1, workers);
        _sink = telemetrySink;
    }

    public bool IsDownloadActive { get { lock (_lock) return _running != null; } }

    public bool IsPaused { get { lock (_lock) return _paused; } }

    /// <summary>
    /// A copy, so the caller never sees later updates made under the lock.
    /// </summary>
    public DownloadMonitorProgress GetProgress() { lock (_lock) return _progress.Copy(); }

    /// <summary>
    /// Runs one session to its end. Any running session is cancelled first. Throws
    /// OperationCanceledException when cancelled, and the failure (after DownloadFailed) otherwise.
    /// </summary>
    public async Task<DownloadSession> StartDownloadFromVersionInfoAsync(string gameId, string gameName,
        string installDirectory, VersionInfo versionInfo, string checkpointPath, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(versionInfo);
        // Waits for any earlier session to stop before its fields are reset below.
        await CancelAsync();
        var session = new DownloadSession { GameId = gameId, GameName = gameName, InstallDirectory = installDirectory, VersionInfo = versionInfo };
        // Linked so both the caller's token and CancelAsync can cancel this session.
        var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        Task run;
        lock (_lock)
        {
            _cts = cts;
            _paused = false;
            _resumeGate = NewGate(completed: true);
            _pauseCts = new CancellationTokenSource();
            _progress = new DownloadMonitorProgress { CurrentStage = DownloadStage.Queued };
            _downloaded = _processed = _transferred = _speedBytes = 0;
            _speed = 0;
            _lastReport = _speedAt = _throttleNext = TimeSpan.Zero;
            _clock.Restart();
            // Assigned under the lock so IsDownloadActive and CancelAsync see the task as soon as
            // it exists; Task.Run keeps hashing and transfers off the caller's context.
            run = _running = Task.Run(() => RunAsync(session, checkpointPath, cts.Token));
        }
        try
        {
            await run;
            _log($"[DownloadManager] {gameName}: up to date with {versionInfo.Version} ({session.FilesDownloaded} file(s) fetched)");
            DownloadCompleted?.Invoke(this, session);
            return session;
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested)
        {
            // Only a cancel of this session's own source lands here; any other
            // OperationCanceledException takes the failure path below.
            _log($"[DownloadManager] {gameName}: download cancelled");
            throw;
        }
        catch (Exception ex)
        {
            _log($"[DownloadManager] {gameName}: download failed: {ex.Message}");
            DownloadFailed?.Invoke(this, ex);
            throw;
        }
        finally
        {
            lock (_lock)
            {
                // Cleared only if no newer session has replaced this one's source; completing the
                // gate releases any worker still waiting after a pause.
                if (_cts == cts) { _cts = null; _running = null; _paused = false; _resumeGate.TrySetResult(); }
                cts.Dispose();
            }
        }
    }

    /// <summary>Stops the transfers in flight, keeping what arrived; ResumeAsync carries on from there.</summary>
    public Task PauseAsync()
    {
        lock (_lock)
        {
            if (_running == null || _paused) return Task.CompletedTask;
            _paused = true;
            _resumeGate = NewGate(completed: false);
            // Cancels the pause token linked into every transfer in flight; FetchFromSourcesAsync
            // then waits on the new gate.
            _pauseCts.Cancel();
            _progress.StatusMessage = "Paused";
        }
        // Forced so the paused status and zero speed are published at once.
        Report(force: true);
        return Task.CompletedTask;
    }

    public Task ResumeAsync()
    {
        lock (_lock)
        {
            if (!_paused) return Task.CompletedTask;
            _paused = false;
            // A fresh token is created before the gate opens, so woken workers read an uncancelled
            // pair.
            _pauseCts = new CancellationTokenSource();
            _resumeGate.TrySetResult();
        }
        return Task.CompletedTask;
    }

    /// <summary>Cancels the running session and waits until it has stopped.</summary>
    public async Task CancelAsync()
    {
        Task? running;
        lock (_lock)
        {
            running = _running;
            // Cancelling under the lock pairs with the finally of
            // StartDownloadFromVersionInfoAsync, which clears and disposes the source under the
            // same lock.
            _cts?.Cancel();
        }
        if (running != null)
        {
            try { await running; } catch { /* the session's own caller sees the outcome */ }
        }
    }

    private async Task RunAsync(DownloadSession session, string checkpointPath, CancellationToken ct)
    {
        var info = session.VersionInfo!;
        string dir = Path.GetFullPath(session.InstallDirectory);
        Directory.CreateDirectory(dir);
        var files = info.Files ?? new List<VersionItem>();
        var checkpoint = Checkpoint.Load(checkpointPath);
        // Both passes share this limit and token; the pause token is read only inside
        // FetchFromSourcesAsync, so analysis keeps hashing while paused.
        var options = new ParallelOptions { MaxDegreeOfParallelism = _workers, CancellationToken = ct };
        try
        {
            SetStage(DownloadStage.Initialization, "Preparing...");
            SetStage(DownloadStage.VerifyingFileHash, "Analyzing files...", p => p.TotalFilesToAnalyze = files.Count);
            var todo = new ConcurrentBag<VersionItem>();
            int analyzed = 0;
            await Parallel.ForEachAsync(files, options, async (file, t) =>
            {
                // Events in both passes are raised from worker threads, possibly several at once.
                CurrentProcessingFileChanged?.Invoke(this, new FileProgress(file.Path, 0, file.Size));
                // LocalPath also creates the file's folder, and throws for a path leaving the
                // install folder, which fails the session.
                if (!await IsUpToDateAsync(LocalPath(dir, file.Path), file, checkpoint, t)) todo.Add(file);
                int n = Interlocked.Increment(ref analyzed);
                lock (_lock) _progress.FilesAnalyzed = n;
                FilesAnalyzedCountChanged?.Invoke(this, (n, files.Count));
                Report();
            });
            // Forced so hashes learned during analysis survive even if the download pass is
            // interrupted.
            checkpoint.Save(checkpointPath, force: true);

            // Download and processing totals are both the summed sizes of files still to fetch,
            // e.g. files of 10, 20 and 30 MB give 60 MB.
            long total = todo.Sum(f => f.Size);
            int count = todo.Count, downloaded = 0;
            SetStage(DownloadStage.Downloading, "Downloading files...", p => { p.TotalBytesToDownload = total; p.TotalBytesToProcess = total; });
            await Parallel.ForEachAsync(todo.OrderBy(f => f.Path, StringComparer.Ordinal), options, async (file, t) =>
            {
                string target = LocalPath(dir, file.Path);
                CurrentDownloadFileChanged?.Invoke(this, new FileProgress(file.Path, 0, file.Size));
                await FetchFromSourcesAsync(info, file, target, t);
                int n = Interlocked.Increment(ref downloaded);
                FilesDownloadedCountChanged?.Invoke(this, (n, count));
                // Processing advances by whole files, only after a file has been verified and
                // moved into place.
                Interlocked.Add(ref _processed, file.Size);
                CurrentProcessingFileChanged?.Invoke(this, new FileProgress(file.Path, file.Size, file.Size));
                FilesProcessedCountChanged?.Invoke(this, (n, count));
                // Recorded with the renamed file's size and write time so the next analysis can
                // skip hashing it; this save is throttled to once every two seconds.
                checkpoint.Record(file, new FileInfo(target));
                checkpoint.Save(checkpointPath, force: false);
                Report();
            });
            session.FilesDownloaded = downloaded;

            SetStage(DownloadStage.Verifying, "Verifying files...");
            // Written only after every file is in place, so an interrupted session never claims
            // the new version.
            PatchUtils.SetVersion(dir, PatchUtils.DefaultVersionHolder, info.Version);
            lock (_lock) _progress.StatusMessage = "Completed";
            Report(force: true, done: true);
        }
        finally
        {
            checkpoint.Save(checkpointPath, force: true);
        }
    }

    /// <summary>True when the local file has the build's size and hash (the checkpoint spares re-hashing unchanged files).</summary>
    private static async Task<bool> IsUpToDateAsync(string path, VersionItem file, Checkpoint checkpoint, CancellationToken ct)
    {
        var fi = new FileInfo(path);
        // Missing or wrongly sized files are rejected without hashing.
        if (!fi.Exists || fi.Length != file.Size) return false;
        if (checkpoint.Matches(file, fi)) return true;
        // A match is recorded so a later analysis can skip hashing the unchanged file.
        bool ok = string.Equals(await PatchUtils.XxHash64Async(path, ct), file.Hash, StringComparison.OrdinalIgnoreCase);
        if (ok) checkpoint.Record(file, fi);
        return ok;
    }

    /// <summary>Tries the base URL then each mirror; a pause aborts the transfer and retries the same source once resumed.</summary>
    private async Task FetchFromSourcesAsync(VersionInfo info, VersionItem file, string target, CancellationToken ct)
    {
        // Base URL first, then mirrors, with blank entries and exact duplicates dropped; with none
        // left the loop is skipped and the IOException below is thrown.
        var bases = new[] { info.BaseDownloadURL }.Concat(info.MirrorBaseDownloadURLs ?? new List<string>())
            .Where(b => !string.IsNullOrWhiteSpace(b)).Distinct().ToList();
        var totalSw = Stopwatch.StartNew();
        Exception? last = null;
        // i advances only on a failure worth retrying elsewhere; a pause repeats the same source.
        for (int i = 0; i < bases.Count;)
        {
            Task gate;
            CancellationToken pauseToken;
            // Read together under the lock, so a worker pairs the current gate with the token a
            // later pause will cancel.
            lock (_lock) { gate = _resumeGate.Task; pauseToken = _pauseCts.Token; }
            // Holds here while paused; session cancellation still ends the wait.
            await gate.WaitAsync(ct);
            string url = FileUrl(bases[i], file.Path);
            var sw = Stopwatch.StartNew();
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, pauseToken);
            try
            {
                long bytes = await FetchAsync(url, file, target + ".part", linked.Token);
                // The target is replaced only after FetchAsync has verified size and hash.
                File.Move(target + ".part", target, overwrite: true);
                _sink?.TrackAttempt(ResourceType, url, "success", sw.ElapsedMilliseconds);
                // i is the number of sources that failed before this one; the total time includes
                // any pause.
                _sink?.TrackUsed(ResourceType, url, i, totalSw.ElapsedMilliseconds, bytes);
                return;
            }
            catch (OperationCanceledException) when (pauseToken.IsCancellationRequested && !ct.IsCancellationRequested)
            {
                // Paused: the .part file keeps what arrived.
            }
            catch (Exception ex)
            {
                // A stall timeout, a 5xx, 404, 408, 410 or 429, a connection failure or a size or
                // hash mismatch move on to the next source; a session cancel or anything else
                // rethrows.
                var outcome = MirrorEligibilityClassifier.Classify(ex, ct);
                _sink?.TrackAttempt(ResourceType, url, outcome.ToString().ToLowerInvariant(), sw.ElapsedMilliseconds);
                if (outcome != MirrorAttemptOutcome.Eligible) throw;
                _log($"[DownloadManager] {file.Path} failed from {url}: {ex.Message}");
                last = ex;
                i++;
            }
        }
        throw new IOException($"'{file.Path}' could not be downloaded from any of {bases.Count} source(s)", last);
    }

    /// <summary>
    /// Downloads <paramref name="url"/> into the .part file, continuing an earlier partial file with a
    /// Range request, and checks size and hash. Returns the bytes transferred.
    /// </summary>
    private async Task<long> FetchAsync(string url, VersionItem file, string part, CancellationToken ct)
    {
        // got counts bytes read in this call and is returned; counted tracks everything this call
        // added to _downloaded so the catch can take it back.
        long got = 0, counted = 0;
        try
        {
            for (int pass = 0; pass < 2; pass++)
            {
                long offset = File.Exists(part) ? new FileInfo(part).Length : 0;
                if (offset > file.Size) { File.Delete(part); offset = 0; }
                // A .part of exactly the right size skips the request and goes straight to
                // verification, returning 0 bytes transferred.
                if (offset == 0 || offset < file.Size)
                {
                    using var request = new HttpRequestMessage(HttpMethod.Get, url);
                    if (offset > 0) request.Headers.Range = new RangeHeaderValue(offset, null);
                    using var response = await Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);
                    response.EnsureSuccessStatusCode();
                    // A 200 answer means the server ignored the Range; with offset 0 the file is
                    // recreated below instead of appended to.
                    if (response.StatusCode != HttpStatusCode.PartialContent) offset = 0; // server sent the whole file
                    // Bytes already on disk count toward progress, since a new session or an
                    // earlier rollback left them out; a 40 MB .part of a 100 MB file starts at 40
                    // MB.
                    AddDownloaded(offset); counted += offset;
                    await using var source = await response.Content.ReadAsStreamAsync(ct);
                    await using var output = new FileStream(part, offset > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.None, 1 << 16, useAsync: true);
                    var buffer = new byte[1 << 16];
                    while (true)
                    {
                        int n;
                        using (var stall = CancellationTokenSource.CreateLinkedTokenSource(ct))
                        {
                            // The timer covers one read only, so a slow but moving transfer never
                            // trips it.
                            stall.CancelAfter(StallTimeout);
                            n = await source.ReadAsync(buffer, stall.Token);
                        }
                        if (n == 0) break;
                        await output.WriteAsync(buffer.AsMemory(0, n), ct);
                        got += n; counted += n;
                        AddDownloaded(n);
                        Interlocked.Add(ref _transferred, n);
                        Report();
                        await ThrottleAsync(n, ct);
                    }
                }
                if (new FileInfo(part).Length == file.Size
                    && string.Equals(await PatchUtils.XxHash64Async(part, ct), file.Hash, StringComparison.OrdinalIgnoreCase))
                    return got;
                File.Delete(part);
                AddDownloaded(-counted); counted = 0;
                // A stale partial file from another build is dropped and fetched once more from scratch.
                if (offset == 0) throw new InvalidDataException($"'{file.Path}' from {url} does not match the build's size or hash");
            }
            throw new InvalidDataException($"'{file.Path}' from {url} does not match the build's size or hash");
        }
        catch
        {
            // Covers pauses and stalls as well as failures; a resumed attempt re-adds the .part
            // length.
            AddDownloaded(-counted);
            throw;
        }
    }

    private void AddDownloaded(long bytes)
    {
        if (bytes != 0) Interlocked.Add(ref _downloaded, bytes);
    }

    /// <summary>Paces all workers together to PatchParameters.MaxBandwidthBytesPerSecond (0 = unlimited).</summary>
    private async Task ThrottleAsync(int bytes, CancellationToken ct)
    {
        long limit = PatchParameters.MaxBandwidthBytesPerSecond;
        if (limit <= 0) return;
        TimeSpan wait;
        lock (_lock)
        {
            var now = _clock.Elapsed;
            // Idle budget is not banked: a slot in the past is pulled up to now, so a burst after
            // idling is still paced.
            if (_throttleNext < now) _throttleNext = now;
            // Each chunk reserves bytes/limit seconds; at 1,000,000 B/s a 65,536-byte chunk
            // reserves about 65.5 ms, and workers queue behind each other's reservations.
            _throttleNext += TimeSpan.FromSeconds((double)bytes / limit);
            wait = _throttleNext - now;
        }
        // Waits under 20 ms are skipped; the reservation stays, so a later chunk pays the delay.
        if (wait > TimeSpan.FromMilliseconds(20)) await Task.Delay(wait, ct);
    }

    private void SetStage(DownloadStage stage, string status, Action<DownloadMonitorProgress>? change = null)
    {
        lock (_lock)
        {
            _progress.CurrentStage = stage;
            _progress.StatusMessage = status;
            // Totals change under the same lock as the stage, so no snapshot shows one without the
            // other.
            change?.Invoke(_progress);
        }
        StageChanged?.Invoke(this, stage);
        Report(force: true);
    }

    /// <summary>Refreshes the snapshot and raises ProgressChanged, at most every 200 ms unless forced.</summary>
    private void Report(bool force = false, bool done = false)
    {
        DownloadMonitorProgress snapshot;
        lock (_lock)
        {
            var now = _clock.Elapsed;
            // Unforced reports within 200 ms of the last are dropped, which keeps per-chunk calls
            // cheap.
            if (!force && now - _lastReport < TimeSpan.FromMilliseconds(200)) return;
            _lastReport = now;
            var p = _progress;
            double seconds = (now - _speedAt).TotalSeconds;
            // Sampled at most every 0.5 s and smoothed: 3,000,000 new bytes over 0.6 s give
            // 5,000,000 B/s, and with a previous 4,000,000 the result is 4,400,000.
            if (seconds >= 0.5)
            {
                double current = (_transferred - _speedBytes) / seconds;
                _speed = _speed == 0 ? current : _speed * 0.6 + current * 0.4;
                _speedAt = now;
                _speedBytes = _transferred;
            }
            p.BytesDownloaded = Interlocked.Read(ref _downloaded);
            p.BytesProcessed = Interlocked.Read(ref _processed);
            p.DownloadSpeed = _paused ? 0 : _speed;
            p.ElapsedTime = now;
            long total = p.TotalBytesToDownload;
            // Before a total is known the percentage is 0; done forces 100, and Math.Min caps
            // overshoot.
            p.DownloadProgressPercentage = done || total == 0 ? (done ? 100 : 0) : Math.Min(100, 100.0 * p.BytesDownloaded / total);
            p.ProcessingProgressPercentage = done || total == 0 ? (done ? 100 : 0) : Math.Min(100, 100.0 * p.BytesProcessed / total);
            // Downloading weighs 70% and processing 30%: 50% and 20% give 41%.
            p.OverallProgressPercentage = done ? 100 : p.DownloadProgressPercentage * 0.7 + p.ProcessingProgressPercentage * 0.3;
            // Remaining bytes over smoothed speed: 50,000,000 left at 5,000,000 B/s gives 10 s;
            // zero while paused or with nothing left.
            p.EstimatedTimeRemaining = p.DownloadSpeed > 0 && total > p.BytesDownloaded
                ? TimeSpan.FromSeconds((total - p.BytesDownloaded) / p.DownloadSpeed)
                : TimeSpan.Zero;
            snapshot = p.Copy();
        }
        ProgressChanged?.Invoke(this, snapshot);
    }

    /// <summary>Full local path of a build file; paths leaving the install folder are refused.</summary>
    private static string LocalPath(string dir, string relative)
    {
        // Build paths use '/' and are mapped to the local separator before normalising, which
        // resolves any '..' segments.
        string full = Path.GetFullPath(Path.Combine(dir, relative.Replace('/', Path.DirectorySeparatorChar)));
        // The trailing separator keeps a sibling such as dir + "2" from passing; the comparison is
        // ordinal, so case matters.
        if (!full.StartsWith(dir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            throw new InvalidDataException($"Build file path '{relative}' leaves the install folder");
        // Creating the parent here lets FetchAsync open the .part file directly.
        Directory.CreateDirectory(Path.GetDirectoryName(full)!);
        return full;
    }

    /// <summary>Base URL with one trailing '/' plus the file path, each segment escaped.</summary>
    internal static string FileUrl(string baseUrl, string path) =>
        baseUrl.TrimEnd('/') + "/" + string.Join("/", path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.EscapeDataString));

    private static TaskCompletionSource NewGate(bool completed)
    {
        // Continuations run asynchronously, so workers released by TrySetResult do not run inline
        // while ResumeAsync or the session's finally still holds _lock.
        var gate = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        if (completed) gate.SetResult();
        return gate;
    }

    /// <summary>checksums.json: size, write time and hash of files already verified, so an unchanged file is not hashed again.</summary>
    private sealed class Checkpoint
    {
        /// <summary>
        /// A private field, so System.Text.Json leaves it out and only Files reaches
        /// checksums.json.
        /// </summary>
        private DateTime _savedAt;

        /// <summary>
        /// Keyed by build path; concurrent because analysis and download workers record entries in
        /// parallel.
        /// </summary>
        public ConcurrentDictionary<string, Entry> Files { get; set; } = new();

        public record Entry(long Size, long WriteTicks, string Hash);

        public static Checkpoint Load(string path)
        {
            try
            {
                // A file deserializing to null also yields an empty checkpoint; errors other than
                // JsonException propagate.
                if (File.Exists(path)) return JsonSerializer.Deserialize<Checkpoint>(File.ReadAllText(path)) ?? new();
            }
            catch (JsonException) { /* unreadable checkpoint: start from a full analysis */ }
            return new Checkpoint();
        }

        /// <summary>
        /// An entry vouches for the file only while size and write time are unchanged and it was
        /// recorded against the same build hash.
        /// </summary>
        public bool Matches(VersionItem file, FileInfo fi) =>
            Files.TryGetValue(file.Path, out var e) && e.Size == fi.Length && e.WriteTicks == fi.LastWriteTimeUtc.Ticks
            && string.Equals(e.Hash, file.Hash, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Overwrites any earlier entry for the path; the stored hash is the build's, not one
        /// computed here.
        /// </summary>
        public void Record(VersionItem file, FileInfo fi) => Files[file.Path] = new Entry(fi.Length, fi.LastWriteTimeUtc.Ticks, file.Hash);

        public void Save(string path, bool force)
        {
            if (string.IsNullOrEmpty(path)) return;
            lock (this)
            {
                // Unforced saves within two seconds of the last are skipped; the lock serialises
                // saves from parallel workers.
                if (!force && DateTime.UtcNow - _savedAt < TimeSpan.FromSeconds(2)) return;
                _savedAt = DateTime.UtcNow;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
                // Written to a .tmp file and moved over the old one, so the previous checkpoint
                // remains until the new one is complete.
                File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(this));
                File.Move(path + ".tmp", path, overwrite: true);
            }
        }
    }
}
