using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using GameLauncher.Services.Connectivity;
using GameLauncher.Services.Session;

namespace GameLauncher.Services.Gamemode
{
    /// <summary>
    /// One launcher session per run (new SessionId each start, stable GuestId per machine).
    /// Posts session-start, game-start, game-stop and session-end events to
    /// {BackendUrl}/Launchers/Analytics/send/session.
    /// </summary>
    public sealed class LauncherSessionManager : IDisposable
    {
        private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

        private readonly HttpClient _httpClient;
        private readonly string _clientId;
        private readonly string _url;
        private readonly Func<string?> _resolveUserId;
        private readonly IConnectivityService? _connectivity;
        private readonly DateTime _startedUtc = DateTime.UtcNow;
        private long? _gameAppId;
        private DateTime _gameStartedUtc;
        private int _closed;
        // Taken once, as AnalyticsService takes it: with tracking off no session event is posted.
        private readonly bool _trackingEnabled = GameLauncher.Models.Patcher.LauncherConfig.AnalyticsTrackingEnabled;

        public string SessionId { get; } = Guid.NewGuid().ToString();
        public string GuestId { get; } = GuestIdManager.Instance.GuestId;

        public LauncherSessionManager(HttpClient httpClient, string clientId, string baseUrl, Func<string?> resolveUserId, IConnectivityService? connectivity)
        {
            _httpClient = httpClient;
            _clientId = clientId;
            _url = baseUrl.TrimEnd('/') + "/session";
            _resolveUserId = resolveUserId;
            _connectivity = connectivity;
            _ = PostAsync("launcher-start", null, null, null, null, null);
        }

        public Task OnGameStarted(long appId, string appTitle, long? appBuildId, string? appVersion)
        {
            _gameAppId = appId;
            _gameStartedUtc = DateTime.UtcNow;
            return PostAsync("game-start", appId, appTitle, appBuildId, appVersion, null);
        }

        public Task OnGameStopped()
        {
            if (_gameAppId is not long appId) return Task.CompletedTask;
            _gameAppId = null;
            return PostAsync("game-stop", appId, null, null, null, (long)(DateTime.UtcNow - _gameStartedUtc).TotalSeconds);
        }

        /// <summary>Sent once; later calls do nothing.</summary>
        public async Task OnLauncherClosing()
        {
            if (Interlocked.Exchange(ref _closed, 1) == 1) return;
            await OnGameStopped();
            await PostAsync("launcher-end", null, null, null, null, (long)(DateTime.UtcNow - _startedUtc).TotalSeconds);
        }

        public void Dispose()
        {
            // The closing event is only sent by OnLauncherClosing; disposing never blocks on the network.
            Interlocked.Exchange(ref _closed, 1);
        }

        private async Task PostAsync(string eventType, long? appId, string? appTitle, long? appBuildId, string? appVersion, long? durationSeconds)
        {
            if (!_trackingEnabled || string.IsNullOrEmpty(_url) || !_url.StartsWith("http", StringComparison.OrdinalIgnoreCase)) return;
            try
            {
                var payload = new
                {
                    SessionId,
                    GuestId,
                    UserId = _resolveUserId(),
                    ClientId = _clientId,
                    EventType = eventType,
                    AppId = appId,
                    AppTitle = appTitle,
                    AppBuildId = appBuildId,
                    AppVersion = appVersion,
                    DurationSeconds = durationSeconds,
                    Timestamp = DateTimeOffset.UtcNow
                };
                using var content = new StringContent(JsonSerializer.Serialize(payload, JsonOptions), Encoding.UTF8, "application/json");
                using var response = await _httpClient.PostAsync(_url, content);
                _connectivity?.ReportBackendResponse(response.StatusCode);
            }
            catch (Exception ex)
            {
                if (ex is HttpRequestException or TaskCanceledException) _connectivity?.ReportBackendUnreachable();
                Console.WriteLine($"[Analytics]: Session event '{eventType}' not sent - {ex.Message}");
            }
        }
    }
}
