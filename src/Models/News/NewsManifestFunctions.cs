/*
 * Loads the news manifest for one app environment and language and turns it into display-ready
 * news content. FetchNewsWithManifest calls LoadAndApply, which tries the backend through
 * FetchNewsManifestAsync and falls back to NewsManifestCache when that returns null. The manifest
 * it finds is passed to ApplyNewsManifestChanges, whose lasting effect is setting
 * LauncherConfig.ShowServerStatus. FetchNewsWithManifest then gates on IsEnabled and
 * MaintenanceMode, copies URL, server, metadata and analytics fields onto the manifest's
 * NewsContent, and stores that in NewsCache. Every await uses ConfigureAwait(false), so code after
 * these calls may resume off the caller's context.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;
using GameLauncher.Models.Patcher;
using GameLauncher.Models.News;
using Newtonsoft.Json;

namespace GameLauncher.Models.News;
using App = global::GameLauncher.App;

/// <summary>
/// Functions for managing the news manifest - the central control for all news functionality
/// </summary>
public static class NewsManifestFunctions
{
    /// <summary>
    /// Loads the news manifest from the backend API
    /// </summary>
    public static async Task<NewsManifestJSON?> LoadAndApply(long appId, long environmentId, string? language = null)
    {
        Console.WriteLine($"[NEWS_MANIFEST/LOAD] ========== LoadAndApply started for App {appId}, Environment {environmentId}, Language {language ?? "default"} ==========");
        App.LogErrorToFile($"NewsManifestFunctions: LoadAndApply - App ID: {appId}, Environment ID: {environmentId}, Language: {language ?? "default"}");
        
        Console.WriteLine($"[NEWS_MANIFEST/FETCH] Attempting to fetch from backend API...");
        // Fetch from backend API
        var manifest = await FetchNewsManifestAsync(appId, environmentId, language).ConfigureAwait(false);
        // A 404 does not come back as null: FetchNewsManifestAsync builds a manifest with this
        // appId and no NewsContent, so it lands here and becomes a null return without consulting
        // the cache. A deserialized manifest whose newsContent is absent and whose appId equals
        // the requested one takes the same branch.
        if (manifest != null)
        {
            // Check if this is a "no news configured" response (404)
            // We identify this by checking if we got a manifest but with null NewsContent
            // and the manifest has the matching AppId (meaning we successfully fetched a template)
            if (manifest.NewsContent == null && manifest.AppId == appId)
            {
                Console.WriteLine($"[NEWS_MANIFEST/NO_NEWS] Environment has no news configured (404) - returning null to clear panels");
                App.LogErrorToFile($"NewsManifestFunctions: Environment {environmentId} has no news configured - clearing old news");
                return null; // Return null to clear the news panels
            }
            
            Console.WriteLine($"[NEWS_MANIFEST/SUCCESS] Manifest fetched from backend, applying changes...");
            App.LogErrorToFile($"NewsManifestFunctions: Manifest fetched successfully, IsEnabled: {manifest.IsEnabled}, MaintenanceMode: {manifest.MaintenanceMode}");
            
            // The bool from ApplyNewsManifestChanges is discarded, so the manifest is returned
            // even when applying its settings failed.
            await ApplyNewsManifestChanges(manifest).ConfigureAwait(false);
            return manifest;
        }
        
        // If backend fetch failed, try cache as fallback
        Console.WriteLine($"[NEWS_MANIFEST/CACHE] Backend fetch failed (network error), trying cache...");
        // Reached when FetchNewsManifestAsync returned null: an exception such as a network error,
        // a non-success status other than 404, an empty body, or JSON that deserialized to null.
        App.LogErrorToFile("NewsManifestFunctions: Backend fetch failed (network error), attempting to load from cache");
        // The cache is keyed by the environment ID and the language as a string, matching the key
        // SaveAsync uses after a successful fetch.
        manifest = await NewsManifestCache.LoadAsync(appId, $"{environmentId}_{language}").ConfigureAwait(false);
        
        // With a null language and environment 7 the key is "7_", so an entry saved under a named
        // language is not found by a call made without one.
        if (manifest != null)
        {
            Console.WriteLine($"[NEWS_MANIFEST/CACHE_SUCCESS] Manifest loaded from cache, applying changes...");
            App.LogErrorToFile("NewsManifestFunctions: Manifest loaded from cache successfully");
            await ApplyNewsManifestChanges(manifest).ConfigureAwait(false);
            return manifest;
        }

        // This null and the no-news null look the same to callers, so they cannot tell a load
        // failure from an environment with no news.
        Console.WriteLine($"[NEWS_MANIFEST/ERROR] Failed to load manifest from both backend and cache");
        App.LogErrorToFile($"NewsManifestFunctions: ERROR - Failed to load manifest for App {appId}, Environment {environmentId}");
        return null;
    }

    /// <summary>
    /// Returns null on any exception, an empty body or a null deserialization, and a stub manifest
    /// with NewsContent null on 404; a manifest is written to NewsManifestCache only after it
    /// deserializes to a non-null object.
    /// </summary>
    public static async Task<NewsManifestJSON?> FetchNewsManifestAsync(long appId, long environmentId, string? language = null)
    {
        try
        {
            // Build backend URL
            var url = $"{LauncherConfig.BACKEND_URL}News/manifest/{environmentId}";
            // A null or whitespace language leaves out the query string; environment 42 with "de"
            // gives News/manifest/42?language=de, with the value escaped by Uri.EscapeDataString.
            if (!string.IsNullOrWhiteSpace(language))
            {
                url += $"?language={Uri.EscapeDataString(language)}";
            }
            
            Console.WriteLine($"[NEWS_MANIFEST/API] Fetching from URL: {url}");
            App.LogErrorToFile($"NewsManifestFunctions: Fetching manifest from: {url}");
            
            // Relax TLS validation for localhost (development only)
            var handler = new System.Net.Http.HttpClientHandler();
            // This is a substring test on the whole URL; the callback then accepts a certificate
            // with policy errors only when the request URI itself is loopback, so a matching
            // non-loopback host still needs clean validation.
            if (url.Contains("localhost") || url.Contains("127.0.0.1"))
            {
                handler.ServerCertificateCustomValidationCallback = 
                    (message, cert, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None
                        || message.RequestUri?.IsLoopback == true; // Accept self-signed certs only for loopback hosts
            }
            
            // Client and handler are created per call and disposed when the method exits, since
            // the client disposes the handler passed to its constructor.
            using var client = new System.Net.Http.HttpClient(handler);
            client.DefaultRequestHeaders.UserAgent.ParseAdd("GameLauncherClient/1.0");
            client.DefaultRequestHeaders.Add("X-API-KEY", LauncherConfig.CLIENT_ID);
            
            var response = await client.GetAsync(url).ConfigureAwait(false);
            
            Console.WriteLine($"[NEWS_MANIFEST/API] Response status: {response.StatusCode}");
            
            // Handle 404 as "no news configured" - return null to clear panels
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                Console.WriteLine($"[NEWS_MANIFEST/API] 404 Not Found - No news configured for this environment");
                App.LogErrorToFile($"NewsManifestFunctions: 404 Not Found - No news configured for environment {environmentId}");
                // The stub carries the requested appId so LoadAndApply can recognise it by an
                // AppId match plus null NewsContent; it returns before the cache save, so a 404
                // never overwrites a cached manifest.
                return new NewsManifestJSON
                {
                    AppId = appId,
                    Environment = environmentId.ToString(),
                    NewsContent = null
                };
            }
            
            // Any other non-success status throws HttpRequestException here, which the catch turns
            // into a null return.
            response.EnsureSuccessStatusCode();

            var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            Console.WriteLine($"[NEWS_MANIFEST/API] Response length: {json?.Length ?? 0} characters");
            
            if (string.IsNullOrWhiteSpace(json))
            {
                Console.WriteLine($"[NEWS_MANIFEST/API] ERROR - Response is empty");
                App.LogErrorToFile("NewsManifestFunctions: API response is empty");
                return null;
            }

            // NullValueHandling.Ignore skips JSON nulls so property initializers stay in place,
            // for example a null cacheSettings keeps the default object with 5 minutes;
            // MissingMemberHandling.Ignore drops unknown fields instead of failing.
            var manifest = JsonConvert.DeserializeObject<NewsManifestJSON>(json, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            });
            
            if (manifest != null)
            {
                Console.WriteLine($"[NEWS_MANIFEST/API] Manifest deserialized - Has NewsContent: {manifest.NewsContent != null}");
                App.LogErrorToFile($"NewsManifestFunctions: Manifest deserialized - NewsContent is null: {manifest.NewsContent == null}");
                
                if (manifest.NewsContent != null)
                {
                    Console.WriteLine($"[NEWS_MANIFEST/API] NewsContent has {manifest.NewsContent.News?.Count ?? 0} main news, {manifest.NewsContent.SubNews?.Count ?? 0} sub news");
                    App.LogErrorToFile($"NewsManifestFunctions: NewsContent - Main: {manifest.NewsContent.News?.Count ?? 0}, Sub: {manifest.NewsContent.SubNews?.Count ?? 0}");
                }
                
                // Cache the manifest for offline access
                await NewsManifestCache.SaveAsync(appId, $"{environmentId}_{language}", manifest).ConfigureAwait(false);
                Console.WriteLine($"[NEWS_MANIFEST/CACHE] Manifest saved to cache");
            }
            else 
            {
                Console.WriteLine($"[NEWS_MANIFEST/API] ERROR - Deserialization returned null");
                App.LogErrorToFile("NewsManifestFunctions: Manifest deserialization returned null");
            }
            
            // May be null when deserialization yields nothing, which LoadAndApply treats like a
            // network failure and answers from the cache.
            return manifest;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[NEWS_MANIFEST/ERROR] Error fetching manifest from API: {ex.Message}");
            Console.WriteLine($"[NEWS_MANIFEST/ERROR] Stack trace: {ex.StackTrace}");
            App.LogErrorToFile($"NewsManifestFunctions: Error fetching manifest from API: {ex.Message}");
            return null;
        }
    }
    
    /// <summary>
    /// Applies the news manifest changes to the launcher settings
    /// </summary>
    public static async Task<bool> ApplyNewsManifestChanges(NewsManifestJSON newsManifest)
    {
        if (newsManifest == null)
        {
            App.LogErrorToFile("NewsManifestFunctions: Cannot apply manifest changes - manifest is null");
            return false;
        }
        
        // The method is marked async but has no await, so it runs synchronously and hands back a
        // completed task.
        try
        {
            // Log cache settings - feature flags are handled by LauncherManifest
            if (newsManifest.CacheSettings != null)
            {
                App.LogErrorToFile($"NewsManifestFunctions: Cache expiration set to: {newsManifest.CacheSettings.CacheExpirationMinutes} minutes");
            }
            
            // NOTE: Slideshow settings are controlled by LauncherManifest
            // NewsManifest's SlideShowSettings are ignored to ensure intended behavior
            if (newsManifest.SlideShowSettings != null)
            {
                App.LogErrorToFile($"NewsManifestFunctions: NewsManifest has slideshow settings (AutoPlay: {newsManifest.SlideShowSettings.AutoPlay}, Interval: {newsManifest.SlideShowSettings.IntervalSeconds}s) but these are IGNORED - LauncherManifest controls slideshow behavior");
            }
            
            // Apply display settings from NewsManifest
            if (newsManifest.DisplaySettings != null)
            {
                // This writes a launcher-wide setting, so the last manifest applied, whether from
                // backend or cache, decides whether server status is shown.
                LauncherConfig.ShowServerStatus = newsManifest.DisplaySettings.ShowServerStatus;
                App.LogErrorToFile($"NewsManifestFunctions: Display settings applied - ShowServerStatus: {newsManifest.DisplaySettings.ShowServerStatus}");
            }
            
            // Cache is handled by SaveAsync when manifest is fetched
            
            App.LogErrorToFile($"NewsManifestFunctions: Applied manifest settings for app {newsManifest.AppId}, environment: {newsManifest.Environment}");
            return true;
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"NewsManifestFunctions: Error applying manifest changes: {ex.Message}");
            return false;
        }
    }
    
    /// <summary>
    /// Fetches news content from manifest and returns it
    /// </summary>
    public static async Task<NewsContent?> FetchNewsWithManifest(long appId, long environmentId, string language)
    {
        // Returns null when no manifest is available, news is disabled, maintenance mode is on, or
        // anything throws; a manifest without NewsContent also yields null but still logs success.
        try
        {
            // Load and apply manifest
            var manifest = await LoadAndApply(appId, environmentId, language).ConfigureAwait(false);
            if (manifest == null)
            {
                App.LogErrorToFile($"NewsManifestFunctions: No manifest found for app {appId} in environment {environmentId}");
                return null;
            }
            
            // Check if news should be displayed based on manifest
            if (!manifest.IsEnabled)
            {
                App.LogErrorToFile($"NewsManifestFunctions: News is disabled for app {appId} in environment {environmentId}");
                return null;
            }
            
            if (manifest.MaintenanceMode)
            {
                App.LogErrorToFile($"NewsManifestFunctions: News is in maintenance for app {appId} in environment {environmentId}");
                return null;
            }
            
            // Get news content from manifest
            var newsContent = manifest.NewsContent;
            if (newsContent != null)
            {
                // Apply URL settings from manifest
                if (manifest.URLSettings != null)
                {
                    // These replace the URLs the content carried with the manifest's URL settings,
                    // which are empty strings when the JSON omits them.
                    newsContent.MyAccountUrl = manifest.URLSettings.MyAccountURL;
                    newsContent.WebpageUrl = manifest.URLSettings.WebpageURL;
                    newsContent.PatchNotesUrl = manifest.URLSettings.PatchNotesURL;
                    newsContent.TermsOfServiceUrl = manifest.URLSettings.TermsOfServiceURL;
                    newsContent.PrivacyPolicyUrl = manifest.URLSettings.PrivacyPolicyURL;
                    newsContent.ReportBugUrl = manifest.URLSettings.ReportBugURL;
                }
                
                // Apply server status from manifest
                if (manifest.ServerSettings != null)
                {
                    newsContent.ServerStatus = manifest.ServerSettings.ServerStatus;
                }
                
                // Apply metadata
                newsContent.AppTitle = manifest.AppId.ToString();
                // AppTitle above is the app id as text, so AppId 1001 gives "1001"; Date takes
                // UpdatedDate, which is the object's creation time when the JSON omits
                // updatedDate.
                newsContent.Environment = manifest.Environment;
                newsContent.Language = manifest.Language;
                newsContent.Region = manifest.Region;
                newsContent.Date = manifest.UpdatedDate;
                newsContent.Analytics = manifest.Analytics;
                newsContent.NewsId = manifest.Id;
                
                // Apply analytics to main news items for persistence across cache clears
                if (newsContent.News != null && newsContent.News.Count > 0 && manifest.Analytics != null)
                {
                    App.LogErrorToFile($"NewsManifestFunctions: Applying analytics to {newsContent.News.Count} main news items");
                    // Each main news item receives the same manifest-wide totals, so three items
                    // under a manifest with TotalViews 50 each show 50 views; sub news items are
                    // left untouched.
                    foreach (var mainNews in newsContent.News)
                    {
                        mainNews.ViewsCount = manifest.Analytics.TotalViews;
                        mainNews.LikesCount = manifest.Analytics.TotalLikes;
                        mainNews.IsLikedByUser = manifest.Analytics.HasLiked;
                        mainNews.CommentsCount = manifest.Analytics.TotalComments;
                        mainNews.NewsId = manifest.Id.ToString();
                    }
                }
                
                // Save to cache
                var cacheKey = long.Parse($"{appId}{environmentId.ToString().PadLeft(6, '0')}");
                // The key concatenates digits rather than adding them: appId 12 and environmentId
                // 34 give "12" + "000034", parsed as 12000034; environment ids longer than six
                // digits are appended in full.
                await NewsCache.SaveAsync(cacheKey, language, newsContent).ConfigureAwait(false);
                App.LogErrorToFile($"NewsManifestFunctions: News cached with key {cacheKey}");
            }
            
            App.LogErrorToFile($"NewsManifestFunctions: Successfully fetched and processed news from manifest");
            return newsContent;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[NEWS_MANIFEST/FETCH_ERROR] Error fetching news with manifest: {ex.Message}");
            Console.WriteLine($"[NEWS_MANIFEST/FETCH_ERROR] Stack trace: {ex.StackTrace}");
            App.LogErrorToFile($"NewsManifestFunctions: Error fetching news with manifest: {ex.Message}");
            App.LogErrorToFile($"NewsManifestFunctions: Stack trace: {ex.StackTrace}");
            return null;
        }
    }
}
