/*
 * Posts an empty JSON object to the backend's launch-token endpoint for the configured launcher.
 * The request is authenticated by the client id header and the session's bearer access token, and
 * the returned token is wrapped with the current user's id, email and display name. A failed
 * guard, a non-success status, an unsuccessful or token-less reply and any exception all give
 * null, and the status and exception failures are logged.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using GameLauncher.Helpers;
using GameLauncher.Models.Patcher;
using GameLauncher.Services.Session;

namespace GameLauncher.Services.Auth
{
    /// <summary>
    /// Gets a short-lived launch token for the signed-in player, handed to the game through the
    /// auth placeholders of its launch arguments. Null for guests or on any failure.
    /// </summary>
    internal static class AppLaunchTokenService
    {
        /// <summary>
        /// One client is shared by every call; hitting the 15-second timeout throws, which the
        /// catch below turns into null.
        /// </summary>
        private static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(15) };

        public static async Task<AppLaunchTokenContext?> RequestTokenAsync(IUserSessionService session)
        {
            // All four checks must pass, so a guest gets no token even when authenticated.
            if (!session.IsAuthenticated || session.IsGuest || session.CurrentSession == null || session.CurrentUser == null)
                return null;

            try
            {
                // Trimming the trailing slash keeps a single '/' between the base URL and
                // "launchers".
                var url = $"{LauncherConfig.BACKEND_URL?.TrimEnd('/')}/launchers/{LauncherConfig.LAUNCHER_ID}/launch-token";
                using var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Headers.Add("X-API-KEY", LauncherConfig.CLIENT_ID ?? string.Empty);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", session.CurrentSession.AccessToken);
                request.Content = new StringContent("{}", Encoding.UTF8, "application/json");

                using var response = await _http.SendAsync(request);
                var content = await response.Content.ReadAsStringAsync();
                // Only the numeric status is logged, not the response body.
                if (!response.IsSuccessStatusCode)
                {
                    GameLauncher.App.LogErrorToFile($"[AppLaunchToken] Request failed ({(int)response.StatusCode})");
                    return null;
                }

                // The wrapper has to report success and carry a non-empty token; anything else
                // quietly gives null.
                var api = JsonSerializer.Deserialize<ApiResponse<LaunchTokenDto>>(content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                if (api?.IsSuccess != true || string.IsNullOrEmpty(api.Result?.Token)) return null;

                var user = session.CurrentUser;
                // The display name falls back from CustomUsername to DisplayName to Email.
                return new AppLaunchTokenContext
                {
                    Token = api.Result.Token,
                    UserId = user.Id,
                    UserEmail = user.Email,
                    UserDisplayName = user.CustomUsername ?? user.DisplayName ?? user.Email
                };
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"[AppLaunchToken] Error: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Maps the "token" and "expiresAt" fields of the reply; only Token is copied into the
        /// context.
        /// </summary>
        private sealed class LaunchTokenDto
        {
            [JsonPropertyName("token")] public string? Token { get; set; }
            [JsonPropertyName("expiresAt")] public DateTimeOffset? ExpiresAt { get; set; }
        }
    }
}
