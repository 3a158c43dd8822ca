/*
 * Reports launcher and per-app analytics to a backend over HTTP: clicks, app lifecycle events,
 * settings and hardware snapshots, launcher build changes, and the active time spent on the
 * selected app. Instance methods build JSON payloads stamped with the guest and session ids from
 * LauncherSessionManager and the user id from ResolveUserId, then post them either once or through
 * the bounded backoff loop in SendWithRetryAsync. Static entry points look up App.AnalyticsService
 * and run the instance call on the thread pool, so callers return without awaiting network work.
 * Selected-app time lives in static stopwatch state behind one lock and is sent as event 14 on
 * selection change, pause, a 15-minute timer and shutdown. A first-launch marker file, an
 * in-memory settings key and HardwareSurveyMarker keep unchanged data from being sent again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using GameLauncher.Models;
using GameLauncher.Models.Analytics;
using GameLauncher.Models.Patcher;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Models.Window;
using GameLauncher.Services.Connectivity;
using GameLauncher.Services.Gamemode;
using GameLauncher.Services.Session;
using GameLauncher.Views;

namespace GameLauncher.Services.Analytics
{
    using App = global::GameLauncher.App;
    /// <summary>
    /// Service for tracking user analytics to the backend
    /// </summary>
    public class AnalyticsService : IDisposable
    {
        // Retry policy for requests sent with more than one attempt.
        // Max 3 attempts total. Fast delays only: 2s, 4s, 8s with ±20 % jitter.
        private const int MaxSendAttempts = 3;
        /// <summary>
        /// Backoff starts from this value and doubles per attempt. With three attempts only two
        /// waits happen, about 2 s after the first failure and 4 s after the second; the 8 s cap
        /// below is reached only when maxAttempts is raised above three.
        /// </summary>
        private static readonly TimeSpan RetryBaseDelay = TimeSpan.FromSeconds(2);
        private static readonly TimeSpan RetryMaxDelay = TimeSpan.FromSeconds(8);
        /// <summary>
        /// A server Retry-After longer than this makes SendWithRetryAsync give up on the request
        /// instead of waiting for it.
        /// </summary>
        private static readonly TimeSpan MaxRetryAfter = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Spread applied to the computed backoff: the factor falls in [0.8, 1.2), so a 2 s base
        /// delay becomes somewhere between 1.6 s and 2.4 s.
        /// </summary>
        private const double RetryJitter = 0.2;

        /// <summary>
        /// Shared with LauncherSessionManager; the constructor clears and rewrites its default
        /// headers.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly string _baseUrl;
        /// <summary>
        /// Per-app endpoints are built under this as {_appsBaseUrl}/{appId}/analytics/send/...,
        /// unlike launcher-level calls that extend _baseUrl.
        /// </summary>
        private readonly string _appsBaseUrl;
        private readonly long _launcherId;
        private readonly string _clientId;
        private readonly long _LauncherBuildId;
        /// <summary>
        /// Read once at construction, so instance methods keep this value for the object's
        /// lifetime, while TrackHardwareSurvey and TrackLauncherUpdateIfDetected read
        /// LauncherConfig.AnalyticsTrackingEnabled directly each time.
        /// </summary>
        private readonly bool _trackingEnabled;
        private readonly IUserSessionService? _userSession;
        private readonly IConnectivityService? _connectivity;
        private readonly LauncherSessionManager _sessionManager;
        /// <summary>
        /// Set by StartAppSessionAsync and cleared by TrackGameSessionEndAsync.
        /// </summary>
        private string? _currentAppId;
        private string? _currentAppTitle;
        private DateTime _sessionStartTime;
        /// <summary>
        /// Checked only by EndUserSessionAsync, so a shutdown call after Dispose sends nothing.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Ids of apps whose first-launch event the backend accepted. It stays null until the first
        /// TrackFirstLaunchIfNeededAsync call loads it from disk, and is read and written only
        /// under _firstLaunchLock.
        /// </summary>
        private HashSet<long> _firstLaunchReportedApps;
        private readonly object _firstLaunchLock = new();

        /// <summary>
        /// Both optional services may be null; without a user session every event is sent as a
        /// guest, and without connectivity no backend reachability is reported.
        /// </summary>
        public AnalyticsService(HttpClient httpClient, IUserSessionService? userSession = null, IConnectivityService? connectivity = null)
        {
            _httpClient = httpClient;
            _userSession = userSession;
            _connectivity = connectivity;
            // If BACKEND_URL is null the null-conditional yields null and concatenation keeps just
            // the path suffix, so both URLs become bare relative paths.
            _baseUrl = LauncherConfig.BACKEND_URL?.TrimEnd('/') + "/Launchers/Analytics/send";
            _appsBaseUrl = LauncherConfig.BACKEND_URL?.TrimEnd('/') + "/apps";
            _launcherId = LauncherConfig.LAUNCHER_ID;
            _clientId = LauncherConfig.CLIENT_ID;
            _LauncherBuildId = LauncherConfig.LAUNCHER_BUILD_ID;
            _trackingEnabled = LauncherConfig.AnalyticsTrackingEnabled;
            
            // Clears every default header on the injected client, including any set by other code,
            // before installing the user agent and API key used by this service.
            _httpClient.DefaultRequestHeaders.Clear();
            _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("GameLauncherClient/1.0");
            if (!string.IsNullOrEmpty(_clientId))
            {
                // The key is also added per request by CreateJsonRequest and the direct posts, so
                // requests built there carry it whatever the client defaults hold.
                _httpClient.DefaultRequestHeaders.Add("X-API-KEY", _clientId);
            }

            // ResolveUserId is passed as a delegate, so the session manager reads the current
            // sign-in state each time instead of a user id fixed at construction.
            _sessionManager = new LauncherSessionManager(
                _httpClient,
                _clientId,
                _baseUrl,
                ResolveUserId,
                _connectivity
            );
            _sessionStartTime = DateTime.UtcNow;

            // Re-report the settings snapshot whenever the user signs in so the
            // authenticated snapshot carries the user id instead of the guest id
            if (_userSession != null)
            {
                // Removed again in Dispose so the session service does not keep calling into a
                // disposed instance.
                _userSession.SessionChanged += OnUserSessionChanged;
            }

            Console.WriteLine($"[Analytics]: Configured with Backend URL: {_baseUrl}");
            Console.WriteLine($"[Analytics]: Launcher ID: {_launcherId}");
            Console.WriteLine($"[Analytics]: Launcher Build ID: {_LauncherBuildId}");
            Console.WriteLine($"[Analytics]: Session ID generated: {_sessionManager.SessionId}");
            Console.WriteLine($"[Analytics]: Guest ID: {_sessionManager.GuestId}");
        }

        /// <summary>
        /// Raised on sign-in and sign-out. The settings key includes the user or guest identity, so
        /// a changed identity forces a fresh snapshot; the hardware survey is requested for the
        /// launcher scope only, since no app id is passed.
        /// </summary>
        private void OnUserSessionChanged(object? sender, UserSessionChangedEventArgs e)
        {
            if (!_trackingEnabled) return;

            // Run on the thread pool so the event raiser is not blocked by the HTTP call; failures
            // are only logged.
            _ = Task.Run(async () =>
            {
                try
                {
                    await TrackSettingsSnapshotAsync();
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[Analytics]: Error re-sending settings snapshot after session change - {ex.Message}");
                }
            });

            TrackHardwareSurvey();
        }

        /// <summary>
        /// Returns null, which payloads treat as a guest, when the login system is off, no session
        /// service exists, the user is not authenticated or is a guest, and also when any of these
        /// checks throws.
        /// </summary>
        private string? ResolveUserId()
        {
            try
            {
                if (!LauncherManifestFunctions.IsLoginSystemEnabled)
                {
                    return null;
                }

                if (_userSession == null || !_userSession.IsAuthenticated || _userSession.IsGuest)
                {
                    return null;
                }

                return _userSession.CurrentUser?.Id;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Analytics]: Could not resolve user id, reporting as guest - {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Does nothing beyond the tracking check; the launcher session itself is owned by
        /// LauncherSessionManager.
        /// </summary>
        public async Task StartUserSessionAsync()
        {
            if (!_trackingEnabled) return;
            await Task.CompletedTask;
        }

        /// <summary>
        /// Events are sent only when appId parses as a long; a non-numeric id still updates the
        /// current-app fields but reports nothing. The session manager is notified first, then the
        /// first-launch check is awaited, and the hardware survey is started last without waiting.
        /// </summary>
        public async Task StartAppSessionAsync(string appId, string appTitle, long? appBuildId = null, string? appVersion = null)
        {
            if (!_trackingEnabled) return;
            _currentAppId = appId;
            _currentAppTitle = appTitle;

            if (long.TryParse(appId, out var parsedAppId))
            {
                await _sessionManager.OnGameStarted(parsedAppId, appTitle, appBuildId, appVersion);
                await TrackFirstLaunchIfNeededAsync(parsedAppId, appBuildId, appVersion);
                TrackHardwareSurvey(parsedAppId);
            }
        }

        /// <summary>
        /// The pending selected time is awaited here rather than sent through the fire-and-forget
        /// TrackAppEvent, so the post completes before the session manager is told the launcher is
        /// closing.
        /// </summary>
        public async Task EndUserSessionAsync()
        {
            if (_disposed) return;
            if (!_trackingEnabled) return;

            // Flush the currently selected app's accumulated active time so it
            // is persisted even if the launcher never receives the next
            // SelectedAppId change event (e.g. the process is shutting down).
            try
            {
                // Takes and zeroes the stopwatch under the selection lock; it stays stopped
                // afterwards, so no more time accrues during shutdown.
                var pendingTime = TakePendingSelectedTime();
                if (pendingTime.HasValue)
                {
                    var (appId, _, durationSeconds) = pendingTime.Value;
                    // Positional nulls fill appBuildId, appVersion, entityId and detail, leaving
                    // durationSeconds as the only extra field; this send uses the single-attempt
                    // default.
                    await SendAppEventAsync(appId, 14, null, null, null, null, durationSeconds);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Analytics]: Error flushing selected time on shutdown - {ex.Message}");
            }

            await _sessionManager.OnLauncherClosing();
        }

        /// <summary>
        /// Launcher-level click with AppId sent as null; up to MaxSendAttempts tries, and a final
        /// failure is logged by SendWithRetryAsync, never thrown.
        /// </summary>
        public async Task TrackClickAsync(string elementType, string? elementId, string? elementName, string? url = null)
        {
            if (!_trackingEnabled) return;

            var trackingUrl = _baseUrl + "/track-click";

            // Anonymous payload captured by the request factory below, so each retry serialises
            // the same values into a new request.
            var payload = new
            {
                TenantId = (long?)_launcherId,
                ClientId = _clientId,
                LauncherBuildId = _LauncherBuildId,
                GuestId = _sessionManager.GuestId,
                AppId = (long?)null,
                ElementType = elementType,
                ElementId = elementId,
                ElementName = elementName,
                Url = url
            };

            // A factory is passed instead of one request because an HttpRequestMessage cannot be
            // sent twice by HttpClient; each attempt builds its own.
            if (await SendWithRetryAsync(
                    () => CreateJsonRequest(trackingUrl, payload),
                    $"Click {elementName}"))
            {
                Console.WriteLine($"[Analytics]: Click tracked - {elementName}");
            }
        }

        /// <summary>
        /// Same as TrackClickAsync but tied to an app id, with the same retry behaviour.
        /// </summary>
        public async Task TrackAppClickAsync(long appId, string elementType, string? elementId, string? elementName, string? url = null)
        {
            if (!_trackingEnabled) return;

            var trackingUrl = _baseUrl + "/track-click";

            var payload = new
            {
                TenantId = (long?)_launcherId,
                ClientId = _clientId,
                LauncherBuildId = _LauncherBuildId,
                GuestId = _sessionManager.GuestId,
                AppId = (long?)appId,
                ElementType = elementType,
                ElementId = elementId,
                ElementName = elementName,
                Url = url
            };

            if (await SendWithRetryAsync(
                    () => CreateJsonRequest(trackingUrl, payload),
                    $"App click {elementName} (App {appId})"))
            {
                Console.WriteLine($"[Analytics]: App click tracked - {elementName} (App {appId})");
            }
        }

        public async Task TrackAppLaunchAsync(long appId, string gameName)
        {
            // A launch is reported as a click on a "play" button, not as an app event.
            await TrackAppClickAsync(appId, "button", "play", $"Launch Game - {gameName}");
        }

        public async Task TrackInstallAsync(long appId, string gameName, long? appBuildId = null, string? appVersion = null)
        {
            // Event type 3 is used for installs; the build id and version are forwarded when
            // known.
            await TrackAppEventAsync(appId, 3, gameName, appBuildId, appVersion);
        }

        public async Task TrackUninstallAsync(long appId, string gameName)
        {
            // Event type 5, with no build details.
            await TrackAppEventAsync(appId, 5, gameName);
        }

        public async Task TrackPurchaseAsync(long appId, string productName, decimal amount, string currency)
        {
            // Sent as a click whose name carries product, amount and currency; the amount is
            // formatted with the current culture by the interpolation.
            await TrackAppClickAsync(appId, "purchase", "buy", $"Purchase - {productName} - {amount} {currency}");
        }

        public async Task TrackDownloadStartedAsync(long appId, string gameName, long? appBuildId = null, string? appVersion = null)
        {
            // Event type 1 marks the start of a download.
            await TrackAppEventAsync(appId, 1, gameName, appBuildId, appVersion);
        }

        public async Task TrackDownloadCompletedAsync(long appId, string gameName, long? appBuildId = null, string? appVersion = null)
        {
            // Event type 2 marks a completed download.
            await TrackAppEventAsync(appId, 2, gameName, appBuildId, appVersion);
        }

        /// <summary>
        /// Sends event type 4 once per app across runs. The set is checked under the lock, the send
        /// happens outside it because await is not allowed in a lock, and the id is recorded only
        /// if the backend accepted the event, so a failed single-attempt send is tried again on the
        /// next launch.
        /// </summary>
        public async Task TrackFirstLaunchIfNeededAsync(long appId, long? appBuildId = null, string? appVersion = null)
        {
            if (!_trackingEnabled) return;

            try
            {
                lock (_firstLaunchLock)
                {
                    // Lazy load from the marker file on first use; a read failure yields an empty
                    // set.
                    _firstLaunchReportedApps ??= LoadFirstLaunchMarkers();
                    if (_firstLaunchReportedApps.Contains(appId))
                        return;
                }

                if (await SendAppEventAsync(appId, 4, appBuildId, appVersion))
                {
                    lock (_firstLaunchLock)
                    {
                        _firstLaunchReportedApps.Add(appId);
                        // Rewrites the whole file from the set each time an app is added.
                        SaveFirstLaunchMarkers(_firstLaunchReportedApps);
                    }
                    Console.WriteLine($"[Analytics]: First launch tracked for app {appId}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Analytics]: Error tracking first launch for app {appId} - {ex.Message}");
            }
        }

        /// <summary>
        /// Public path for generic events: uses MaxSendAttempts, unlike the single-attempt sends
        /// for first launch and shutdown time.
        /// </summary>
        public async Task TrackAppEventAsync(long appId, int eventType, string gameName, long? appBuildId = null,
            string? appVersion = null, long? entityId = null, string? detail = null, int? durationSeconds = null,
            long? fromAppBuildId = null, string? fromAppVersion = null)
        {
            if (!_trackingEnabled) return;

            if (await SendAppEventAsync(appId, eventType, appBuildId, appVersion, entityId, detail, durationSeconds,
                    fromAppBuildId, fromAppVersion, MaxSendAttempts))
            {
                Console.WriteLine($"[Analytics]: App event {eventType} tracked - {gameName} (App {appId})");
            }
        }

        /// <summary>
        /// Posts a generic app event. Returns true only when the backend accepted it.
        /// </summary>
        private async Task<bool> SendAppEventAsync(long appId, int eventType, long? appBuildId, string? appVersion,
            long? entityId = null, string? detail = null, int? durationSeconds = null,
            long? fromAppBuildId = null, string? fromAppVersion = null, int maxAttempts = 1)
        {
            // The DTO is built once and captured by the request factory, so every retry posts
            // identical values, including the user id resolved at this moment.
            var payload = new TrackAppEventDto
            {
                EventType = eventType,
                UserId = ResolveUserId(),
                GuestId = _sessionManager.GuestId,
                SessionId = _sessionManager.SessionId,
                AppBuildId = appBuildId,
                AppVersion = appVersion,
                FromAppBuildId = fromAppBuildId,
                FromAppVersion = fromAppVersion,
                Os = OsDescription,
                LauncherBuildId = _LauncherBuildId,
                EntityId = entityId,
                Detail = detail,
                DurationSeconds = durationSeconds
            };
            // Per-app endpoint, e.g. app 42 posts to {_appsBaseUrl}/42/analytics/send/track-event.
            var url = $"{_appsBaseUrl}/{appId}/analytics/send/track-event";
            return await SendWithRetryAsync(
                () => CreateJsonRequest(url, payload),
                $"App event {eventType} (App {appId})",
                maxAttempts);
        }

        /// <summary>
        /// Builds a new POST for each call with a JSON body and the API key header, so it is safe
        /// to call once per retry attempt.
        /// </summary>
        private HttpRequestMessage CreateJsonRequest<T>(string url, T payload)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = JsonContent.Create(payload),
                Headers = { { "X-API-KEY", _clientId } }
            };
            return request;
        }

        /// <summary>
        /// Single attempt with no retry and no connectivity reporting; a failure is logged and the
        /// unsent key is left in place so the next call tries again.
        /// </summary>
        public async Task TrackSettingsSnapshotAsync()
        {
            if (!_trackingEnabled) return;

            try
            {
                var settings = SettingsManager.Settings;
                // The stored setting is an index into the known resolutions, turned into width and
                // height for a "WIDTHxHEIGHT" string.
                var (width, height) = WindowResolution.GetResolutionDimensionsByIndex(settings.CurrentResolution);
                
                // Map enum values to string representations
                string onAppLaunchAction = settings.OnAppLaunchAction switch
                {
                    1 => "minimize",
                    2 => "close",
                    _ => "keep-open"
                };

                // Example of the download cap: 2.3 is sent as 3, 0.5 as 1, and 0 or a negative
                // value as 0.
                var snapshot = new LauncherSettingsSnapshotDto
                {
                    UserId = ResolveUserId(),
                    GuestId = _sessionManager.GuestId,
                    LauncherBuildId = _LauncherBuildId,
                    Language = settings.Language,
                    Resolution = $"{width}x{height}",
                    OnAppLaunchAction = onAppLaunchAction,
                    UseDefaultInstallLocation = settings.UseDefaultInstallLocation,
                    // The setting stores a decimal cap, so round up: any configured
                    // cap must report a non-zero cap rather than "unlimited"
                    MaxDownloadSpeedMBps = settings.MaxDownloadSpeedMBps <= 0
                        ? 0
                        : (int)Math.Ceiling(settings.MaxDownloadSpeedMBps),
                    AutoLogin = settings.AutoLogin
                };

                // Only send a snapshot once the settings actually changed (or after a sign-in)
                var identity = !string.IsNullOrEmpty(snapshot.UserId) ? snapshot.UserId : "GUEST_" + snapshot.GuestId;
                // A plain concatenated key, not a cryptographic hash; any change in identity or in
                // one of the reported settings produces a different string and so a new send.
                var snapshotHash = $"{identity}|{snapshot.Language}|{snapshot.Resolution}|" +
                                   $"{snapshot.OnAppLaunchAction}|{snapshot.UseDefaultInstallLocation}|" +
                                   $"{snapshot.MaxDownloadSpeedMBps}|{snapshot.AutoLogin}";
                // The lock only guards reading and writing the key, not the send, and the key is
                // stored only after a successful response. It is static and in memory, so the
                // first snapshot of each process is always sent.
                lock (_settingsSnapshotLock)
                {
                    if (snapshotHash == _lastSettingsSnapshotHash)
                        return;
                }

                // Posted directly instead of through SendWithRetryAsync, so transient failures are
                // not retried here.
                using var request = new HttpRequestMessage(HttpMethod.Post, $"{_baseUrl}/settings-snapshot");
                request.Content = JsonContent.Create(snapshot);
                request.Headers.Add("X-API-KEY", _clientId);

                using var response = await _httpClient.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    lock (_settingsSnapshotLock)
                    {
                        _lastSettingsSnapshotHash = snapshotHash;
                    }
                    Console.WriteLine($"[Analytics]: Settings snapshot tracked");
                }
                else
                {
                    Console.WriteLine($"[Analytics]: Error tracking settings snapshot - {response.StatusCode}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Analytics]: Error tracking settings snapshot - {ex.Message}");
            }
        }

        /// <summary>
        /// Posts the user's launcher hardware snapshot (launcher-scoped).
        /// </summary>
        public Task TrackLauncherHardwareAsync(HardwareSnapshotDto snapshot)
        {
            // The launcher scope key lets HardwareSurveyMarker track the last sent payload
            // separately from each app's scope.
            return SendHardwareSnapshotAsync(
                snapshot,
                HardwareSurveyMarker.LauncherScope(_launcherId),
                $"{_baseUrl}/hardware-snapshot",
                $"launcher {_launcherId}");
        }

        /// <summary>
        /// Posts a per-game hardware snapshot (app frametimes, drives, audio).
        /// </summary>
        public Task TrackAppHardwareAsync(long appId, HardwareSnapshotDto snapshot)
        {
            // Each app gets its own scope, so one app's unchanged snapshot does not block another
            // app's.
            return SendHardwareSnapshotAsync(
                snapshot,
                HardwareSurveyMarker.AppScope(appId),
                $"{_appsBaseUrl}/{appId}/analytics/send/hardware-snapshot",
                $"app {appId}");
        }

        /// <summary>
        /// Posts a hardware snapshot, skipping the request entirely when the
        /// payload is unchanged since the last successful send for the scope.
        /// </summary>
        private async Task SendHardwareSnapshotAsync(HardwareSnapshotDto snapshot, string scope, string url,
            string label)
        {
            // Checked before any work so a disabled instance sends nothing even when called
            // directly.
            if (!_trackingEnabled) return;

            try
            {
                // Identity fields are written into the caller's snapshot before hashing, so they
                // are part of what ComputeHash sees; a sign-in changes the input even when the
                // hardware is the same.
                snapshot.UserId = ResolveUserId();
                snapshot.GuestId = _sessionManager.GuestId;
                snapshot.LauncherBuildId = _LauncherBuildId;

                var hash = HardwareSurveyCollector.ComputeHash(snapshot);
                // Returns early when HardwareSurveyMarker reports that this hash is not to be sent
                // for the scope.
                if (!HardwareSurveyMarker.ShouldSend(scope, hash))
                    return;

                using var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Content = JsonContent.Create(snapshot);
                request.Headers.Add("X-API-KEY", _clientId);

                using var response = await _httpClient.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    // Marked only after success, so a rejected or failed post is attempted again
                    // on the next survey.
                    HardwareSurveyMarker.MarkSent(scope, hash);
                    Console.WriteLine($"[Analytics]: Hardware snapshot tracked for {label}");
                }
                else
                {
                    Console.WriteLine($"[Analytics]: Error tracking hardware snapshot for {label} - {response.StatusCode}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Analytics]: Error tracking hardware snapshot for {label} - {ex.Message}");
            }
        }

        /// <summary>
        /// Reports that the launcher build changed (check, install, or rollback).
        /// </summary>
        public async Task<bool> TrackLauncherUpdateAsync(long fromBuildId)
        {
            // Returns whether the backend accepted the event so TrackLauncherUpdateIfDetected
            // decides whether to advance its stored build id.
            if (!_trackingEnabled) return false;

            try
            {
                var payload = new TrackLauncherEventDto
                {
                    EventType = 1, // Update
                    UserId = ResolveUserId(),
                    GuestId = _sessionManager.GuestId,
                    SessionId = _sessionManager.SessionId,
                    FromLauncherBuildId = fromBuildId,
                    LauncherBuildId = _LauncherBuildId,
                    Os = OsDescription
                };

                // Single attempt; a failure returns false and the update is detected again on a
                // later check.
                using var request = new HttpRequestMessage(HttpMethod.Post, _baseUrl + "/track-event");
                request.Content = JsonContent.Create(payload);
                request.Headers.Add("X-API-KEY", _clientId);

                using var response = await _httpClient.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    Console.WriteLine($"[Analytics]: Launcher update tracked - build {fromBuildId} to {_LauncherBuildId}");
                    return true;
                }
                else
                {
                    Console.WriteLine($"[Analytics]: Error tracking launcher update - {response.StatusCode}");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Analytics]: Error tracking launcher update - {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Fire-and-forget helper for UI code: nothing happens when no service is registered, and
        /// the tracking check is left to the instance methods. When elementName is null the element
        /// id is used as the name.
        /// </summary>
        public static void TrackUiClick(string elementType, string elementId, string? elementName = null, string? url = null, long? appId = null)
        {
            var analytics = App.AnalyticsService;
            if (analytics == null) return;

            _ = Task.Run(async () =>
            {
                try
                {
                    if (appId.HasValue)
                    {
                        await analytics.TrackAppClickAsync(appId.Value, elementType, elementId, elementName ?? elementId, url);
                    }
                    else
                    {
                        await analytics.TrackClickAsync(elementType, elementId, elementName ?? elementId, url);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[Analytics]: Error tracking UI click {elementType}:{elementId} - {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Fire-and-forget: tracks a generic app event for the given app.
        /// </summary>
        public static void TrackAppEvent(long appId, int eventType, string name, long? appBuildId = null,
            string? appVersion = null, long? entityId = null, string? detail = null, int? durationSeconds = null)
        {
            // Fire-and-forget wrapper over TrackAppEventAsync, so the event keeps its
            // three-attempt retry while the caller returns at once.
            var analytics = App.AnalyticsService;
            if (analytics == null) return;

            _ = Task.Run(async () =>
            {
                try
                {
                    await analytics.TrackAppEventAsync(appId, eventType, name, appBuildId, appVersion, entityId, detail,
                        durationSeconds);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[Analytics]: Error tracking app event {eventType} for app {appId} - {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Guards every static selected-time field and the stopwatch; UI callers and the flush
        /// timer both take it.
        /// </summary>
        private static readonly object _selectedTimeLock = new();
        /// <summary>
        /// Runs only while an app is selected and tracking is not paused; every flush resets and
        /// stops it.
        /// </summary>
        private static readonly Stopwatch _selectedStopwatch = new();
        /// <summary>
        /// Interval of the periodic flush, so a long uninterrupted selection is still reported in
        /// pieces.
        /// </summary>
        private static readonly TimeSpan SelectedTimeSafetyFlushInterval = TimeSpan.FromMinutes(15);
        /// <summary>
        /// Intervals shorter than this are dropped: 4.9 s truncates to 4 and is not sent, while 5 s
        /// is.
        /// </summary>
        private const int MinSelectedSeconds = 5;
        /// <summary>
        /// Upper cap: a 13-hour interval is reported as 43200 seconds.
        /// </summary>
        private const int MaxSelectedSeconds = 43200; // 12 hours
        /// <summary>
        /// Null means no app is selected, in which case flushes report nothing.
        /// </summary>
        private static long? _selectedAppId;
        private static string? _selectedAppTitle;
        /// <summary>
        /// Set by PauseSelectedTimeTracking and cleared by ResumeSelectedTimeTracking; while true,
        /// selection changes and timer ticks do not start the stopwatch.
        /// </summary>
        private static bool _selectedTimePaused;
        /// <summary>
        /// Created once by the first selection change that passes the same-id check, then shared
        /// for the rest of the process.
        /// </summary>
        private static Timer? _selectedTimeFlushTimer;
        /// <summary>
        /// Static, so it is shared by every instance and lasts only as long as the process.
        /// </summary>
        private static string? _lastSettingsSnapshotHash;

        /// <summary>
        /// Records change in the currently selected/viewed app. Flushes active time for the previous app (if any) with event type 14.
        /// Resumes tracking for the new app.
        /// </summary>
        public static void OnSelectedAppChanged(long? appId, string? title)
        {
            lock (_selectedTimeLock)
            {
                // Same id, including null to null, returns without flushing, so the stopwatch
                // keeps running for the current app.
                if (_selectedAppId == appId) return;

                // The previous app's time is reported before the fields change, so it is
                // attributed to the app that was actually shown.
                FlushSelectedTimeLocked();

                _selectedAppId = appId;
                _selectedAppTitle = title;
                // Reset also stops the stopwatch; it is started again only for a real app while
                // not paused, so selecting null leaves it stopped.
                _selectedStopwatch.Reset();
                if (appId.HasValue && !_selectedTimePaused)
                {
                    _selectedStopwatch.Start();
                }

                // Start the safety flush timer on the first selection
                _selectedTimeFlushTimer ??= new Timer(_ =>
                {
                    // Example with one app selected for 40 minutes: ticks at 15 and 30 report 900
                    // s each, and the next change or pause reports the remaining 600 s.
                    lock (_selectedTimeLock)
                    {
                        // Flushing resets and stops the stopwatch, so it is restarted just after
                        // when an app is still selected and tracking is not paused.
                        FlushSelectedTimeLocked();
                        if (_selectedAppId.HasValue && !_selectedTimePaused)
                        {
                            _selectedStopwatch.Start();
                        }
                    }
                }, null, SelectedTimeSafetyFlushInterval, SelectedTimeSafetyFlushInterval);
            }
        }

        /// <summary>
        /// Returns the currently selected app id and title without modifying state. Used to flush on demand (sign out, close).
        /// </summary>
        public static (long? appId, string? title) GetSelectedApp()
        {
            // Read under the lock so id and title come from the same selection.
            lock (_selectedTimeLock)
            {
                return (_selectedAppId, _selectedAppTitle);
            }
        }

        /// <summary>
        /// Pause tracking (e.g. intro video or minimized)
        /// </summary>
        public static void PauseSelectedTimeTracking()
        {
            // A second pause is a no-op. The time up to the pause is flushed, which also leaves
            // the stopwatch stopped until resume.
            lock (_selectedTimeLock)
            {
                if (_selectedTimePaused) return;
                _selectedTimePaused = true;
                FlushSelectedTimeLocked();
            }
        }

        /// <summary>
        /// Resume tracking when app becomes visible again
        /// </summary>
        public static void ResumeSelectedTimeTracking()
        {
            lock (_selectedTimeLock)
            {
                // Restart zeroes and starts in one step, so nothing from before the pause is
                // counted twice; with no app selected it stays stopped.
                if (!_selectedTimePaused) return;
                _selectedTimePaused = false;
                if (_selectedAppId.HasValue)
                {
                    _selectedStopwatch.Restart();
                }
            }
        }

        /// <summary>
        /// Takes the currently accumulated active time for the selected app and
        /// resets the stopwatch. Returns null when there is
        /// nothing worth reporting (no app selected or less than 5 seconds).
        /// </summary>
        private static (long appId, string title, int durationSeconds)? TakePendingSelectedTime()
        {
            // Same rules as FlushSelectedTimeLocked, but it returns the interval so the caller can
            // await the send instead of firing it off. The stopwatch is left stopped.
            lock (_selectedTimeLock)
            {
                var elapsed = _selectedStopwatch.Elapsed;
                // The cast truncates, so 5.9 s counts as 5 and 4.9 s as 4.
                var seconds = (int)elapsed.TotalSeconds;

                _selectedStopwatch.Reset();

                if (!_selectedAppId.HasValue || seconds < MinSelectedSeconds)
                {
                    return null;
                }

                // The title falls back to an empty string, and the duration is clamped to
                // MaxSelectedSeconds.
                return (_selectedAppId.Value, _selectedAppTitle ?? string.Empty, Math.Min(seconds, MaxSelectedSeconds));
            }
        }

        /// <summary>
        /// Must run with _selectedTimeLock held; each caller in this class calls it inside that
        /// lock. The stopwatch is zeroed even when nothing is reported, so short intervals are
        /// discarded, not carried over.
        /// </summary>
        private static void FlushSelectedTimeLocked()
        {
            var elapsed = _selectedStopwatch.Elapsed;
            var seconds = (int)elapsed.TotalSeconds;

            // Reset for the next interval regardless
            _selectedStopwatch.Reset();

            if (!_selectedAppId.HasValue || seconds < MinSelectedSeconds)
            {
                return;
            }

            var appId = _selectedAppId.Value;
            var gameName = _selectedAppTitle ?? string.Empty;
            var durationSeconds = Math.Min(seconds, MaxSelectedSeconds);

            // Fire-and-forget analytics event
            TrackAppEvent(appId, 14, gameName, durationSeconds: durationSeconds);
        }

        /// <summary>
        /// Fire-and-forget wrapper; does nothing when no service is registered.
        /// </summary>
        public static void TrackSettingsSnapshot()
        {
            var analytics = App.AnalyticsService;
            if (analytics == null) return;

            _ = Task.Run(async () =>
            {
                try
                {
                    await analytics.TrackSettingsSnapshotAsync();
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[Analytics]: Error tracking settings snapshot - {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Fire-and-forget: collects a hardware snapshot and tracks it. The
        /// launcher scope is refreshed when no appId is given, the app scope
        /// when an appId is provided. Skipped when tracking is disabled so no
        /// hardware probing work is done either.
        /// </summary>
        public static void TrackHardwareSurvey(long? appId = null)
        {
            var analytics = App.AnalyticsService;
            if (analytics == null) return;
            // Reads the live config here, not the instance flag, so collection is skipped without
            // starting a task.
            if (!LauncherConfig.AnalyticsTrackingEnabled) return;

            _ = Task.Run(async () =>
            {
                try
                {
                    // Collection also runs on the thread pool; a null settings object passes a
                    // null install folder.
                    var snapshot = HardwareSurveyCollector.Collect(SettingsManager.Settings?.CustomInstallFolder);
                    if (appId.HasValue)
                    {
                        await analytics.TrackAppHardwareAsync(appId.Value, snapshot);
                    }
                    else
                    {
                        await analytics.TrackLauncherHardwareAsync(snapshot);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[Analytics]: Error tracking hardware survey - {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Detects the launcher build changing and tracks an update event. The
        /// last known build id is stored locally so check, install and
        /// rollback transitions are all counted, including one install across
        /// a period without internet. The event is sent off the calling thread.
        /// </summary>
        public static void TrackLauncherUpdateIfDetected()
        {
            // Compares the build id stored on disk with the running build. Invalid ids skip
            // everything, disabled tracking only refreshes the stored value, a missing value seeds
            // it, an equal value means no change, and a differing value is reported before the
            // stored id is advanced.
            try
            {
                var currentBuildId = LauncherConfig.LAUNCHER_BUILD_ID;
                var launcherId = LauncherConfig.LAUNCHER_ID;

                // Zero or negative ids, for example an unset launcher id, make the whole check a
                // no-op.
                if (currentBuildId <= 0 || launcherId <= 0)
                    return;

                if (!LauncherConfig.AnalyticsTrackingEnabled)
                {
                    // Keep the marker current while tracking is off so the first
                    // change recorded after opting back in is reported correctly
                    LauncherBuildMarker.WriteBuildId(launcherId, currentBuildId);
                    return;
                }

                var previousBuildId = LauncherBuildMarker.ReadBuildId(launcherId);
                if (previousBuildId == null)
                {
                    // No change has ever been recorded, seed the marker so every
                    // later change counts as one update
                    LauncherBuildMarker.WriteBuildId(launcherId, currentBuildId);
                    return;
                }

                // Same build as last recorded: nothing to report.
                if (previousBuildId.Value == currentBuildId)
                    return;

                var analytics = App.AnalyticsService;
                // Without a registered service the marker is not advanced, so the change is
                // detected again on a later call.
                if (analytics == null) return;

                _ = Task.Run(async () =>
                {
                    try
                    {
                        // The old build id is taken from the marker; the new one is the instance's
                        // own build id.
                        bool sent = await analytics.TrackLauncherUpdateAsync(previousBuildId.Value);
                        if (sent)
                        {
                            // Only advance the marker once the event reached the
                            // backend, so an offline update is reported on the
                            // next successful check
                            LauncherBuildMarker.WriteBuildId(launcherId, currentBuildId);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"[Analytics]: Error tracking launcher update - {ex.Message}");
                    }
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Analytics]: Error detecting launcher update - {ex.Message}");
            }
        }

        /// <summary>
        /// Plain text file in the data directory holding one app id per line.
        /// </summary>
        private static string GetFirstLaunchMarkersPath()
        {
            return Path.Combine(Utility.GetDataDirectory(), ".firstlaunches");
        }

        /// <summary>
        /// Lines that do not parse as a long are skipped; a missing file or any read error gives an
        /// empty set, so those apps may report a first launch again.
        /// </summary>
        private static HashSet<long> LoadFirstLaunchMarkers()
        {
            try
            {
                var path = GetFirstLaunchMarkersPath();
                if (!File.Exists(path))
                    return new HashSet<long>();

                var result = new HashSet<long>();
                foreach (var line in File.ReadAllLines(path))
                {
                    if (long.TryParse(line.Trim(), out var id))
                        result.Add(id);
                }
                return result;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Analytics]: Could not load first-launch markers - {ex.Message}");
                return new HashSet<long>();
            }
        }

        /// <summary>
        /// Writes ids as plain invariant digits so LoadFirstLaunchMarkers can parse them back;
        /// write errors are logged and the in-memory set stays as it is.
        /// </summary>
        private static void SaveFirstLaunchMarkers(HashSet<long> markers)
        {
            try
            {
                var lines = new List<string>();
                foreach (var id in markers)
                {
                    lines.Add(id.ToString(CultureInfo.InvariantCulture));
                }
                File.WriteAllLines(GetFirstLaunchMarkersPath(), lines);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Analytics]: Could not save first-launch markers - {ex.Message}");
            }
        }

        /// <summary>
        /// Reported as a click, not an app event, with the duration in the element name: a
        /// 90-second session reads "1.5 min". startTime is subtracted from UtcNow, so it has to be
        /// a UTC time.
        /// </summary>
        public async Task TrackGameSessionEndAsync(string appId, string appTitle, DateTime startTime)
        {
            if (!_trackingEnabled) return;

            var duration = DateTime.UtcNow - startTime;
            await TrackClickAsync("session", "game-end", $"Session ended: {appTitle} - {duration.TotalMinutes:F1} min");
            _currentAppId = null;
            _currentAppTitle = null;
            
            // The session manager is told the game stopped after the end click has been sent or
            // has failed.
            await _sessionManager.OnGameStopped();
        }

        /// <summary>
        /// Sends a request with bounded retry-and-backoff for transient
        /// failures and HTTP 429.
        /// </summary>
        private async Task<bool> SendWithRetryAsync(Func<HttpRequestMessage> createRequest, string label,
            int maxAttempts = MaxSendAttempts)
        {
            // Attempts are counted from 1, and the loop leaves only through a return: on success,
            // a non-retryable result, running out of attempts, or an over-long Retry-After.
            for (var attempt = 1; ; attempt++)
            {
                TimeSpan? retryAfter = null;
                string failure;

                try
                {
                    using var request = createRequest();
                    using var response = await _httpClient.SendAsync(request);
                    // Every response, including error statuses, is passed to the connectivity
                    // service so it knows the backend answered.
                    _connectivity?.ReportBackendResponse(response.StatusCode);

                    if (response.IsSuccessStatusCode)
                        return true;

                    // For example 400, 401 or 404 give up at once; 3xx also lands here, since only
                    // 2xx counts as success.
                    if (!IsRetryableStatus(response.StatusCode))
                    {
                        Console.WriteLine($"[Analytics]: {label} rejected with {(int)response.StatusCode}, not retrying");
                        return false;
                    }

                    retryAfter = GetRetryAfter(response);
                    failure = $"status {(int)response.StatusCode}";
                }
                catch (HttpRequestException ex)
                {
                    _connectivity?.ReportBackendUnreachable();
                    failure = ex.Message;
                }
                catch (TaskCanceledException)
                {
                    _connectivity?.ReportBackendUnreachable();
                    failure = "timeout";
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[Analytics]: {label} failed, not retrying - {ex.Message}");
                    return false;
                }

                // With the default of 3, the third failure ends here; with maxAttempts 1 the first
                // failure does.
                if (attempt >= maxAttempts)
                {
                    Console.WriteLine($"[Analytics]: {label} failed after {attempt} attempt(s) - {failure}");
                    return false;
                }

                // A Retry-After longer than the allowed maximum drops the request
                if (retryAfter > MaxRetryAfter)
                {
                    Console.WriteLine($"[Analytics]: {label} dropped, server asked to wait {retryAfter.Value.TotalSeconds:F0}s - {failure}");
                    return false;
                }

                var delay = GetRetryDelay(attempt, retryAfter);
                Console.WriteLine($"[Analytics]: {label} attempt {attempt} failed ({failure}), retrying in {delay.TotalSeconds:F1}s");
                await Task.Delay(delay);
            }
        }

        /// <summary>
        /// 408 and 429 plus 5xx are transient and worth retrying; 4xx otherwise means the request itself is wrong
        /// </summary>
        private static bool IsRetryableStatus(HttpStatusCode statusCode)
        {
            // 408, 429, 500 and 503 are retried; 400, 403 and 404 are not.
            int code = (int)statusCode;
            return code == 408 || code == 429 || code >= 500;
        }

        /// <summary>
        /// Reads Retry-After, either as delay seconds or an absolute date
        /// </summary>
        private static TimeSpan? GetRetryAfter(HttpResponseMessage response)
        {
            // A delta form is used as is, clamped to zero when negative.
            if (response.Headers.RetryAfter?.Delta is TimeSpan delta)
                return delta < TimeSpan.Zero ? TimeSpan.Zero : delta;

            // A date form is turned into the time left from now; a date already past gives zero.
            if (response.Headers.RetryAfter?.Date is DateTimeOffset date)
            {
                var wait = date - DateTimeOffset.UtcNow;
                return wait < TimeSpan.Zero ? TimeSpan.Zero : wait;
            }

            return null;
        }

        /// <summary>
        /// Exponential backoff (2s, 4s, 8s) with ±20 % jitter, honouring Retry-After when it asks longer
        /// </summary>
        private static TimeSpan GetRetryDelay(int attempt, TimeSpan? retryAfter)
        {
            // Attempt 1 gives 2000 ms, attempt 2 gives 4000 ms, and attempt 3 or later is capped
            // at 8000 ms.
            double baseMs = Math.Min(RetryBaseDelay.TotalMilliseconds * Math.Pow(2, attempt - 1), RetryMaxDelay.TotalMilliseconds);
            // NextDouble is in [0, 1), so the factor is in [0.8, 1.2).
            double jitter = 1.0 + ((Random.Shared.NextDouble() * 2.0) - 1.0) * RetryJitter;
            var delay = TimeSpan.FromMilliseconds(baseMs * jitter);
            // The larger value wins, and Retry-After is used without jitter: a 5 s header beats a
            // computed 3.9 s delay.
            return retryAfter.HasValue && retryAfter.Value > delay ? retryAfter.Value : delay;
        }

        /// <summary>
        /// Unsubscribes from the session service and disposes the session manager; the injected
        /// HttpClient and the static selected-time state are left as they are.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
            if (_userSession != null)
            {
                _userSession.SessionChanged -= OnUserSessionChanged;
            }
            _sessionManager?.Dispose();
        }

        /// <summary>
        /// Read once per process and sent as the Os field on app and launcher events.
        /// </summary>
        private static readonly string OsDescription = RuntimeInformation.OSDescription;
        /// <summary>
        /// Static, matching the static key it guards, so every instance compares and stores the
        /// settings key under the same lock.
        /// </summary>
        private static readonly object _settingsSnapshotLock = new();
    }
}
