using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;
using GameLauncher.Localization;
using GameLauncher.Models.ManagedAccess;
using GameLauncher.Models.Patcher;
using GameLauncher.Utilities;

namespace GameLauncher.Services.Auth
{
    /// <summary>
    /// Supabase (GoTrue) sign-in over plain HTTP/JSON: {url}/auth/v1/... with the anon key as
    /// "apikey" and the session token as bearer. The signed-in session is cached on disk so the
    /// next start (or a later sign-out from another instance) can restore or revoke it.
    /// </summary>
    public class SupabaseAuthService : ISupabaseAuthService
    {
        /// <summary>
        /// The same compact options are used to write and read the session cache.
        /// </summary>
        private static readonly JsonSerializerOptions CacheJson = new() { WriteIndented = false };

        private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(20) };
        private readonly string _cachePath;
        private string _url = string.Empty;
        private string _anonKey = string.Empty;

        public SupabaseAuthService(string? sessionCachePath = null)
        {
            // The file name carries the launcher id, so launchers sharing a settings directory
            // keep separate sessions.
            _cachePath = sessionCachePath
                ?? Path.Combine(LauncherDataPaths.GetSettingsDirectory(), $"auth_session_{LauncherConfig.LAUNCHER_ID}.json");
        }

        public bool IsInitialized { get; private set; }
        public SupabaseUser CurrentUser { get; private set; }
        public SupabaseSession CurrentSession { get; private set; }
        /// <summary>
        /// Both the user and the session must be present. Setting only the session, as the refresh
        /// path does, does not count as signed in.
        /// </summary>
        public bool IsAuthenticated => CurrentUser != null && CurrentSession != null;

        public event EventHandler<SupabaseAuthResult> AuthStateChanged;

        public Task InitializeAsync(string supabaseUrl, string supabaseAnonKey)
        {
            // The trailing slash is trimmed because every request path starts with '/'. A blank
            // URL or key leaves the service uninitialized.
            _url = supabaseUrl.TrimEnd('/');
            _anonKey = supabaseAnonKey;
            IsInitialized = !string.IsNullOrWhiteSpace(_url) && !string.IsNullOrWhiteSpace(_anonKey);
            return Task.CompletedTask;
        }

        public async Task<SupabaseAuthResult> SignInWithEmailAsync(string email, string password)
        {
            if (!IsInitialized) return SupabaseAuthResult.Failure("Authentication is not configured");

            // Managed access: an e-mail outside the whitelist never reaches the password check.
            if (email.Contains('@'))
            {
                var (isWhitelisted, message) = await IsEmailWhitelistedAsync(email);
                if (!isWhitelisted)
                    return new SupabaseAuthResult { ErrorMessage = message, IsManagedAccessDenied = true };
            }

            // An identifier without '@' is tried as a phone number, the other GoTrue password login.
            var body = new JsonObject { [email.Contains('@') ? "email" : "phone"] = email.Trim(), ["password"] = password };
            // save: true writes the session cache once the session is applied.
            return await SessionRequestAsync("/auth/v1/token?grant_type=password", body, save: true);
        }

        public async Task<SupabaseAuthResult> SignInAsGuestAsync()
        {
            if (!IsInitialized) return SupabaseAuthResult.Failure("Authentication is not configured");
            // GoTrue anonymous sign-in: signup without credentials. Guest sessions are not cached.
            return await SessionRequestAsync("/auth/v1/signup", new JsonObject { ["data"] = new JsonObject() }, save: false);
        }

        public async Task<SupabaseAuthResult> SignUpWithEmailAsync(string email, string password)
        {
            if (!IsInitialized) return SupabaseAuthResult.Failure("Authentication is not configured");
            var (isWhitelisted, message) = await IsEmailWhitelistedAsync(email);
            if (!isWhitelisted)
                return new SupabaseAuthResult { ErrorMessage = message, IsManagedAccessDenied = true };

            // Status 0 with null json also lands here when the request never reached the server.
            var (status, json, error) = await SendAsync(HttpMethod.Post, "/auth/v1/signup",
                new JsonObject { ["email"] = email.Trim(), ["password"] = password });
            if (json == null || status >= 400)
            {
                var failure = MapError(status, json, error);
                // A duplicate is recognised by GoTrue's error code or, failing that, by the
                // message text.
                failure.UserAlreadyExists = ErrorCode(json) is "user_already_exists" or "email_exists"
                    || (failure.ErrorMessage?.Contains("already registered", StringComparison.OrdinalIgnoreCase) ?? false);
                return failure;
            }

            // With e-mail confirmation on, GoTrue answers with the user alone; an existing address
            // comes back as a user with no identities.
            if (json["access_token"] == null)
            {
                // The user object may be nested under "user" or be the body itself.
                var user = ParseUser(json["user"] ?? json);
                var identities = (json["user"] ?? json)["identities"] as JsonArray;
                // Only an empty identities array means the address exists; a missing array counts
                // as a new signup.
                if (identities != null && identities.Count == 0)
                    return new SupabaseAuthResult { ErrorMessage = "User already registered", UserAlreadyExists = true };
                return new SupabaseAuthResult { IsSuccess = true, User = user, RequiresEmailConfirmation = true };
            }

            // With a token present, the session is applied and cached just like a sign-in.
            return await ApplySessionAsync(json, save: true);
        }

