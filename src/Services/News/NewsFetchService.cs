/*
 * Fetches launcher news through a manifest lookup and reports the outcome both as a return value
 * and as events. FetchNewsAsync checks its inputs and the USE_NEWS_MANIFEST switch, then asks
 * NewsManifestFunctions for content. A non-null result goes to the injected URL service to update
 * server status and apply manifest URLs. It then has its images preloaded, is stored in
 * CurrentNewsContent and is announced through NewsFetched. Every failure path, including a caught
 * exception, raises NewsFetchFailed and returns null. CheckServerStatusAsync is a separate
 * reachability probe that shares no state with the fetch path.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using GameLauncher.Localization;
using GameLauncher.Models;
using GameLauncher.Models.App;
using GameLauncher.Models.News;
using GameLauncher.Models.Patcher;
using Microsoft.Extensions.Logging;
namespace GameLauncher.Services.News
{
    /// <summary>
    /// Service responsible for fetching news content from remote sources only
    /// </summary>
    public class NewsFetchService : INewsFetchService
    {
        private readonly ILogger<NewsFetchService> _logger;
        /// <summary>
        /// Shared URL service that receives each successfully fetched content for server-status and
        /// URL handling before subscribers are notified.
        /// </summary>
        private readonly INewsUrlService _urlService;
        /// <summary>
        /// Event triggered when news content is successfully fetched
        /// </summary>
        public event EventHandler<NewsContent> NewsFetched;
        /// <summary>
        /// Event triggered when news fetch fails
        /// </summary>
        public event EventHandler NewsFetchFailed;
        /// <summary>
        /// Event triggered when server status changes
        /// </summary>
        public event EventHandler<bool> ServerStatusChanged;
        /// <summary>
        /// Gets the current news content
        /// </summary>
        public NewsContent CurrentNewsContent { get; private set; } = null;
        /// <summary>
        /// Gets whether server is online
        /// </summary>
        public bool IsServerOnline { get; private set; } = false;
        /// <summary>
        /// Constructor
        /// </summary>
        public NewsFetchService(ILogger<NewsFetchService> logger, INewsUrlService urlService)
        {
            _logger = logger;
            _urlService = urlService;
            _logger.LogInformation("NewsFetchService initialized");
        }
        /// <summary>
        /// Fetch news from remote URL using the manifest approach
        /// </summary>
        public async Task<NewsContent> FetchNewsAsync(AppInfo gameInfo, AppEnvironmentDto environment, string language)
        {
            // Both arguments are dereferenced below, so a null one is reported as a failed fetch
            // instead of throwing; language is not checked and is passed through as given.
            if (gameInfo == null || environment == null)
            {
                _logger.LogWarning("Cannot fetch news: gameInfo or environment is null");
                NewsFetchFailed?.Invoke(this, EventArgs.Empty);
                return null;
            }
            // The catch below also receives several other failures and raises NewsFetchFailed for
            // them: a null gameInfo.App, an error from the manifest lookup, and an exception
            // thrown by a URL-service call or by a NewsFetched handler.
            try
            {
                _logger.LogInformation($"Fetching news for {gameInfo.App.Title} ({environment.Name}) in {language}");
                NewsContent newsContent = null;
                // Try manifest approach (if enabled)
                if (LauncherConfig.USE_NEWS_MANIFEST)
                {
                    _logger.LogInformation("Attempting to fetch news using manifest approach");
                    // Use the FetchNewsWithManifest method
                    newsContent = await NewsManifestFunctions.FetchNewsWithManifest(
                        gameInfo.App.Id,
                        environment.Id,
                        language
                    ).ConfigureAwait(false);
                    // Because of ConfigureAwait(false), the code from here on, including the
                    // NewsFetched invocation, may run on a thread-pool thread rather than the
                    // caller's context.
                    if (newsContent != null)
                    {
                        _logger.LogInformation("News fetched successfully using manifest approach");
                        _logger.LogInformation($"Manifest data applied: {newsContent.News?.Count ?? 0} main news, {newsContent.SubNews?.Count ?? 0} sub news");
                        _logger.LogInformation($"Server status: {newsContent.ServerStatus}");
                        _logger.LogInformation($"Analytics: Views={newsContent.Analytics?.TotalViews ?? 0}, Likes={newsContent.Analytics?.TotalLikes ?? 0}");
                        // CurrentNewsContent is only replaced on success; every failure path
                        // leaves the previously fetched content in place.
                        CurrentNewsContent = newsContent;
                        _urlService.UpdateServerStatus(newsContent);
                        // Apply manifest URLs
                        _urlService.ApplyManifestUrls(newsContent);
                        // Preload images
                        PreloadNewsImages(newsContent);
                        // Subscribers are notified only after the URL service has processed the
                        // content and image preloads have been started.
                        NewsFetched?.Invoke(this, newsContent);
                        return newsContent;
                    }
                    else
                    {
                        _logger.LogWarning("Manifest approach returned null");
                        NewsFetchFailed?.Invoke(this, EventArgs.Empty);
                        return null;
                    }
                }
                else
                {
                    _logger.LogWarning("USE_NEWS_MANIFEST is disabled");
                    NewsFetchFailed?.Invoke(this, EventArgs.Empty);
                    return null;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error fetching news");
                NewsFetchFailed?.Invoke(this, EventArgs.Empty);
                return null;
            }
        }
        /// <summary>
        /// Check if a specific server is reachable
        /// </summary>
        public async Task<bool> CheckServerStatusAsync(string url)
        {
            try
            {
                // Creates a new client per call with a 5-second timeout. A timeout, DNS or
                // connection error throws and is turned into false by the catch, and a non-2xx
                // reply such as 404 also yields false.
                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(5);
                    var response = await httpClient.GetAsync(url);
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Server status check failed");
                return false;
            }
        }
        /// <summary>
        /// Preload images from news content
        /// </summary>
        private static void PreloadNewsImages(NewsContent newsContent)
        {
            // Either list may be null, and entries whose ImageURL is null, empty or
            // whitespace-only are skipped; the preload calls are not awaited here.
            if (newsContent.News != null)
            {
                foreach (var mainNews in newsContent.News)
                {
                    if (!string.IsNullOrWhiteSpace(mainNews.ImageURL))
                    {
                        Utility.PreloadImageAsync(mainNews.ImageURL);
                    }
                }
            }
            if (newsContent.SubNews != null)
            {
                foreach (var subNews in newsContent.SubNews)
                {
                    if (!string.IsNullOrWhiteSpace(subNews.ImageURL))
                    {
                        Utility.PreloadImageAsync(subNews.ImageURL);
                    }
                }
            }
        }
    }
}
