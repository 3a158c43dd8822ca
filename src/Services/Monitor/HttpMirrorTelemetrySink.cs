/*
 * Buffers mirror "attempt" and "used" records in two lists under one lock, then posts them to the
 * backend as JSON batches. The Track methods build a DTO, cap the combined buffer at 1000 entries
 * and start a flush once 100 are queued. A timer also starts a flush every 30 seconds. FlushAsync
 * lets only one flush run at a time and drains batches of up to 100, taking attempts first.
 * Dispose stops the timer, makes one final flush bounded to 3 seconds, then releases the HTTP
 * client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using GameLauncherCore.DownloadMonitor.Interfaces;
using GameLauncher.Models.Patcher;

namespace GameLauncher.Services.Monitor;

/// <summary>
/// Backend HTTP sink that batches mirror telemetry events and ships them
/// to the backend <c>/telemetry/mirror</c> endpoint with
/// the <c>X-API-KEY</c> header set from
/// <see cref="LauncherConfig.CLIENT_ID"/>. Events are flushed when either
/// (a) the batch reaches 100 events, or (b) every 30 seconds.
/// Network failures are silent — telemetry is always
/// best-effort and must never break downloads.
/// </summary>
public sealed class HttpMirrorTelemetrySink : IMirrorTelemetrySink, IDisposable
{
    private const int MaxBatchSize = 100;
    private const int MaxBufferedEvents = 1000;
    private const int FlushIntervalSeconds = 30;

    private readonly long _launcherId;
    private readonly string? _endpointUrl;
    private readonly string _clientId;
    private readonly HttpClient _http;
    private readonly System.Threading.Timer _flushTimer;
    /// <summary>
    /// Holds 0 while live and 1 once disposed; it is read with Volatile and set with Interlocked,
    /// so no lock is needed.
    /// </summary>
    private int _disposed;

    private readonly object _sync = new();
    /// <summary>
    /// Both lists are guarded by _sync, and new records are appended at the end, so index 0 is
    /// always the oldest.
    /// </summary>
    private List<AttemptDto> _attempts = new();
    private List<UsedDto> _used = new();

    private sealed class BatchDto
    {
        /// <summary>
        /// FlushAsync assigns both lists on every batch it builds, so they are not null when
        /// serialized.
        /// </summary>
        public List<AttemptDto> Attempts { get; set; } = null!;
        public List<UsedDto> Used { get; set; } = null!;
        public long? LauncherId { get; set; }
    }

    private sealed class AttemptDto
    {
        public string Url { get; set; } = string.Empty;
        public string Host { get; set; } = string.Empty;
        public string Outcome { get; set; } = string.Empty;
        public long LatencyMs { get; set; }
        public DateTimeOffset? OccurredAt { get; set; }
    }

    private sealed class UsedDto
    {
        public string ResourceType { get; set; } = string.Empty;
        public string WinningHost { get; set; } = string.Empty;
        public int AttemptsBefore { get; set; }
        public long TotalLatencyMs { get; set; }
        public long? BytesDownloaded { get; set; }
        public DateTimeOffset? OccurredAt { get; set; }
    }

    public HttpMirrorTelemetrySink()
    {
        _launcherId = LauncherConfig.LAUNCHER_ID;
        _clientId = LauncherConfig.CLIENT_ID;
        // Trimming the trailing slash avoids a double slash when "/telemetry/mirror" is appended.
        var baseUrl = LauncherConfig.BACKEND_URL?.TrimEnd('/');
        // Absent when the launcher ships without a Backend URL. Every event
        // call then returns immediately — the launcher stays fully playable,
        // it just doesn't forward telemetry.
        _endpointUrl = string.IsNullOrEmpty(baseUrl) ? null : baseUrl + "/telemetry/mirror";

        _http = new HttpClient();
        _http.Timeout = TimeSpan.FromSeconds(15);
        _http.DefaultRequestHeaders.UserAgent.ParseAdd("GameLauncherClient/1.0");
        if (!string.IsNullOrEmpty(_clientId))
            _http.DefaultRequestHeaders.Add("X-API-KEY", _clientId);

        // The first tick comes 30 seconds after construction and then every 30 seconds; the
        // callback does not await the task FlushAsync returns.
        _flushTimer = new System.Threading.Timer(_ => FlushAsync(), null,
            TimeSpan.FromSeconds(FlushIntervalSeconds),
            TimeSpan.FromSeconds(FlushIntervalSeconds));
    }

    // ---------------------------- Public API ------------------------------

    public void TrackAttempt(string resourceType, string url, string outcome, long latencyMs)
    {
        // While inactive, the record is dropped before any allocation or locking happens.
        if (!IsActive()) return;

        var dto = new AttemptDto
        {
            Url = Truncate(url, 2048),
            Host = SafeHost(url),
            Outcome = Truncate(outcome, 32),
            LatencyMs = latencyMs,
            OccurredAt = DateTimeOffset.UtcNow,
        };

        bool shouldFlush;
        lock (_sync)
        {
            _attempts.Add(dto);
            TrimBufferLocked();
            // The threshold counts both lists together, so 99 attempts plus 1 used record starts a
            // flush.
            shouldFlush = (_attempts.Count + _used.Count) >= MaxBatchSize;
        }

        if (shouldFlush)
            FlushAsync();
    }

    public void TrackUsed(string resourceType, string winningUrl,
        int attemptsBefore, long totalLatencyMs, long bytesDownloaded)
    {
        if (!IsActive()) return;

        // A byte count of zero or less is sent as null, so a caller that passes 0 produces no byte
        // figure.
        var dto = new UsedDto
        {
            ResourceType = Truncate(resourceType, 32),
            WinningHost = SafeHost(winningUrl),
            AttemptsBefore = attemptsBefore,
            TotalLatencyMs = totalLatencyMs,
            BytesDownloaded = bytesDownloaded > 0 ? bytesDownloaded : null,
            OccurredAt = DateTimeOffset.UtcNow,
        };

        bool shouldFlush;
        lock (_sync)
        {
            _used.Add(dto);
            TrimBufferLocked();
            shouldFlush = (_attempts.Count + _used.Count) >= MaxBatchSize;
        }

        if (shouldFlush)
            FlushAsync();
    }

    // ---------------------------- Helpers ---------------------------------

    private bool IsActive()
    {
        if (Volatile.Read(ref _disposed) != 0) return false;
        if (_launcherId <= 0) return false;
        if (string.IsNullOrEmpty(_endpointUrl)) return false;
        return true;
    }

    /// <summary>
    /// Enforces the global cap by dropping the oldest events of either type.
    /// Attempts are evicted first because they are high-volume and lower
    /// value per event than the corresponding "used" record.
    /// Must be called while holding <see cref="_sync"/>.
    /// </summary>
    private void TrimBufferLocked()
    {
        // For example, 995 attempts plus 6 used records gives an overflow of 1, and the single
        // oldest attempt is removed. If there are no attempts, the overflow comes out of the used
        // list instead.
        int overflow = (_attempts.Count + _used.Count) - MaxBufferedEvents;
        if (overflow <= 0) return;

        int removeFromAttempts = Math.Min(overflow, _attempts.Count);
        if (removeFromAttempts > 0)
            _attempts.RemoveRange(0, removeFromAttempts);

        int stillOver = overflow - removeFromAttempts;
        if (stillOver > 0)
            _used.RemoveRange(0, stillOver);
    }

    private readonly SemaphoreSlim _flushLock = new SemaphoreSlim(1, 1);

    private async Task FlushAsync()
    {
        // A zero timeout makes this a non-blocking try. If a flush is already running, this call
        // returns at once and the running flush keeps draining until it finds both lists empty.
        if (!await _flushLock.WaitAsync(0).ConfigureAwait(false)) return;
        try
        {
            while (true)
            {
                List<AttemptDto> attempts;
                List<UsedDto> used;

                lock (_sync)
                {
                    // Returning here still runs the finally block, which releases the semaphore.
                    if (_attempts.Count == 0 && _used.Count == 0) return;
                    // For example, 150 attempts and 20 used records give a first batch of 100
                    // attempts and no used records. The next pass sends 50 attempts and 20 used
                    // records, and the third pass finds both lists empty.
                    int aCount = Math.Min(_attempts.Count, MaxBatchSize);
                    attempts = _attempts.Take(aCount).ToList();
                    int remaining = MaxBatchSize - attempts.Count;
                    int uCount = Math.Min(_used.Count, remaining);
                    used = _used.Take(uCount).ToList();
                    // Entries leave the buffer before the POST is made, so a batch whose POST
                    // throws is lost and the loop moves on to the next one.
                    _attempts.RemoveRange(0, aCount);
                    _used.RemoveRange(0, uCount);
                }

                var batch = new BatchDto
                {
                    Attempts = attempts,
                    Used = used,
                    LauncherId = _launcherId,
                };

                try
                {
                    // The response is disposed without being read; only exceptions from the
                    // request are caught.
                    using var response = await _http.PostAsJsonAsync(_endpointUrl!, batch).ConfigureAwait(false);
                }
                catch
                {
                    // Telemetry is best-effort — drop through silently.
                }
            }
        }
        finally
        {
            _flushLock.Release();
        }
    }

    public void Dispose()
    {
        // Only the first call gets past this line. Setting the flag also makes IsActive return
        // false, so any later Track calls are ignored.
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        try { _flushTimer.Dispose(); } catch { }
        // The timer is disposed first so it cannot start another flush. The final flush is waited
        // on for at most 3 seconds, after which disposal goes ahead regardless.
        try { FlushAsync().Wait(TimeSpan.FromSeconds(3)); } catch { }
        try { _http.Dispose(); } catch { }
        try { _flushLock.Dispose(); } catch { }
    }

    private static string SafeHost(string url)
    {
        // A value that does not parse as an absolute URI is kept as it is, and null becomes an
        // empty string. Otherwise only the host name is kept.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return url ?? string.Empty;
        return uri.Host;
    }

    private static string Truncate(string value, int max)
    {
        // Null or empty input becomes an empty string. Longer values keep their first max
        // characters, so a 3000-character URL is cut to 2048.
        if (string.IsNullOrEmpty(value)) return string.Empty;
        return value.Length <= max ? value : value.Substring(0, max);
    }
}