        public async Task<bool> SignInWithMagicLinkAsync(string email)
        {
            if (!IsInitialized) return false;
            var (status, _, _) = await SendAsync(HttpMethod.Post, "/auth/v1/otp",
                new JsonObject { ["email"] = email.Trim(), ["create_user"] = false });
            return status is >= 200 and < 300;
        }

        public Task<string> GetOAuthSignInUrlAsync(SupabaseOAuthProvider provider)
        {
            var redirect = Uri.EscapeDataString(LauncherConfig.OAUTH_CALLBACK_URL);
            // The provider is the enum member name in lower case.
            return Task.FromResult($"{_url}/auth/v1/authorize?provider={provider.ToString().ToLowerInvariant()}&redirect_to={redirect}");
        }

        public async Task<SupabaseAuthResult> HandleOAuthCallbackAsync(string callbackUrl)
        {
            // Tokens come in the fragment (implicit flow); errors may come in the query.
            var uri = new Uri(callbackUrl);
            // Fragment values overwrite query values with the same key.
            var values = HttpUtility.ParseQueryString(uri.Query.TrimStart('?'));
            var fragment = HttpUtility.ParseQueryString(uri.Fragment.TrimStart('#'));
            foreach (string? key in fragment.AllKeys)
                if (key != null) values[key] = fragment[key];

            // error_description is preferred over error when both are present.
            var error = values["error_description"] ?? values["error"];
            if (!string.IsNullOrEmpty(error))
                return new SupabaseAuthResult { ErrorMessage = error, IsBanned = error.Contains("banned", StringComparison.OrdinalIgnoreCase) };

            // PKCE flow: a code in the query is exchanged at the token endpoint for the session values.
            if (string.IsNullOrEmpty(values["access_token"]) && !string.IsNullOrEmpty(values["code"]))
            {
                var (status, json, err) = await SendAsync(HttpMethod.Post, "/auth/v1/token?grant_type=pkce", new JsonObject { ["auth_code"] = values["code"] });
                if (json?["access_token"] == null || status is < 200 or >= 300) return MapError(status, json, err);
                // Missing keys become null, and expires_in then falls back to 3600 s below.
                foreach (var key in new[] { "access_token", "refresh_token", "expires_in" }) values[key] = json[key]?.ToString();
            }

            var accessToken = values["access_token"];
            if (string.IsNullOrEmpty(accessToken))
                return SupabaseAuthResult.Failure("No access token in the sign-in callback");

            // A missing or unparsable expires_in gives 0, which NewSession turns into 3600 s.
            int.TryParse(values["expires_in"], out var expiresIn);
            var session = NewSession(accessToken, values["refresh_token"], expiresIn);
            // The user is read with the new token before anything becomes current or is saved.
            var result = await LoadUserAsync(session);
            if (!result.IsSuccess) return result;

            // A user without an e-mail skips the whitelist check.
            if (!string.IsNullOrEmpty(result.User?.Email))
            {
                var (isWhitelisted, message) = await IsEmailWhitelistedAsync(result.User.Email);
                if (!isWhitelisted)
                {
                    // This clears the cache and current state and raises AuthStateChanged before
                    // the denial is returned.
                    await SignOutAsync();
                    return new SupabaseAuthResult { ErrorMessage = message, IsManagedAccessDenied = true };
                }
            }

            // The session becomes current and cached only after the whitelist check passes.
            SetCurrent(result.User, session);
            await SaveSessionAsync();
            return result;
        }

        public async Task<SupabaseAuthResult> RefreshSessionAsync()
        {
            // Only the in-memory session is used, which is why restoring sets CurrentSession
            // before refreshing.
            var refreshToken = CurrentSession?.RefreshToken;
            if (string.IsNullOrEmpty(refreshToken)) return SupabaseAuthResult.Failure("No session to refresh");
            return await SessionRequestAsync("/auth/v1/token?grant_type=refresh_token",
                new JsonObject { ["refresh_token"] = refreshToken }, save: true);
        }

