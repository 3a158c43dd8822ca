/*
 * Fetches the active popups for one launcher from the backend's popup manifest endpoint and
 * returns them as a read-only list. The method checks its inputs and BACKEND_URL, builds the URL
 * with an optional language query, sends a single GET with a 15-second timeout, and deserializes a
 * JSON array. Bad input, a 404, other non-success codes, an empty or unparseable body,
 * cancellation and network errors all return an empty array instead of throwing. Progress is
 * written to the console.
 */
using GameLauncher.Models.LauncherPopup;
using GameLauncher.Models.Patcher;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace GameLauncher.Services.LauncherPopup;

/// <summary>
/// Fetches the active launcher popup manifest from the backend API.
/// </summary>
public sealed class LauncherPopupService : ILauncherPopupService
{
    private readonly ILogger<LauncherPopupService> _logger;

    /// <summary>
    /// Property names match case-insensitively. Enum values must arrive as strings, because the
    /// converter rejects integers.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, false) },
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    public LauncherPopupService(ILogger<LauncherPopupService> logger)
    {
        _logger = logger;
    }

    public async Task<IReadOnlyList<LauncherPopupManifestItem>> FetchActivePopupsAsync(
        long launcherId,
        string? languageCode,
        string? clientId,
        CancellationToken ct = default)
    {
        // Logs only whether clientId is present, never its value.
        Console.WriteLine($"[LauncherPopup] FetchActivePopupsAsync – launcherId={launcherId}, clientId={(string.IsNullOrEmpty(clientId) ? "EMPTY" : "SET")}");

        // A non-positive launcherId or a blank clientId returns an empty list before any network
        // call.
        if (launcherId <= 0)
        {
            Console.WriteLine("[LauncherPopup] Invalid launcherId – skipping fetch");
            return Array.Empty<LauncherPopupManifestItem>();
        }

        if (string.IsNullOrWhiteSpace(clientId))
        {
            Console.WriteLine("[LauncherPopup] Missing client id – skipping fetch");
            return Array.Empty<LauncherPopupManifestItem>();
        }

        // Trailing slashes are trimmed so the join below produces a single slash. A null or blank
        // BACKEND_URL ends the fetch.
        var backendUrl = LauncherConfig.BACKEND_URL?.TrimEnd('/') ?? string.Empty;
        if (string.IsNullOrWhiteSpace(backendUrl))
        {
            Console.WriteLine("[LauncherPopup] BACKEND_URL is not configured – skipping fetch");
            return Array.Empty<LauncherPopupManifestItem>();
        }

        // For example, launcherId 7 with languageCode "pt-BR" gives
        // .../launcherpopup/manifest/7?languageCode=pt-BR. The language code is escaped with
        // Uri.EscapeDataString.
        var url = $"{backendUrl}/launcherpopup/manifest/{launcherId}";
        if (!string.IsNullOrWhiteSpace(languageCode))
        {
            url = $"{url}?languageCode={Uri.EscapeDataString(languageCode)}";
        }

        Console.WriteLine($"[LauncherPopup] Fetching manifest from: {url}");

        try
        {
            // TLS bypass for self-signed dev certificates on localhost
            var handler = new HttpClientHandler();
            if (url.Contains("localhost", StringComparison.OrdinalIgnoreCase) ||
                url.Contains("127.0.0.1"))
            {
                handler.ServerCertificateCustomValidationCallback = (request, _, _, errors) =>
                    errors == SslPolicyErrors.None || request.RequestUri?.IsLoopback == true;
            }

            // A new client is created for each call and disposed when the call ends. When the
            // 15-second timeout expires, HttpClient throws TaskCanceledException, which is caught
            // by the OperationCanceledException handler.
            using var client = new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(15),
            };

            client.DefaultRequestHeaders.UserAgent.ParseAdd("GameLauncherClient/1.0");
            // clientId is sent as the X-API-KEY header value.
            client.DefaultRequestHeaders.Add("X-API-KEY", clientId);

            using var response = await client.GetAsync(url, ct).ConfigureAwait(false);

            Console.WriteLine($"[LauncherPopup] HTTP response: {(int)response.StatusCode} {response.StatusCode}");

            // A 404 means no popups are configured. It is checked before the general non-success
            // branch and also yields an empty list.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                Console.WriteLine("[LauncherPopup] 404 – no popups configured for this launcher");
                return Array.Empty<LauncherPopupManifestItem>();
            }

            if (!response.IsSuccessStatusCode)
            {
                Console.WriteLine($"[LauncherPopup] Non-success status {response.StatusCode}");
                return Array.Empty<LauncherPopupManifestItem>();
            }

            var json = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            // The log shows at most the first 200 characters of the body.
            Console.WriteLine($"[LauncherPopup] Response JSON ({json.Length} chars): {json.Substring(0, Math.Min(200, json.Length))}");

            if (string.IsNullOrWhiteSpace(json))
            {
                Console.WriteLine("[LauncherPopup] Empty manifest response");
                return Array.Empty<LauncherPopupManifestItem>();
            }

            // Parse errors are caught here, so the full body is logged and an empty list is still
            // returned without reaching the outer handler.
            try
            {
                var manifest = JsonSerializer.Deserialize<List<LauncherPopupManifestItem>>(json, _jsonOptions);
                // Both an empty JSON array and a literal null end here.
                if (manifest is null || manifest.Count == 0)
                {
                    Console.WriteLine("[LauncherPopup] Manifest returned zero popups after deserialization");
                    return Array.Empty<LauncherPopupManifestItem>();
                }

                Console.WriteLine($"[LauncherPopup] Manifest fetched: {manifest.Count} popup(s)");
                return manifest;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[LauncherPopup] Deserialization FAILED: {ex.Message}");
                Console.WriteLine($"[LauncherPopup] JSON was: {json}");
                return Array.Empty<LauncherPopupManifestItem>();
            }
        }
        catch (OperationCanceledException)
        {
            Console.WriteLine("[LauncherPopup] Fetch cancelled");
            return Array.Empty<LauncherPopupManifestItem>();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[LauncherPopup] Error fetching popup manifest: {ex}");
            return Array.Empty<LauncherPopupManifestItem>();
        }
    }
}
