/*
 * Client for the backend's news analytics endpoints: recording a view, toggling a like, and
 * reading an article's analytics. Each method builds its URL from LauncherConfig.BACKEND_URL and
 * sends through one shared HttpClient. It logs the outcome to the console and turns a non-success
 * status or any exception into false or null instead of throwing. The internal classes at the end
 * mirror the JSON envelopes that the like and analytics responses are parsed into.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using GameLauncher.Models.News;
using GameLauncher.Models.Patcher;
using GameLauncher.Services;

namespace GameLauncher.Services.Analytics;

public static class NewsAnalyticsService
    {
        /// <summary>
        /// One client is shared by all calls for the life of the process instead of being created
        /// per request.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// Track a news view (called when user opens a news article)
        /// </summary>
        /// <param name="newsId">The news ID</param>
        /// <returns>True if tracking succeeded</returns>
        public static async Task<bool> TrackViewAsync(long newsId)
        {
            try
            {
                // Views carry only the news id; Newtonsoft writes the explicit null GuestId as
                // "GuestId":null.
                var payload = new
                {
                    NewsId = newsId,
                    GuestId = (string?)null
                };

                var content = new StringContent(
                    JsonConvert.SerializeObject(payload), 
                    Encoding.UTF8, 
                    "application/json");

                // BACKEND_URL is joined without a separator, so it must end with '/'.
                var url = $"{LauncherConfig.BACKEND_URL}news/analytics/track-view";

                var response = await _httpClient.PostAsync(url, content);

                // Only a 2xx status counts as success; the response body is not read.
                if (response.IsSuccessStatusCode)
                {
                    Console.WriteLine($"[Analytics] View tracked successfully for news {newsId}");
                    return true;
                }
                else
                {
                    Console.WriteLine($"[Analytics] Failed to track view for news {newsId}: {response.StatusCode}");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Network errors and timeouts land here and yield false.
                Console.WriteLine($"[Analytics] Error tracking view for news {newsId}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Toggle a like on a news item
        /// </summary>
        /// <param name="newsId">The news ID</param>
        /// <param name="guestId">Anonymous UUID for unauthenticated users (optional)</param>
        /// <param name="userId">Authenticated user UUID</param>
        /// <param name="authToken">Optional authorization token for backend verification</param>
        /// <returns>The new like state, or null if the request failed</returns>
        public static async Task<bool?> ToggleLikeAsync(long newsId, string? guestId = null, string? userId = null, string? authToken = null)
        {
            try
            {
                Console.WriteLine($"[NewsAnalyticsService] DEBUG: ToggleLikeAsync called with NewsId={newsId}, GuestId='{guestId}', UserId='{userId}'");
                
                // Both ids are sent, and either may be null.
                var payload = new
                {
                    NewsId = newsId,
                    UserId = userId,
                    GuestId = guestId
                };

                var jsonPayload = JsonConvert.SerializeObject(payload);
                Console.WriteLine($"[NewsAnalyticsService] DEBUG: Request JSON: {jsonPayload}");

                var content = new StringContent(
                    jsonPayload, 
                    Encoding.UTF8, 
                    "application/json");

                var url = $"{LauncherConfig.BACKEND_URL}news/analytics/track-like";

                // Create request with authorization header if token provided
                var request = new HttpRequestMessage(HttpMethod.Post, url)
                {
                    Content = content
                };
                
                // The header goes on this request rather than on the shared client's defaults, so
                // one caller's token never leaks into other calls; without a token the request is
                // sent anonymously.
                if (!string.IsNullOrEmpty(authToken))
                {
                    request.Headers.Add("Authorization", $"Bearer {authToken}");
                }

                var response = await _httpClient.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    // Parse the response to get the new hasLiked status
                    var responseBody = await response.Content.ReadAsStringAsync();
                    var trackingResponse = JsonConvert.DeserializeObject<NewsAnalyticsTrackingResponse>(responseBody);
                    
                    Console.WriteLine($"[Analytics] Like toggled successfully for news {newsId}");
                    // The new state comes from result.analytics.hasLiked; a missing level or an
                    // empty body gives false, so null always means the request failed.
                    return trackingResponse?.Result?.Analytics?.HasLiked ?? false;
                }
                else
                {
                    Console.WriteLine($"[Analytics] Failed to toggle like for news {newsId}: {response.StatusCode}");
                    // Returning null lets callers tell a failed call apart from a "not liked"
                    // state.
                    return null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Analytics] Error toggling like for news {newsId}: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Get analytics data for a specific news item
        /// </summary>
        /// <param name="newsId">The news ID</param>
        /// <returns>Analytics data or null if failed</returns>
        public static async Task<NewsAnalyticsDto?> GetAnalyticsAsync(long newsId)
        {
            try
            {
                // The news id sits inside the path, between "analytics/" and "/analytics".
                var url = $"{LauncherConfig.BACKEND_URL}news/analytics/{newsId}/analytics";

                var response = await _httpClient.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var responseBody = await response.Content.ReadAsStringAsync();
                    // Here the envelope's "result" is the analytics object itself, unlike the like
                    // response, which nests it under result.analytics.
                    var analyticsResponse = JsonConvert.DeserializeObject<NewsAnalyticsResponse>(responseBody);
                    
                    Console.WriteLine($"[Analytics] Retrieved analytics for news {newsId}");
                    // Null when the body has no "result" key.
                    return analyticsResponse?.Result;
                }
                else
                {
                    Console.WriteLine($"[Analytics] Failed to get analytics for news {newsId}: {response.StatusCode}");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Analytics] Error getting analytics for news {newsId}: {ex.Message}");
                return null;
            }
        }
    }

    // Response models for API deserialization
    internal class NewsAnalyticsTrackingResponse
    {
        /// <summary>
        /// Envelope for the like response; JsonProperty maps the camelCase keys.
        /// </summary>
        [JsonProperty("result")]
        public NewsAnalyticsTrackingResult? Result { get; set; }

        [JsonProperty("isSuccess")]
        public bool IsSuccess { get; set; }

        [JsonProperty("statusCode")]
        public int StatusCode { get; set; }
    }

    /// <summary>
    /// Holds the updated analytics returned after a like toggle.
    /// </summary>
    internal class NewsAnalyticsTrackingResult
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("analytics")]
        public NewsAnalyticsDto? Analytics { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; } = string.Empty;
    }

    /// <summary>
    /// Envelope for the analytics lookup, whose result is read directly as the analytics data.
    /// </summary>
    internal class NewsAnalyticsResponse
    {
        [JsonProperty("result")]
        public NewsAnalyticsDto? Result { get; set; }
    }
