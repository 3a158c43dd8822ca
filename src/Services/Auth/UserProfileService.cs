/*
 * Calls the launcher backend's profile endpoints and turns the JSON replies into result objects.
 * Each public method builds a URL from the configured backend URL and launcher ID, checks the
 * session through EnsureAuthenticated, sends the request, and deserializes an ApiResponse wrapper
 * using shared case-insensitive camelCase options. Failures do not throw. GetProfileAsync and
 * CheckUsernameAvailabilityAsync return null, while UpdateUsernameAsync returns a
 * UsernameOperationResult with IsSuccess false and a message. Steps and errors are written through
 * App.LogErrorToFile.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace GameLauncher.Services.Auth
{
    /// <summary>
    /// Outcome of a username change as handed back to callers. On failure, only IsSuccess,
    /// ErrorMessage and, when the backend sent them, CustomUsername and NextChangeAllowedAt are
    /// filled.
    /// </summary>
    public class UsernameOperationResult
    {
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
        public string CustomUsername { get; set; }
        public DateTimeOffset? NextChangeAllowedAt { get; set; }
        public bool CanChangeUsername { get; set; }
        public int DaysUntilUsernameChange { get; set; }
    }

    public class UserProfileService : IUserProfileService
    {
        private readonly HttpClient _httpClient;
        private readonly Session.IUserSessionService _sessionService;
        private readonly string _backendUrl;
        private readonly long _launcherId;

        /// <summary>
        /// Shared by every call: payloads are written in camelCase, and reply fields bind
        /// regardless of case, so both "customUsername" and "CustomUsername" map to the same
        /// property.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true
        };

        public UserProfileService(HttpClient httpClient, Session.IUserSessionService sessionService)
        {
            _httpClient = httpClient;
            _sessionService = sessionService;
            // Trailing slashes are trimmed because every path built below starts with '/'. For
            // example, a base ending in "/api/" becomes "/api" and then "/api/launchers/…", with
            // no double slash.
            _backendUrl = GameLauncher.Models.Patcher.LauncherConfig.BACKEND_URL.TrimEnd('/');
            _launcherId = GameLauncher.Models.Patcher.LauncherConfig.LAUNCHER_ID;
            GameLauncher.App.LogErrorToFile($"[UserProfileService] Initialized with BackendURL={_backendUrl}, LauncherId={_launcherId}");
        }

        /// <summary>
        /// True only when the session service reports itself authenticated and also holds a session
        /// object. It logs the token's length, not the token itself, and makes no network call.
        /// </summary>
        private bool EnsureAuthenticated()
        {
            var hasSession = _sessionService.IsAuthenticated && _sessionService.CurrentSession != null;
            GameLauncher.App.LogErrorToFile($"[UserProfileService] EnsureAuthenticated: IsAuthenticated={_sessionService.IsAuthenticated}");
            GameLauncher.App.LogErrorToFile($"[UserProfileService] EnsureAuthenticated: HasSession={hasSession}");
            if (hasSession)
            {
                var token = _sessionService.CurrentSession!.AccessToken;
                GameLauncher.App.LogErrorToFile($"[UserProfileService] EnsureAuthenticated: Token length={token?.Length ?? 0}");
            }
            else
            {
                GameLauncher.App.LogErrorToFile($"[UserProfileService] EnsureAuthenticated: NO SESSION AVAILABLE");
            }
            return hasSession;
        }

        public async Task<UserProfileResponse?> GetProfileAsync()
        {
            try
            {
                GameLauncher.App.LogErrorToFile($"[UserProfileService] GetProfileAsync: Starting");
                
                // Without a session there is no token for the Bearer header, so the method returns
                // before any request is built.
                if (!EnsureAuthenticated())
                {
                    GameLauncher.App.LogErrorToFile($"[UserProfileService] GetProfileAsync: No active session - ABORTING");
                    return null;
                }

                var url = $"{_backendUrl}/launchers/{_launcherId}/profile";
                GameLauncher.App.LogErrorToFile($"[UserProfileService] GetProfileAsync: URL={url}");
                GameLauncher.App.LogErrorToFile($"[UserProfileService] GetProfileAsync: LauncherId={_launcherId}");

                using var request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
                    "Bearer",
                    _sessionService.CurrentSession!.AccessToken
                );

                var response = await _httpClient.SendAsync(request);
                // The body is read before the status check so that failure replies can be logged
                // in full.
                var content = await response.Content.ReadAsStringAsync();

                GameLauncher.App.LogErrorToFile($"[UserProfileService] GetProfile response: {response.StatusCode}");

                if (!response.IsSuccessStatusCode)
                {
                    GameLauncher.App.LogErrorToFile($"[UserProfileService] GetProfile failed: {content}");
                    return null;
                }

                var apiResponse = JsonSerializer.Deserialize<ApiResponse<UserProfileResponse>>(content, JsonOptions);
                // Null when the body is JSON null or the wrapper carries no Result.
                return apiResponse?.Result;
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"[UserProfileService] GetProfile error: {ex.Message}");
                return null;
            }
        }

        public async Task<UsernameOperationResult?> UpdateUsernameAsync(string newUsername)
        {
            try
            {
                GameLauncher.App.LogErrorToFile($"[UserProfileService] UpdateUsernameAsync: Starting with username={newUsername}");
                
                // This path returns a failure object rather than null, so callers always get a
                // message to show.
                if (!EnsureAuthenticated())
                {
                    GameLauncher.App.LogErrorToFile($"[UserProfileService] UpdateUsernameAsync: Not authenticated - ABORTING");
                    return new UsernameOperationResult { IsSuccess = false, ErrorMessage = "Not authenticated" };
                }

                var url = $"{_backendUrl}/launchers/{_launcherId}/profile/username";
                GameLauncher.App.LogErrorToFile($"[UserProfileService] UpdateUsernameAsync: URL={url}");

                // Serialized through JsonOptions, so the anonymous property goes out as the JSON
                // field "username".
                var payload = new { username = newUsername };
                var content = new StringContent(
                    JsonSerializer.Serialize(payload, JsonOptions),
                    System.Text.Encoding.UTF8,
                    "application/json"
                );

                using var request = new HttpRequestMessage(HttpMethod.Put, url);
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
                    "Bearer",
                    _sessionService.CurrentSession!.AccessToken
                );
                request.Content = content;

                var response = await _httpClient.SendAsync(request);
                var responseContent = await response.Content.ReadAsStringAsync();

                GameLauncher.App.LogErrorToFile($"[UserProfileService] UpdateUsername response: {response.StatusCode}");

                // Deserialized before the status check because failure replies are read for their
                // messages too. A body that isn't valid JSON throws here and ends in the catch
                // below.
                var apiResponse = JsonSerializer.Deserialize<ApiResponse<UpdateUsernameResponse>>(responseContent, JsonOptions);

                // Success needs both a 2xx status and the wrapper's IsSuccess set to true. A null
                // wrapper counts as failure.
                if (!response.IsSuccessStatusCode || apiResponse?.IsSuccess != true)
                {
                    // Message priority runs from the joined ErrorMessages (for example "taken, too
                    // short"), then Result.ErrorMessage, then the fixed fallback text.
                    var errorMessage = apiResponse?.ErrorMessages?.Length > 0 
                        ? string.Join(", ", apiResponse.ErrorMessages)
                        : apiResponse?.Result?.ErrorMessage ?? "Failed to update username";
                    
                    return new UsernameOperationResult
                    {
                        IsSuccess = false,
                        ErrorMessage = errorMessage,
                        CustomUsername = apiResponse?.Result?.CustomUsername,
                        NextChangeAllowedAt = apiResponse?.Result?.NextChangeAllowedAt
                    };
                }

                // On success, CanChangeUsername is set to false and DaysUntilUsernameChange to 30
                // here in code, not read from the reply. Only the username and next-change time
                // come from Result.
                return new UsernameOperationResult
                {
                    IsSuccess = true,
                    CustomUsername = apiResponse.Result?.CustomUsername,
                    NextChangeAllowedAt = apiResponse.Result?.NextChangeAllowedAt,
                    CanChangeUsername = false,
                    DaysUntilUsernameChange = 30
                };
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"[UserProfileService] UpdateUsername error: {ex.Message}");
                // Network errors and deserialization errors end here, with the exception message
                // prefixed by "Connection error: ".
                return new UsernameOperationResult
                {
                    IsSuccess = false,
                    ErrorMessage = "Connection error: " + ex.Message
                };
            }
        }

        public async Task<UsernameAvailabilityResponse?> CheckUsernameAvailabilityAsync(string username)
        {
            try
            {
                EnsureAuthenticated();

                // The username is escaped so that spaces, '&' or '=' stay inside the query value
                // instead of splitting the query string.
                var url = $"{_backendUrl}/launchers/{_launcherId}/profile/username/check?username={Uri.EscapeDataString(username)}";
                GameLauncher.App.LogErrorToFile($"[UserProfileService] CheckUsernameAvailability: URL={url}");

                var response = await _httpClient.GetAsync(url);
                var content = await response.Content.ReadAsStringAsync();

                // Non-2xx replies return null, the same as a thrown error, so callers cannot tell
                // the two apart.
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                var apiResponse = JsonSerializer.Deserialize<ApiResponse<UsernameAvailabilityResponse>>(
                    content,
                    JsonOptions
                );
                // Null when the body is JSON null or the wrapper carries no Result.
                return apiResponse?.Result;
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"[UserProfileService] CheckUsername error: {ex.Message}");
                return null;
            }
        }
    }
}
