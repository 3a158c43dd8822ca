/*
 * Tracks which apps and DLCs the signed-in player owns. Ownership is held as two id sets plus the
 * raw entitlement list, all guarded by one lock. Queries read only the sets. Backend refreshes,
 * key redemptions and a per-launcher disk cache replace or extend this state and then raise
 * EntitlementsChanged. A cached file is applied only when it belongs to the current user id, and a
 * failed refresh keeps whatever state is already loaded. A non-guest sign-in reloads the cache and
 * refreshes in the background; any other session change clears all state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using GameLauncher.Models.Patcher;
using GameLauncher.Services.Session;
using GameLauncher.Utilities;

namespace GameLauncher.Services.Licensing
{
    using App = global::GameLauncher.App;
    /// <summary>
    /// Player entitlement snapshot returned by the licensing backend.
    /// </summary>
    public sealed class PlayerEntitlementDto
    {
        [JsonPropertyName("appId")] public long AppId { get; set; }
        /// <summary>
        /// When present, the entitlement counts only as DLC ownership; AddToSets then does not add
        /// AppId to the owned apps.
        /// </summary>
        [JsonPropertyName("dlcId")] public long? DlcId { get; set; }
        [JsonPropertyName("source")] public string Source { get; set; } = string.Empty;
        [JsonPropertyName("targetTitle")] public string TargetTitle { get; set; } = string.Empty;
        [JsonPropertyName("grantedAt")] public DateTimeOffset GrantedAt { get; set; }
    }

    /// <summary>
    /// Result of applying a license key through the backend redeem flow.
    /// </summary>
    public sealed class RedeemKeyResult
    {
        public bool IsSuccess { get; set; }
        /// <summary>
        /// Either a fixed code set here, for a missing session or an exception, or the backend's
        /// own code, which may be null.
        /// </summary>
        public string? ErrorCode { get; set; }
        public string? ErrorMessage { get; set; }
        public PlayerEntitlementDto? Entitlement { get; set; }
    }

    /// <summary>
    /// Loads what the authenticated player owns and keeps an ownership snapshot in memory + disk.
    /// </summary>
    public sealed class EntitlementService : IEntitlementService
    {
        /// <summary>
        /// Camel-case naming shapes the anonymous request bodies, and case-insensitive reading lets
        /// replies parse regardless of property casing; explicit JsonPropertyName attributes take
        /// precedence over the policy.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true
        };

        private readonly HttpClient _httpClient;
        private readonly IUserSessionService _sessionService;
        /// <summary>
        /// Trailing slashes are trimmed so that paths are appended with exactly one slash; the
        /// value is empty when no backend URL is configured.
        /// </summary>
        private readonly string _backendUrl;
        private readonly string _clientId;
        private readonly long _launcherId;

        /// <summary>
        /// Guards the two id sets and the _entitlements field together; every read and write of
        /// them in this class happens inside this lock.
        /// </summary>
        private readonly object _stateLock = new();
        private readonly HashSet<long> _ownedAppIds = new();
        private readonly HashSet<long> _ownedDlcIds = new();
        /// <summary>
        /// Not readonly because ReplaceState and session clearing swap in a new list instead of
        /// clearing the existing one.
        /// </summary>
        private List<PlayerEntitlementDto> _entitlements = new();

        public event EventHandler? EntitlementsChanged;

        public EntitlementService(HttpClient httpClient, IUserSessionService sessionService)
        {
            _httpClient = httpClient;
            _sessionService = sessionService;
            _backendUrl = LauncherConfig.BACKEND_URL?.TrimEnd('/') ?? string.Empty;
            _clientId = LauncherConfig.CLIENT_ID ?? string.Empty;
            _launcherId = LauncherConfig.LAUNCHER_ID;

            // Sign-in and sign-out events drive loading and clearing of ownership through
            // OnSessionChanged.
            _sessionService.SessionChanged += OnSessionChanged;

            App.LogErrorToFile($"[EntitlementService] Initialized with BackendURL={_backendUrl}, LauncherId={_launcherId}");
        }

        /// <summary>
        /// Reflects only entitlements without a DlcId; owning a DLC does not mark its parent app as
        /// owned here.
        /// </summary>
        public bool IsAppOwned(long appId)
        {
            lock (_stateLock)
            {
                return _ownedAppIds.Contains(appId);
            }
        }

        public bool IsDlcOwned(long dlcId)
        {
            lock (_stateLock)
            {
                return _ownedDlcIds.Contains(dlcId);
            }
        }

        /// <summary>
        /// Loads the local ownership cache, then refreshes from the backend when a player session is authenticated.
        /// </summary>
        public async Task InitializeAsync()
        {
            // The cache loads first so that ownership is available even if the refresh below
            // fails; LoadCacheAsync ignores a cache that belongs to another user.
            await LoadCacheAsync();

            if (!HasPlayerSession())
            {
                return;
            }

            await RefreshAsync();
        }

        /// <summary>
        /// Posts the session access token to the entitlements endpoint. On a successful reply with
        /// a result, it replaces all in-memory state, saves the cache and raises
        /// EntitlementsChanged. It returns false without touching state when there is no player
        /// session, on an HTTP or API failure, or on any exception.
        /// </summary>
        public async Task<bool> RefreshAsync()
        {
            try
            {
                if (!HasPlayerSession())
                {
                    App.LogErrorToFile("[EntitlementService] RefreshAsync: no authenticated player session, skipping");
                    return false;
                }

                var url = $"{_backendUrl}/Licensing/my-entitlements";
                using var request = new HttpRequestMessage(HttpMethod.Post, url);
                // The client id goes in the API key header, while the player's identity travels in
                // the body as the access token; the null-forgiving operator relies on
                // HasPlayerSession having checked CurrentSession.
                request.Headers.Add("X-API-KEY", _clientId);
                request.Content = new StringContent(
                    JsonSerializer.Serialize(new { accessToken = _sessionService.CurrentSession!.AccessToken }, JsonOptions),
                    Encoding.UTF8,
                    "application/json");

                var response = await _httpClient.SendAsync(request);
                var responseContent = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    App.LogErrorToFile($"[EntitlementService] RefreshAsync failed ({response.StatusCode}); keeping last known good state");
                    return false;
                }

                var apiResponse = JsonSerializer.Deserialize<LicensingApiResponse<List<PlayerEntitlementDto>>>(responseContent, JsonOptions);
                // Only a null result is rejected; a successful empty list passes and clears all
                // ownership.
                if (apiResponse?.IsSuccess != true || apiResponse.Result == null)
                {
                    App.LogErrorToFile("[EntitlementService] RefreshAsync: unsuccessful response; keeping last known good state");
                    return false;
                }

                // State is replaced before saving, so the cache holds this response.
                // SaveCacheAsync swallows its own errors, so a failed save still returns true, and
                // the event fires after the save attempt.
                ReplaceState(apiResponse.Result);
                await SaveCacheAsync();

                App.LogErrorToFile($"[EntitlementService] RefreshAsync: {apiResponse.Result.Count} entitlements loaded");
                EntitlementsChanged?.Invoke(this, EventArgs.Empty);
                return true;
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[EntitlementService] RefreshAsync error: {ex.Message}; keeping last known good state");
                return false;
            }
        }

        /// <summary>
        /// Posts the access token and key to the redeem endpoint. On success it appends the
        /// returned entitlement to the current state without a full refresh, saves the cache and
        /// raises EntitlementsChanged. Every outcome is returned as a RedeemKeyResult and never as
        /// an exception.
        /// </summary>
        public async Task<RedeemKeyResult> RedeemKeyAsync(string licenseKey)
        {
            try
            {
                if (!HasPlayerSession())
                {
                    return new RedeemKeyResult { IsSuccess = false, ErrorCode = "LICENSING.INVALID_SESSION" };
                }

                var url = $"{_backendUrl}/Licensing/redeem";
                using var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Headers.Add("X-API-KEY", _clientId);
                request.Content = new StringContent(
                    JsonSerializer.Serialize(new { accessToken = _sessionService.CurrentSession!.AccessToken, licenseKey }, JsonOptions),
                    Encoding.UTF8,
                    "application/json");

                var response = await _httpClient.SendAsync(request);
                var responseContent = await response.Content.ReadAsStringAsync();
                // Deserialized before the status check so that the backend's error code is passed
                // on from failure replies too; a body that is not JSON throws and is reported as
                // LICENSING.NETWORK_ERROR.
                var apiResponse = JsonSerializer.Deserialize<LicensingApiResponse<PlayerEntitlementDto>>(responseContent, JsonOptions);

                if (!response.IsSuccessStatusCode || apiResponse?.IsSuccess != true || apiResponse.Result == null)
                {
                    App.LogErrorToFile($"[EntitlementService] RedeemKeyAsync failed ({response.StatusCode}): {apiResponse?.ErrorCode}");
                    // Only the first backend error message is kept.
                    return new RedeemKeyResult
                    {
                        IsSuccess = false,
                        ErrorCode = apiResponse?.ErrorCode,
                        ErrorMessage = apiResponse?.ErrorMessages?.FirstOrDefault()
                    };
                }

                lock (_stateLock)
                {
                    // The list keeps each redeemed entry as given, while the sets ignore an id
                    // that is already owned.
                    _entitlements.Add(apiResponse.Result);
                    AddToSets(apiResponse.Result);
                }
                await SaveCacheAsync();

                App.LogErrorToFile($"[EntitlementService] Key redeemed: app {apiResponse.Result.AppId}, dlc {apiResponse.Result.DlcId}");
                EntitlementsChanged?.Invoke(this, EventArgs.Empty);

                return new RedeemKeyResult { IsSuccess = true, Entitlement = apiResponse.Result };
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[EntitlementService] RedeemKeyAsync error: {ex.Message}");
                return new RedeemKeyResult { IsSuccess = false, ErrorCode = "LICENSING.NETWORK_ERROR", ErrorMessage = ex.Message };
            }
        }

        /// <summary>
        /// All four conditions are required; guests, and signed-in users lacking either a session
        /// or a user object, count as no player session.
        /// </summary>
        private bool HasPlayerSession()
        {
            return _sessionService.IsAuthenticated
                   && !_sessionService.IsGuest
                   && _sessionService.CurrentSession != null
                   && _sessionService.CurrentUser != null;
        }

        private void OnSessionChanged(object? sender, UserSessionChangedEventArgs e)
        {
            // The work runs in the background and its task is discarded, so the handler returns
            // immediately; both steps catch their own exceptions.
            if (e.IsAuthenticated && !e.IsGuest)
            {
                _ = Task.Run(async () =>
                {
                    await LoadCacheAsync();
                    await RefreshAsync();
                });
                return;
            }

            // Any other change, such as a sign-out or a guest session, drops all ownership in
            // memory. The disk file stays and is applied again only when its own user id signs in.
            lock (_stateLock)
            {
                _entitlements = new List<PlayerEntitlementDto>();
                _ownedAppIds.Clear();
                _ownedDlcIds.Clear();
            }

            App.LogErrorToFile("[EntitlementService] Session cleared; entitlements locked until next sign in");
            EntitlementsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ReplaceState(List<PlayerEntitlementDto> entitlements)
        {
            lock (_stateLock)
            {
                // Keeps the passed list itself rather than a copy, and rebuilds the sets from
                // scratch so that ids from the previous state do not linger.
                _entitlements = entitlements;
                _ownedAppIds.Clear();
                _ownedDlcIds.Clear();

                foreach (var entitlement in entitlements)
                {
                    AddToSets(entitlement);
                }
            }
        }

        private void AddToSets(PlayerEntitlementDto entitlement)
        {
            // Example: {appId 10, dlcId 7} adds only 7 to the DLC set, while {appId 10, dlcId
            // null} adds 10 to the app set.
            if (entitlement.DlcId.HasValue)
            {
                _ownedDlcIds.Add(entitlement.DlcId.Value);
            }
            else
            {
                _ownedAppIds.Add(entitlement.AppId);
            }
        }

        /// <summary>
        /// One file per launcher id, shared by every user of that launcher; the PlayerUserId stored
        /// inside decides on load whether the contents apply.
        /// </summary>
        private string GetCacheFilePath()
        {
            var root = LauncherDataPaths.GetRootDirectory();
            return Path.Combine(root, "Entitlements", $"entitlements_{_launcherId}.json");
        }

        private async Task LoadCacheAsync()
        {
            try
            {
                var path = GetCacheFilePath();
                // A missing file is not an error, and the current state stays as it is.
                if (!File.Exists(path))
                {
                    return;
                }

                var json = await File.ReadAllTextAsync(path).ConfigureAwait(false);
                var cache = JsonSerializer.Deserialize<EntitlementsCacheFile>(json, JsonOptions);
                var currentUserId = _sessionService.CurrentUser?.Id;
                // Ignored, with state left unchanged, when the file has no list, no user id is
                // known, or it was written for a different user id compared ordinally and
                // case-sensitively.
                if (cache?.Entitlements == null || string.IsNullOrEmpty(currentUserId)
                    || !string.Equals(cache.PlayerUserId, currentUserId, StringComparison.Ordinal))
                {
                    return;
                }

                ReplaceState(cache.Entitlements);
                App.LogErrorToFile($"[EntitlementService] Loaded {cache.Entitlements.Count} cached entitlements (fetched {cache.FetchedAt:o})");
                EntitlementsChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[EntitlementService] LoadCacheAsync error: {ex.Message}");
            }
        }

        private async Task SaveCacheAsync()
        {
            try
            {
                var currentUserId = _sessionService.CurrentUser?.Id;
                // Skipped without a user id, because a file with an empty owner could never pass
                // the check in LoadCacheAsync.
                if (string.IsNullOrEmpty(currentUserId))
                {
                    return;
                }

                EntitlementsCacheFile cache;
                lock (_stateLock)
                {
                    // The list is copied under the lock so that serialization runs outside it
                    // without racing a concurrent redeem or replace.
                    cache = new EntitlementsCacheFile
                    {
                        PlayerUserId = currentUserId,
                        FetchedAt = DateTimeOffset.UtcNow,
                        Entitlements = _entitlements.ToList()
                    };
                }

                var path = GetCacheFilePath();
                var directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                var json = JsonSerializer.Serialize(cache, JsonOptions);
                // Write errors are only logged; the in-memory state has already changed
                // regardless.
                await File.WriteAllTextAsync(path, json).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[EntitlementService] SaveCacheAsync error: {ex.Message}");
            }
        }

        /// <summary>
        /// Envelope for both endpoints; callers treat a false IsSuccess or a null Result as
        /// failure.
        /// </summary>
        private sealed class LicensingApiResponse<T>
        {
            [JsonPropertyName("isSuccess")] public bool IsSuccess { get; set; }
            [JsonPropertyName("result")] public T? Result { get; set; }
            [JsonPropertyName("errorMessages")] public string[]? ErrorMessages { get; set; }
            [JsonPropertyName("errorCode")] public string? ErrorCode { get; set; }
        }

        private sealed class EntitlementsCacheFile
        {
            [JsonPropertyName("playerUserId")] public string PlayerUserId { get; set; } = string.Empty;
            /// <summary>
            /// Set to the save time, including saves after a redeem, and used only in the load log
            /// message.
            /// </summary>
            [JsonPropertyName("fetchedAt")] public DateTimeOffset FetchedAt { get; set; }
            [JsonPropertyName("entitlements")] public List<PlayerEntitlementDto> Entitlements { get; set; } = new();
        }
    }
}
