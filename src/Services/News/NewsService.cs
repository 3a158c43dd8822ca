using System;
using System.Threading.Tasks;
using GameLauncher.Models.App;
using GameLauncher.Models.News;
using Microsoft.Extensions.Logging;
namespace GameLauncher.Services.News
{
    /// <summary>
    /// Implementation of news service for fetching and caching launcher news (coordinator)
    /// </summary>
    public class NewsService : INewsService
    {
        private readonly INewsFetchService _fetchService;
        private readonly INewsCacheService _cacheService;
        private readonly INewsUrlService _urlService;
        private readonly ILogger<NewsService> _logger;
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
        /// Gets the current news content (delegated to fetch service)
        /// </summary>
        public NewsContent CurrentNewsContent => _fetchService.CurrentNewsContent;
        /// <summary>
        /// Gets whether server is online (delegated to fetch service)
        /// </summary>
        public bool IsServerOnline => _fetchService.IsServerOnline;
        /// <summary>
        /// Constructor
        /// </summary>
        public NewsService(ILogger<NewsService> logger)
        {
            _logger = logger;
            // Create a logger factory for the specialized services
            var loggerFactory = LoggerFactory.Create(builder => { });
            // Initialize specialized services
            _urlService = new NewsUrlService(loggerFactory.CreateLogger<NewsUrlService>(), null);
            _fetchService = new NewsFetchService(loggerFactory.CreateLogger<NewsFetchService>(), _urlService);
            _cacheService = new NewsCacheService(loggerFactory.CreateLogger<NewsCacheService>(), _urlService);
            // Wire up events from fetch service
            _fetchService.NewsFetched += (s, e) => NewsFetched?.Invoke(this, e);
            _fetchService.NewsFetchFailed += (s, e) => NewsFetchFailed?.Invoke(this, e);
            _fetchService.ServerStatusChanged += (s, e) => ServerStatusChanged?.Invoke(this, e);
            _logger.LogInformation("NewsService initialized as coordinator");
        }
        /// <summary>
        /// Fetch news from fetch service and handle caching
        /// </summary>
        public async Task<NewsContent> FetchNewsAsync(AppInfo gameInfo, AppEnvironmentDto environment, string language)
        {
            var newsContent = await _fetchService.FetchNewsAsync(gameInfo, environment, language);
            // Only successful fetches are cached; a failure leaves any earlier cache entry in
            // place. A non-null result means gameInfo and environment were non-null, so the Id
            // reads are guarded.
            if (newsContent != null)
            {
                // Cache the news using cache service
                await _cacheService.SaveCacheAsync(newsContent, gameInfo.App.Id, environment.Id, language);
            }
            return newsContent;
        }
        /// <summary>
        /// Load cached news file from cache service
        /// </summary>
        public async Task<NewsContent> LoadCachedNewsAsync(long gameId, long environmentId, string language)
        {
            // Reads only the cache and never triggers a fetch or any event.
            return await _cacheService.LoadCachedNewsAsync(gameId, environmentId, language);
        }
        /// <summary>
        /// Clear news content and cache
        /// </summary>
        public void ClearNews()
        {
            // Only the cache is cleared; CurrentNewsContent on the fetch service keeps its last
            // value.
            _cacheService.ClearAllNews();
            _logger.LogInformation("News content cleared");
        }
    }
}