        public async Task SignOutAsync()
        {
            // This falls back to the cached session so sign-out still works when this instance
            // never restored it.
            var session = CurrentSession ?? (await LoadCacheAsync())?.Session;
            if (session != null && IsInitialized)
            {
                try
                {
                    // The remote result is ignored; local state is cleared either way.
                    await SendAsync(HttpMethod.Post, "/auth/v1/logout", null, session.AccessToken);
                }
                catch (Exception ex)
                {
                    GameLauncher.App.LogErrorToFile($"[SupabaseAuth] Remote sign-out failed: {ex.Message}");
                }
            }

            await ClearSessionAsync();
            // An empty, unsuccessful result tells subscribers the user is signed out.
            AuthStateChanged?.Invoke(this, new SupabaseAuthResult());
        }

        public async Task<SupabaseAuthResult> SendPasswordResetEmailAsync(string email, string? redirectUrl = null)
        {
            if (!IsInitialized) return SupabaseAuthResult.Failure("Authentication is not configured");
            var path = "/auth/v1/recover" + (string.IsNullOrEmpty(redirectUrl) ? "" : "?redirect_to=" + Uri.EscapeDataString(redirectUrl));
            var (status, json, error) = await SendAsync(HttpMethod.Post, path, new JsonObject { ["email"] = email.Trim() });
            return status is >= 200 and < 300 ? new SupabaseAuthResult { IsSuccess = true } : MapError(status, json, error);
        }

        public async Task<bool> SetRecoverySessionAsync(string accessToken, string? refreshToken = null, int expiresIn = 3600)
        {
            // The recovery session is made current but never written to the cache. Its expiry
            // defaults to 3600 s.
            var session = NewSession(accessToken, refreshToken, expiresIn);
            var result = await LoadUserAsync(session);
            if (!result.IsSuccess) return false;
            SetCurrent(result.User, session);
            return true;
        }

        public async Task<bool> UpdatePasswordAsync(string newPassword)
        {
            if (CurrentSession == null) return false;
            var (status, json, _) = await SendAsync(HttpMethod.Put, "/auth/v1/user",
                new JsonObject { ["password"] = newPassword }, CurrentSession.AccessToken);
            if (status is < 200 or >= 300 || json == null) return false;
            // The returned user replaces the current one; an unparsable body keeps the old user.
            CurrentUser = ParseUser(json) ?? CurrentUser;
            return true;
        }

        public async Task<SupabaseAuthResult> VerifyRecoveryOtpAsync(string email, string otpCode)
        {
            if (!IsInitialized) return SupabaseAuthResult.Failure("Authentication is not configured");
            // A verified recovery code yields a session that is allowed to set a new password.
            return await SessionRequestAsync("/auth/v1/verify",
                new JsonObject { ["type"] = "recovery", ["email"] = email.Trim(), ["token"] = otpCode.Trim() }, save: false);
        }

        public async Task<bool> RestoreSessionAsync() => (await RestoreSessionWithResultAsync()).IsSuccess;

        /// <summary>
        /// Validates the cached session online: refreshes an expired token, else reads the user.
        /// A rejected token clears the cache; a network failure keeps it for offline restore.
        /// </summary>
        public async Task<SupabaseAuthResult> RestoreSessionWithResultAsync()
        {
            if (!IsInitialized) return SupabaseAuthResult.Failure("Authentication is not configured");
            var cached = await LoadCacheAsync();
            if (cached?.Session == null) return SupabaseAuthResult.Failure(null);

            SupabaseAuthResult result;
            // An expired token is refreshed, and a successful refresh re-saves the cache through
            // ApplySessionAsync.
            if (cached.Session.IsExpired)
            {
                CurrentSession = cached.Session;
                result = await RefreshSessionAsync();
            }
            else
            {
                result = await LoadUserAsync(cached.Session);
                if (result.IsSuccess)
                {
                    // The session is re-saved so the cached user matches the server.
                    SetCurrent(result.User, cached.Session);
                    await SaveSessionAsync();
                    result.Session = cached.Session;
                }
            }

            if (!result.IsSuccess)
            {
                CurrentUser = null;
                CurrentSession = null;
                // The cache is dropped only when the server rejected the token (400/401/403) or
                // the user is banned. A network failure (status 0) keeps it for
                // RestoreOfflineSessionAsync.
                if (result.IsBanned || _lastStatus is 400 or 401 or 403)
                    await ClearSessionAsync();
            }
            return result;
        }

