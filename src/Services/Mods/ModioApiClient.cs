/*
 * A small mod.io HTTP client. GetGameAsync and GetModAsync build a per-game base URL from a
 * launcher setting or a default template, add the API key and a time-based query parameter, and
 * deserialize the JSON, returning null on a non-success status. GetGameAsync also turns exceptions
 * other than cancellation into null with a logged hint, while GetModAsync lets transport
 * exceptions reach its caller. DownloadFileAsync streams a body to disk with percentage progress
 * and an optional MD5 check.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using GameLauncher.Models;
using Newtonsoft.Json;

namespace GameLauncher.Services.Mods
{
    using App = global::GameLauncher.App;
    /// <summary>
    /// Minimal mod.io v1 REST client. Uses the game's API Key (no user OAuth needed)
    /// and streams mod zip files straight to disk with integrity verification,
    /// keeping memory usage flat regardless of mod size.
    /// </summary>
    public class ModioApiClient : IModioApiClient
    {
        private static string API_BASE_URL_FORMAT => GameLauncher.Models.Patcher.LauncherSettings.Get("ModioApiBaseUrl") ?? "https://g-{0}.modapi.io/v1";
        /// <summary>
        /// Used both as the FileStream buffer size and as the size of each read from the response
        /// stream.
        /// </summary>
        private const int DOWNLOAD_BUFFER_SIZE = 81920; // 80 KB copy buffer

        private readonly HttpClient _httpClient;

        /// <summary>
        /// Cache-buster appended to mod.io READ requests. A unique throwaway query
        /// parameter makes each call a distinct URL, bypassing CDN edge caches so
        /// the client always reads the actual current state.
        /// </summary>
        private static string CacheBuster => $"_ts={DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}";

        public ModioApiClient(HttpClient httpClient)
        {
            // The 30-minute timeout is set on the injected client, so it also applies to the
            // metadata GET requests.
            _httpClient = httpClient;
            // Allow generous timeouts for large mod downloads.
            _httpClient.Timeout = TimeSpan.FromMinutes(30);
        }

        public async Task<ModioGame?> GetGameAsync(long gameId, string apiKey, CancellationToken cancellationToken = default)
        {
            var baseUrl = string.Format(API_BASE_URL_FORMAT, gameId);
            // The key is escaped so reserved characters such as '&' or '=' cannot break the query
            // string.
            var requestUrl = $"{baseUrl}/games/{gameId}?api_key={Uri.EscapeDataString(apiKey)}&{CacheBuster}";

            try
            {
                using var response = await _httpClient.GetAsync(requestUrl, cancellationToken);
                if (!response.IsSuccessStatusCode)
                {
                    // The hint only goes into the log message; the caller receives only null.
                    var hint = response.StatusCode switch
                    {
                        HttpStatusCode.Unauthorized => "the configured API Key is invalid or was revoked",
                        HttpStatusCode.Forbidden => "the configured API Key is not allowed to access this game",
                        HttpStatusCode.NotFound => "the Game ID is wrong, or the API Key does not belong to this game (hidden games are only visible to their own key)",
                        _ => "mod.io returned an unexpected status"
                    };
                    var errorMsg = $"[MODIO] GetGame failed for game {gameId}: HTTP {(int)response.StatusCode} ({hint})";
                    Console.WriteLine(errorMsg);
                    App.LogErrorToFile(errorMsg);
                    return null;
                }

                var json = await response.Content.ReadAsStringAsync(cancellationToken);
                return JsonConvert.DeserializeObject<ModioGame>(json);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                var errorMsg = $"[MODIO] GetGame failed for game {gameId}: {ex.Message}";
                Console.WriteLine(errorMsg);
                App.LogErrorToFile(errorMsg);
                return null;
            }
        }

        public async Task<ModioMod?> GetModAsync(long gameId, long modId, string apiKey, CancellationToken cancellationToken = default)
        {
            var baseUrl = string.Format(API_BASE_URL_FORMAT, gameId);
            var requestUrl = $"{baseUrl}/games/{gameId}/mods/{modId}?api_key={Uri.EscapeDataString(apiKey)}&{CacheBuster}";

            // There is no try/catch here, so network errors throw to the caller. InstallModAsync
            // reports them as Failed, and CheckForUpdatesAsync logs them and moves on to the next
            // mod.
            using var response = await _httpClient.GetAsync(requestUrl, cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                var errorMsg = $"[MODIO] GetMod failed for game {gameId} mod {modId}: HTTP {(int)response.StatusCode}";
                Console.WriteLine(errorMsg);
                App.LogErrorToFile(errorMsg);
                return null;
            }

            var json = await response.Content.ReadAsStringAsync(cancellationToken);
            return JsonConvert.DeserializeObject<ModioMod>(json);
        }

        public async Task DownloadFileAsync(string binaryUrl, string targetPath, IProgress<double>? progress, string? expectedMd5, CancellationToken cancellationToken = default)
        {
            var targetDir = Path.GetDirectoryName(targetPath)!;
            Directory.CreateDirectory(targetDir);

            // ResponseHeadersRead returns once the headers arrive, so the body is streamed instead
            // of buffered in memory. A non-success status throws HttpRequestException.
            using var response = await _httpClient.GetAsync(binaryUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            response.EnsureSuccessStatusCode();

            // -1 when the server sends no Content-Length. No intermediate progress is reported
            // then, only the final 100.
            var totalBytes = response.Content.Headers.ContentLength ?? -1L;
            var readBytes = 0L;

            await using (var contentStream = await response.Content.ReadAsStreamAsync(cancellationToken))
            await using (var fileStream = new FileStream(targetPath, FileMode.Create, FileAccess.Write, FileShare.None, DOWNLOAD_BUFFER_SIZE, useAsync: true))
            {
                var buffer = new byte[DOWNLOAD_BUFFER_SIZE];
                int read;
                while ((read = await contentStream.ReadAsync(buffer.AsMemory(0, buffer.Length), cancellationToken)) > 0)
                {
                    await fileStream.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
                    readBytes += read;

                    if (totalBytes > 0)
                    {
                        // Example: 40,960 of 81,920 bytes read reports 50.
                        progress?.Report(Math.Clamp((readBytes * 100.0) / totalBytes, 0, 100));
                    }
                }
            }

            // Runs after both streams are disposed, so the hash covers the fully written file. The
            // comparison ignores case because the computed hex is uppercase.
            if (!string.IsNullOrWhiteSpace(expectedMd5))
            {
                var actualMd5 = await ComputeMd5Async(targetPath, cancellationToken);
                if (!actualMd5.Equals(expectedMd5, StringComparison.OrdinalIgnoreCase))
                {
                    try { File.Delete(targetPath); } catch {/* ignore cleanup failure */}
                    throw new InvalidOperationException($"MD5 mismatch for downloaded modfile (expected {expectedMd5}, got {actualMd5})");
                }
            }

            // Sent after a successful check, and also when no total length was known.
            progress?.Report(100);
        }

        private static async Task<string> ComputeMd5Async(string filePath, CancellationToken cancellationToken)
        {
            using var md5 = MD5.Create();
            await using var stream = File.OpenRead(filePath);
            var hash = await md5.ComputeHashAsync(stream, cancellationToken);
            // Uppercase hex digits with no separators, two per hash byte.
            return Convert.ToHexString(hash);
        }
    }
}
