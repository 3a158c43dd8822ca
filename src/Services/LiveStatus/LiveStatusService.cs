using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GameLauncher.Models.App;
using GameLauncher.Models.Patcher;
using GameLauncher.Services.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameLauncher.Services.LiveStatus
{
    using App = global::GameLauncher.App;
    /// <summary>
    /// Polls an app's URL for a live indicator on the Play button. The
    /// address holds {environment}, {environmentAlias}, {environmentId}
    /// and {appId}, and the JSON to read deep in is addressed with a
    /// SelectToken path, so a status endpoint needs no server-side change
    /// to be put behind a number or an online light.
    /// </summary>
    public class LiveStatusService : ILiveStatusService
    {
        public event EventHandler<LiveStatusSnapshot> StatusUpdated;

        // One read fails and falls back to the configured refresh
        // interval; consecutive failures roughly double it, up to this
        // ceiling, so a server that is down for hours is not pinged every
        // second by every launcher. The next successful read snaps back.
        private static readonly TimeSpan MaxFailureBackoff = TimeSpan.FromMinutes(5);
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(5);

        // A status endpoint answers with a handful of numbers. Anything
        // past this is not a status endpoint, it is misconfiguration or
        // abuse, and reading it whole would hand a slow or hostile server
        // this client's memory.
        private const int MaxResponseBytes = 64 * 1024;

        // The fixed answer shape behind the platform mode.
        private const string PlatformValueField = "result.value";
        private const string PlatformOnlineField = "result.online";

        // Lower bound so a typo in the admin UI ("1") cannot make the
        // launcher hammer the server.
        public const int MinRefreshSeconds = 15;
        public const int MaxRefreshSeconds = 3600;
        private const int DefaultRefreshSeconds = 60;

        // Keys tried in turn when no field path is configured.
        private static readonly string[] DefaultValueKeys =
            ["players", "count", "value", "online", "text"];
        /// <summary>
        /// Order is priority: the first key present and not JSON null wins. "online" is in both
        /// lists, so {"online": true} alone gives an online flag but no value, because a boolean is
        /// neither a number nor a string to ReadSnapshot.
        /// </summary>
        private static readonly string[] DefaultOnlineKeys =
            ["online", "up", "isOnline", "status"];

        private readonly IUIThreadService _uiThread;
        private readonly HttpClient _httpClient;
        private CancellationTokenSource? _cts;
        /// <summary>
        /// Written by Pause and Resume on the caller's thread and read by the loop on the thread
        /// pool; volatile keeps the loop from acting on a stale copy.
        /// </summary>
        private volatile bool _paused;
        private bool _disposed;

        // First read is immediate and every read after is spaced: the
        // semaphore is released by Wake() and by Resume(), and timing out
        // on it is just the next poll coming due.
        private readonly SemaphoreSlim _wake = new(0, 1);

        /// <summary>
        /// Null before the first publish and after Stop; set on the polling thread, ahead of the
        /// UI-thread event.
        /// </summary>
        public LiveStatusSnapshot? Current { get; private set; }

        /// <summary>
        /// Environment.TickCount64 is monotonic, so changing the wall clock neither hastens nor
        /// delays a read.
        /// </summary>
        private static TimeSpan Now => TimeSpan.FromMilliseconds(Environment.TickCount64);

        public LiveStatusService(IUIThreadService uiThread)
        {
            _uiThread = uiThread;

            // One client for the process, not one per read: a GameLauncher
            // that sits in the tray polls for hours, and a client per read
            // is a socket churn the runtime pays for long after the value
            // was shown.
            _httpClient = new HttpClient { Timeout = RequestTimeout };
            _httpClient.DefaultRequestHeaders.Add("User-Agent", "LanvaFen-Launcher");
        }

        public void Start(AppInfo? app, AppEnvironmentDto? environment)
        {
            // Stopping first means a restart for another app or environment never leaves the
            // previous loop polling alongside the new one; it also clears Current.
            Stop();

            var appearance = app?.App?.AppearanceSettings;

            if (appearance == null)
            {
                return;
            }

            bool platform = string.Equals(appearance.LiveStatusMode, "Platform", StringComparison.OrdinalIgnoreCase);
            bool feed = string.Equals(appearance.LiveStatusMode, "Feed", StringComparison.OrdinalIgnoreCase);

            // Only these two modes poll; anything else needs no connection.
            if (!platform && !feed)
            {
                App.LogErrorToFile($"[LiveStatus] Mode is '{appearance.LiveStatusMode}', no polling needed");
                return;
            }

            // The platform mode never reads the app's URL or field paths:
            // those are Feed's contract, a whole alien endpoint, and left
            // in the blob they would make a Platform app look configured
            // when the one thing it is supposed to point at is this
            // launcher's own backend.
            string? url = platform
                ? BuildPlatformUrl(app)
                : BuildUrl(appearance.LiveStatusUrl, app, environment);

            if (url == null)
            {
                // Mode is on but there is nothing to ask: say so and stop,
                // instead of leaving the decoration in its not-yet-read
                // state this application would otherwise sit in forever.
                App.LogErrorToFile($"[LiveStatus] Unusable URL for mode '{appearance.LiveStatusMode}', reporting a failed read");
                Publish(LiveStatusSnapshot.Failure());
                return;
            }

            var interval = TimeSpan.FromSeconds(ClampRefreshSeconds(appearance.LiveStatusRefreshSeconds));
            string? valueField = platform ? PlatformValueField : appearance.LiveStatusValueField;
            string? onlineField = platform ? PlatformOnlineField : appearance.LiveStatusOnlineField;

            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            App.LogErrorToFile($"[LiveStatus] Polling {url} every {interval.TotalSeconds:0}s");

            _ = Task.Run(() => PollLoopAsync(url, interval, valueField, onlineField, token), token);
        }

        public void Stop()
        {
            // Taking the source out atomically means two concurrent Stop calls cannot both cancel
            // and dispose the same one.
            var cts = Interlocked.Exchange(ref _cts, null);

            if (cts == null)
            {
                return;
            }

            try
            {
                cts.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // Already gone: the same end the cancellation was asking for.
            }
            finally
            {
                cts.Dispose();
            }

            Current = null;
        }

        public void Pause()
        {
            if (_paused)
            {
                return;
            }

            // No wake is needed: the loop checks this flag before every read, so a wait that runs
            // out while paused goes back to waiting. A read already in flight still publishes.
            _paused = true;
        }

        public void Resume()
        {
            if (!_paused)
            {
                return;
            }

            _paused = false;

            // A value the player sat on for minutes is older than the
            // configured interval by then, so refreshing straight away is
            // what makes the returning server feel alive.
            Wake();
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            Stop();
            _httpClient.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Substitutes the environment and app into the address and
        /// refuses anything that still is not a usable absolute http(s)
        /// URL, so a half filled template never reaches the network.
        /// Returns null rather than guessing, and the caller turns that
        /// into a failed read instead of leaving the decoration stuck on
        /// its not-yet-read state.
        /// </summary>
        public static string? BuildUrl(string? rawUrl, AppInfo? app, AppEnvironmentDto? environment)
        {
            if (string.IsNullOrWhiteSpace(rawUrl))
            {
                return null;
            }

            string url = rawUrl.Trim();

            url = ReplaceToken(url, "environment", environment?.Name ?? "");
            url = ReplaceToken(url, "environmentAlias", environment?.DisplayName ?? environment?.Name ?? "");
            url = ReplaceToken(url, "environmentId", environment?.Id.ToString(CultureInfo.InvariantCulture) ?? "");
            url = ReplaceToken(url, "appId", app?.App?.Id.ToString(CultureInfo.InvariantCulture) ?? "");

            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                return null;
            }

            if (!string.Equals(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            return uri.AbsoluteUri;
        }

        /// <summary>
        /// The platform mode's address: the app being launched, on the
        /// backend the launcher already talks to. Null when either half is
        /// missing, and that becomes a failed read upstream rather than a
        /// malformed request someone has to decode.
        /// </summary>
        public static string? BuildPlatformUrl(AppInfo? app)
        {
            long appId = app?.App?.Id ?? 0;

            if (appId <= 0)
            {
                return null;
            }

            string backend = LauncherConfig.BACKEND_URL;

            if (string.IsNullOrWhiteSpace(backend))
            {
                return null;
            }

            // Exactly one slash joins backend and path whether or not the backend ends in one; app
            // 42 ends in /analytics/public/live-status/42.
            string url = (backend.EndsWith('/') ? backend : backend + "/")
                + "analytics/public/live-status/" + appId.ToString(CultureInfo.InvariantCulture);

            // The launcher's client id goes along when one is configured.
            string clientId = LauncherConfig.CLIENT_ID;

            if (!string.IsNullOrWhiteSpace(clientId))
            {
                url += "?clientId=" + Uri.EscapeDataString(clientId);
            }

            return Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.AbsoluteUri : null;
        }

        /// <summary>
        /// Non positive means "the admin left it blank": use the default.
        /// Anything else is held to the floor and ceiling above.
        /// </summary>
        public static int ClampRefreshSeconds(int seconds)
        {
            if (seconds <= 0)
            {
                return DefaultRefreshSeconds;
            }

            // Examples: 0 or -5 give 60, 5 gives 15, 90 stays 90, 7200 gives 3600.
            return Math.Clamp(seconds, MinRefreshSeconds, MaxRefreshSeconds);
        }

        /// <summary>
        /// Path is optional: omit it and the most common status shapes
        /// are tried in turn; a configured path is followed exactly, and a
        /// field nothing answers for ends up unavailable.
        /// </summary>
        public static LiveStatusSnapshot ReadSnapshot(JToken root, string? valueField, string? onlineField)
        {
            JToken? valueToken = ResolveToken(root, valueField, DefaultValueKeys);
            JToken? onlineToken = ResolveToken(root, onlineField, DefaultOnlineKeys);

            long? value = null;
            string? text = null;

            if (valueToken != null)
            {
                // A number is tried first, so the string "42" becomes Value 42 while "42 players"
                // stays Text; Value and Text are never both set.
                if (TryReadNumber(valueToken, out long number))
                {
                    value = number;
                }
                else if (valueToken.Type == JTokenType.String)
                {
                    text = valueToken.Value<string>();
                }
            }

            bool? isOnline = null;

            // IsOnline stays null when the field is absent or unrecognised, which is not the same
            // as false.
            if (onlineToken != null && TryReadBoolean(onlineToken, out bool flag))
            {
                isOnline = flag;
            }

            return new LiveStatusSnapshot
            {
                Value = value,
                Text = text,
                IsOnline = isOnline,
            };
        }

        private async Task PollLoopAsync(string url, TimeSpan interval, string? valueField, string? onlineField, CancellationToken token)
        {
            // The ceiling is the longer of the interval and five minutes, so a 3600 s interval
            // stays 3600 s after failures rather than being cut to five minutes.
            var maxDelay = interval > MaxFailureBackoff ? interval : MaxFailureBackoff;
            var delay = interval;
            TimeSpan? lastReadAt = null;
            var nextReadAt = Now;

            while (!token.IsCancellationRequested)
            {
                if (_paused)
                {
                    // Nothing to do until someone resumed us: spinning here
                    // would read the very battery this pause is trying to
                    // leave alone.
                    if (await WaitForWakeAsync(Timeout.InfiniteTimeSpan, token).ConfigureAwait(false) == false)
                    {
                        return;
                    }

                    // Pausing is for the battery of a launcher nobody is
                    // doing anything with, not for making a number they
                    // came back to stale: a read that went out before the
                    // pause and came back while paused must not start the
                    // next full interval from when it landed, or resuming
                    // can show a value up to twice the configured refresh
                    // old with nothing refreshing it.
                    if (!_paused && lastReadAt is { } readAt && readAt + interval < nextReadAt)
                    {
                        nextReadAt = readAt + interval;
                    }

                    continue;
                }

                var wait = nextReadAt - Now;

                if (wait > TimeSpan.Zero)
                {
                    // Whether the wait ended by timeout or by Wake makes no difference here; both
                    // loop back, and only cancellation ends the loop.
                    if (await WaitForWakeAsync(wait, token).ConfigureAwait(false) == false)
                    {
                        return;
                    }

                    // Re-evaluate everything: a wake may mean a resume, a
                    // pause, or just the next read falling due on schedule.
                    continue;
                }

                var snapshot = await ReadAsync(url, valueField, onlineField, token).ConfigureAwait(false);

                // A Stop that lands after the read returned must not publish: Stop clears Current,
                // and publishing now would put a value back after it.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                Publish(snapshot);

                if (snapshot.Failed)
                {
                    // Doubling rather than sleeping "one more interval":
                    // the first miss is usually a blip worth retrying soon.
                    delay = delay * 2 < maxDelay ? delay * 2 : maxDelay;
                }
                else
                {
                    delay = interval;
                }

                // Spacing counts from when the read finished, not when it began: a read taking 5 s
                // on a 60 s interval starts reads about 65 s apart.
                lastReadAt = Now;
                nextReadAt = lastReadAt.Value + delay;
            }
        }

        /// <summary>
        /// True if the timeout elapsed or someone asked for a read now,
        /// false if the service is being shut down. Cancellation is the
        /// exception rather than the answer, because every caller needs
        /// "stop" to stop the whole loop, not just this one wait.
        /// </summary>
        private async Task<bool> WaitForWakeAsync(TimeSpan timeout, CancellationToken token)
        {
            try
            {
                await _wake.WaitAsync(timeout, token).ConfigureAwait(false);
                return true;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
        }

        /// <summary>
        /// A wake with a read already queued behind it is wasted, and the
        /// ceiling of one is what makes that true: a semaphore that could
        /// bank up wakes would read a minute after a Resume that woke a
        /// minute earlier and answered.
        /// </summary>
        private void Wake()
        {
            try
            {
                if (_wake.CurrentCount == 0)
                {
                    _wake.Release();
                }
            }
            catch (SemaphoreFullException)
            {
                // A waker took the last free slot between the check and
                // the release, and the ceiling of one held: the loop is
                // about to do exactly what this asked for, which is the
                // whole effect a second wake would have had.
            }
        }

        private async Task<LiveStatusSnapshot> ReadAsync(string url, string? valueField, string? onlineField, CancellationToken token)
        {
            try
            {
                using HttpResponseMessage response = await _httpClient
                    .GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token)
                    .ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    App.LogErrorToFile($"[LiveStatus] {url} answered {(int)response.StatusCode}");
                    return LiveStatusSnapshot.Failure();
                }

                string? json = await ReadBoundedAsync(response, token).ConfigureAwait(false);

                if (json == null)
                {
                    App.LogErrorToFile($"[LiveStatus] {url} sent more than {MaxResponseBytes} bytes, discarded");
                    return LiveStatusSnapshot.Failure();
                }

                return ReadSnapshot(JToken.Parse(json), valueField, onlineField);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // Only this service's own cancellation propagates. An HttpClient timeout is also
                // an OperationCanceledException, but with the token unset it falls to the catch
                // below and counts as a failed read, feeding the backoff.
                throw;
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[LiveStatus] Could not read {url}: {ex.Message}");
                return LiveStatusSnapshot.Failure();
            }
        }

        /// <summary>
        /// The status endpoint is addressable by admins, so its body is
        /// untrusted: refuse on the declared length when there is one,
        /// then on the stream itself, because a server is free to omit or
        /// lie about the header and a chunked answer has no header at all.
        /// Null means "too big, do not use it".
        /// </summary>
        private static async Task<string?> ReadBoundedAsync(HttpResponseMessage response, CancellationToken token)
        {
            long? declared = response.Content.Headers.ContentLength;

            // A missing Content-Length is null, and null > 65536 is false, so such answers go on
            // to the stream check.
            if (declared > MaxResponseBytes)
            {
                return null;
            }

            using Stream stream = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false);
            using var buffer = new MemoryStream();
            var chunk = new byte[8 * 1024];
            int read;

            while ((read = await stream.ReadAsync(chunk, token).ConfigureAwait(false)) > 0)
            {
                // Checked before writing, so the buffer never passes the cap: a body of exactly
                // 65536 bytes is kept, one of 65537 is refused.
                if (buffer.Length + read > MaxResponseBytes)
                {
                    return null;
                }

                buffer.Write(chunk, 0, read);
            }

            return Encoding.UTF8.GetString(buffer.ToArray());
        }

        private void Publish(LiveStatusSnapshot snapshot)
        {
            Current = snapshot;

            // Raised through the UI thread service, since reads finish on
            // the thread pool.
            _uiThread.RunOnUIThread(() => StatusUpdated?.Invoke(this, snapshot));
        }

        /// <summary>
        /// An explicit path is the operator's contract, so it is followed
        /// exactly: resolving to nothing leaves the field unavailable,
        /// never a silent fallback to some other shape. Fallbacks exist
        /// only for the common case of no path being configured at all.
        /// </summary>
        private static JToken? ResolveToken(JToken root, string? path, string[] fallbackKeys)
        {
            if (!string.IsNullOrWhiteSpace(path))
            {
                try
                {
                    // SelectToken throws when a path matches several tokens, as a wildcard can;
                    // the catch below then leaves the field unavailable, the same as for a
                    // malformed path.
                    return root.SelectToken(path.Trim());
                }
                catch (Exception ex)
                {
                    App.LogErrorToFile($"[LiveStatus] Field path '{path}' is not valid: {ex.Message}");
                    return null;
                }
            }

            // A bare JSON value answers both fields at once: a body of 42 reads as Value 42 and
            // online, since any non-zero integer is online, and a body of 0 reads as Value 0 and
            // offline.
            if (root is JValue)
            {
                return root;
            }

            if (root is not JObject obj)
            {
                return null;
            }

            foreach (var key in fallbackKeys)
            {
                var token = obj.GetValue(key, StringComparison.OrdinalIgnoreCase);

                // Keys match regardless of case, and a key set to JSON null is skipped so the next
                // one can answer.
                if (token != null && token.Type != JTokenType.Null)
                {
                    return token;
                }
            }

            return null;
        }

        private static bool TryReadNumber(JToken token, out long value)
        {
            value = 0;

            switch (token.Type)
            {
                case JTokenType.Integer:
                    value = token.Value<long>();
                    return true;
                case JTokenType.Float:
                    // Math.Round rounds halves to even by default: 2.5 becomes 2 and 3.5 becomes
                    // 4.
                    value = (long)Math.Round(token.Value<double>());
                    return true;
                case JTokenType.String:
                    // NumberStyles.Integer allows surrounding whitespace and a sign, so " 42 " and
                    // "+42" read as 42; "1,200" fails and is kept as Text.
                    return long.TryParse(token.Value<string>(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
                default:
                    return false;
            }
        }

        private static bool TryReadBoolean(JToken token, out bool value)
        {
            value = false;

            switch (token.Type)
            {
                case JTokenType.Boolean:
                    value = token.Value<bool>();
                    return true;
                case JTokenType.Integer:
                    // Any non-zero integer is online, so 2 counts as true; a float such as 1.0 is
                    // not recognised and leaves the flag unknown.
                    value = token.Value<long>() != 0;
                    return true;
                case JTokenType.String:
                    string? text = token.Value<string>()?.Trim();

                    if (string.IsNullOrEmpty(text))
                    {
                        return false;
                    }

                    if (bool.TryParse(text, out value))
                    {
                        return true;
                    }

                    if (text.Equals("online", StringComparison.OrdinalIgnoreCase)
                        || text.Equals("up", StringComparison.OrdinalIgnoreCase)
                        || text.Equals("ok", StringComparison.OrdinalIgnoreCase))
                    {
                        value = true;
                        return true;
                    }

                    if (text.Equals("offline", StringComparison.OrdinalIgnoreCase)
                        || text.Equals("down", StringComparison.OrdinalIgnoreCase)
                        || text.Equals("maintenance", StringComparison.OrdinalIgnoreCase))
                    {
                        value = false;
                        return true;
                    }

                    // Unrecognised text yields no flag, so ReadSnapshot leaves IsOnline null
                    // rather than reporting offline.
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A missing environment id becomes "", so the URL keeps its shape
        /// and the ".../environments//live" it produces is visibly wrong
        /// instead of failing at a place that never mentions where the hole
        /// came from.
        /// </summary>
        private static string ReplaceToken(string url, string token, string replacement)
        {
            // Values are escaped before insertion: an environment named "Live EU" goes in as
            // Live%20EU, and a slash in a name cannot add a path segment.
            string encoded = Uri.EscapeDataString(replacement);

            // Placeholders match case-insensitively and in both raw and percent-encoded form, so
            // {APPID} and %7BappId%7D are filled the same way.
            return url
                .Replace("{" + token + "}", encoded, StringComparison.OrdinalIgnoreCase)
                .Replace("%7B" + token + "%7D", encoded, StringComparison.OrdinalIgnoreCase);
        }
    }

    public sealed class LiveStatusSnapshot
    {
        public long? Value { get; init; }
        public string? Text { get; init; }
        public bool? IsOnline { get; init; }

        /// <summary>
        /// Distinct from "read fine and the player count is 0": the read
        /// itself did not succeed.
        /// </summary>
        public bool Failed { get; init; }

        public static LiveStatusSnapshot Failure() => new() { Failed = true };
    }
}