        public async Task<SupabaseAuthResult> RestoreOfflineSessionAsync()
        {
            // Nothing is sent and expiry is not checked; the cached pair is trusted as stored. A
            // cache saved without a user is refused.
            var cached = await LoadCacheAsync();
            if (cached?.Session == null || cached.User == null)
                return SupabaseAuthResult.Failure("No cached session");
            SetCurrent(cached.User, cached.Session);
            return SupabaseAuthResult.Success(cached.User, cached.Session);
        }

        public async Task<bool> HasCachedSessionAsync() => (await LoadCacheAsync())?.Session != null;

        public async Task SaveSessionAsync()
        {
            if (CurrentSession == null) return;
            try
            {
                // The directory is created on each save in case it was removed. The file is
                // overwritten.
                Directory.CreateDirectory(Path.GetDirectoryName(_cachePath)!);
                var json = JsonSerializer.Serialize(new SessionCache { User = CurrentUser, Session = CurrentSession }, CacheJson);
                await File.WriteAllTextAsync(_cachePath, json);
            }
            catch (Exception ex)
            {
                // A failed write is only logged; the in-memory session stays in use.
                GameLauncher.App.LogErrorToFile($"[SupabaseAuth] SaveSessionAsync failed: {ex.Message}");
            }
        }

        public Task ClearSessionAsync()
        {
            // In-memory state is cleared first, so the user is signed out even if the file cannot
            // be deleted.
            CurrentUser = null;
            CurrentSession = null;
            try
            {
                if (File.Exists(_cachePath)) File.Delete(_cachePath);
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"[SupabaseAuth] ClearSessionAsync failed: {ex.Message}");
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Asks the backend whether the e-mail may use this launcher. Any failure denies access.
        /// </summary>
        public async Task<(bool isWhitelisted, string message)> IsEmailWhitelistedAsync(string email)
        {
            var denied = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_AccessDenied_EmailNotWhitelisted);
            try
            {
                var url = $"{LauncherConfig.BACKEND_URL?.TrimEnd('/')}/launchers/{LauncherConfig.LAUNCHER_ID}/managed-access/check-email";
                using var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Headers.Add("X-API-KEY", LauncherConfig.CLIENT_ID ?? string.Empty);
                request.Content = new StringContent(JsonSerializer.Serialize(new { email = email.Trim() }), Encoding.UTF8, "application/json");
                using var response = await _http.SendAsync(request);
                var content = await response.Content.ReadAsStringAsync();
                // Any non-2xx status denies access, with the localized message.
                if (!response.IsSuccessStatusCode) return (false, denied);

                var api = JsonSerializer.Deserialize<APIResponse<CheckEmailWhitelistResponse>>(content);
                // A backend note, when present, replaces the generic denial text.
                return api?.IsSuccess == true && api.Result?.IsWhitelisted == true
                    ? (true, string.Empty)
                    : (false, api?.Result?.Note ?? denied);
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"[SupabaseAuth] Whitelist check failed: {ex.Message}");
                return (false, denied);
            }
        }

        // ---- helpers ----

        private int _lastStatus;

        private async Task<SupabaseAuthResult> SessionRequestAsync(string path, JsonObject body, bool save)
        {
            var (status, json, error) = await SendAsync(HttpMethod.Post, path, body);
            // A 2xx body without access_token is still a failure, since there is no session to
            // apply.
            if (json == null || status is < 200 or >= 300 || json["access_token"] == null)
                return MapError(status, json, error);
            return await ApplySessionAsync(json, save);
        }

        private async Task<SupabaseAuthResult> ApplySessionAsync(JsonNode json, bool save)
        {
            // A missing expires_in gives a 3600 s expiry.
            var session = NewSession((string)json["access_token"]!, (string?)json["refresh_token"], (int?)json["expires_in"] ?? 3600);
            // If the token response carries no user, it is fetched with the new token; a failure
            // there leaves nothing set.
            var user = ParseUser(json["user"]);
            if (user == null)
            {
                var loaded = await LoadUserAsync(session);
                if (!loaded.IsSuccess) return loaded;
                user = loaded.User;
            }

            SetCurrent(user, session);
            if (save) await SaveSessionAsync();
            var result = SupabaseAuthResult.Success(user, session);
            // Subscribers are notified only after the state is set and, when requested, saved.
            AuthStateChanged?.Invoke(this, result);
            return result;
        }

        private async Task<SupabaseAuthResult> LoadUserAsync(SupabaseSession session)
        {
            var (status, json, error) = await SendAsync(HttpMethod.Get, "/auth/v1/user", null, session.AccessToken);
            if (json == null || status is < 200 or >= 300) return MapError(status, json, error);
            return SupabaseAuthResult.Success(ParseUser(json), session);
        }

        private void SetCurrent(SupabaseUser? user, SupabaseSession session)
        {
            CurrentUser = user;
            CurrentSession = session;
        }

        private static SupabaseSession NewSession(string accessToken, string? refreshToken, int expiresIn) => new()
        {
            AccessToken = accessToken,
            RefreshToken = refreshToken,
            ExpiresAt = DateTimeOffset.UtcNow.AddSeconds(expiresIn > 0 ? expiresIn : 3600)
        };

        private async Task<(int status, JsonNode? json, string? error)> SendAsync(HttpMethod method, string path, JsonNode? body, string? bearer = null)
        {
            try
            {
                using var request = new HttpRequestMessage(method, _url + path);
                request.Headers.Add("apikey", _anonKey);
                // Without a user token, the anon key doubles as the bearer.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer ?? _anonKey);
                if (body != null)
                    request.Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");

                using var response = await _http.SendAsync(request);
                var content = await response.Content.ReadAsStringAsync();
                // The last status is kept for RestoreSessionWithResultAsync to decide whether to
                // drop the cache.
                _lastStatus = (int)response.StatusCode;
                JsonNode? json = null;
                // An empty body becomes an empty object, so a bodiless 2xx still counts as parsed.
                // Invalid JSON leaves json null.
                try { json = string.IsNullOrWhiteSpace(content) ? new JsonObject() : JsonNode.Parse(content); } catch (JsonException) { }
                return (_lastStatus, json, null);
            }
            catch (Exception ex)
            {
                // Status 0 marks a transport failure, which keeps the cached session on restore.
                _lastStatus = 0;
                GameLauncher.App.LogErrorToFile($"[SupabaseAuth] {method} {path} failed: {ex.Message}");
                return (0, null, DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_ConnectionLost));
            }
        }

        /// <summary>
        /// error_code is preferred over the older "error" field.
        /// </summary>
        private static string? ErrorCode(JsonNode? json) => (string?)json?["error_code"] ?? (string?)json?["error"];

        /// <summary>GoTrue answers {error_code, msg} or {error, error_description}.</summary>
        private static SupabaseAuthResult MapError(int status, JsonNode? json, string? error)
        {
            // A transport error message comes first, then GoTrue's msg, error_description and
            // message, then a generic text by status.
            var message = error ?? (string?)json?["msg"] ?? (string?)json?["error_description"] ?? (string?)json?["message"]
                ?? (status == 0 ? "Network error" : $"Authentication failed ({status})");
            var code = ErrorCode(json);
            return new SupabaseAuthResult
            {
                ErrorMessage = message,
                IsBanned = code == "user_banned" || message.Contains("banned", StringComparison.OrdinalIgnoreCase)
            };
        }

        private static SupabaseUser? ParseUser(JsonNode? node)
        {
            // Without an id the result is null, which makes ApplySessionAsync fetch the user
            // instead.
            if (node?["id"] == null) return null;
            var meta = node["user_metadata"];
            var app = node["app_metadata"];
            // A missing or invalid created_at leaves the default DateTimeOffset.
            DateTimeOffset.TryParse((string?)node["created_at"], out var createdAt);
            return new SupabaseUser
            {
                Id = (string)node["id"]!,
                Email = (string?)node["email"],
                DisplayName = (string?)meta?["full_name"] ?? (string?)meta?["name"] ?? (string?)meta?["user_name"],
                AvatarUrl = (string?)meta?["avatar_url"] ?? (string?)meta?["picture"],
                Provider = (string?)app?["provider"],
                Providers = (app?["providers"] as JsonArray)?.Select(p => (string?)p).Where(p => p != null).Select(p => p!).ToList(),
                EmailConfirmed = node["email_confirmed_at"] != null && (string?)node["email_confirmed_at"] != null,
                CreatedAt = createdAt
            };
        }

        private async Task<SessionCache?> LoadCacheAsync()
        {
            try
            {
                if (!File.Exists(_cachePath)) return null;
                // An unreadable or corrupt cache is logged and treated as no session.
                return JsonSerializer.Deserialize<SessionCache>(await File.ReadAllTextAsync(_cachePath), CacheJson);
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"[SupabaseAuth] Session cache unreadable: {ex.Message}");
                return null;
            }
        }

        private sealed class SessionCache
        {
            /// <summary>
            /// The user may be null when the session was saved before any user was set.
            /// </summary>
            public SupabaseUser? User { get; set; }
            public SupabaseSession? Session { get; set; }
        }
    }
}
