/*
 * Stores NewsContent as indented JSON, one file per game, environment and language, using the file
 * path supplied by the URL service. It can read, delete or wipe those files. Each method catches
 * and logs its own exceptions, so callers never see a failure: loading gives null, and saving or
 * clearing just stops.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using GameLauncher.Models.News;

namespace GameLauncher.Services.News;

/// <summary>
/// Service for news cache management operations
/// </summary>
public class NewsCacheService : INewsCacheService
{
    private readonly ILogger<NewsCacheService> _logger;
    /// <summary>
    /// Supplies the cache file path. The load, save and clear methods pass it the same game,
    /// environment and language values, so a save and a later load or clear use the same file.
    /// </summary>
    private readonly INewsUrlService _urlService;

    public NewsCacheService(ILogger<NewsCacheService> logger, INewsUrlService urlService)
    {
        _logger = logger;
        _urlService = urlService;

        _logger.LogInformation("NewsCacheService initialized");
    }

    /// <summary>
    /// Load cached news content from multi-tenant cache
    /// </summary>
    public async Task<NewsContent?> LoadCachedNewsAsync(long gameId, long environmentId, string language)
    {
        try
        {
            var cacheFile = _urlService.GetNewsCacheFilePath(gameId, environmentId, language);

            // A missing file is the normal first-run case, so it returns null without logging an
            // error.
            if (!System.IO.File.Exists(cacheFile))
            {
                _logger.LogInformation("No cached news found");
                return null;
            }

            var cachedJson = await System.IO.File.ReadAllTextAsync(cacheFile);
            // Malformed JSON throws and ends in the catch below. Text that deserializes to null,
            // such as the literal null, falls through to the final return null.
            var newsContent = Newtonsoft.Json.JsonConvert.DeserializeObject<NewsContent>(cachedJson);

            if (newsContent != null)
            {
                _logger.LogInformation("Cached news loaded successfully");
                return newsContent;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading cached news");
        }

        return null;
    }

    /// <summary>
    /// Save news content to multi-tenant cache
    /// </summary>
    public async Task SaveCacheAsync(NewsContent newsContent, long gameId, long environmentId, string language)
    {
        // A null payload is dropped without writing, so any existing cache file stays as it was.
        if (newsContent == null)
        {
            return;
        }

        try
        {
            var cacheFile = _urlService.GetNewsCacheFilePath(gameId, environmentId, language);

            // Ensure cache directory exists
            var cacheDir = System.IO.Path.GetDirectoryName(cacheFile);
            // The write below does not create missing folders, so the first save for a key creates
            // the directory first.
            if (!System.IO.Directory.Exists(cacheDir))
            {
                System.IO.Directory.CreateDirectory(cacheDir!);
            }

            var json = Newtonsoft.Json.JsonConvert.SerializeObject(newsContent, Newtonsoft.Json.Formatting.Indented);
            // Replaces any earlier cache file for this key as a whole.
            await System.IO.File.WriteAllTextAsync(cacheFile, json);

            _logger.LogInformation("News cached to: " + cacheFile);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error caching news content");
        }
    }

    /// <summary>
    /// Clear news cache for a specific game/environment/language
    /// </summary>
    public void ClearNewsCache(long gameId, long environmentId, string language)
    {
        try
        {
            var cacheFile = _urlService.GetNewsCacheFilePath(gameId, environmentId, language);
            if (System.IO.File.Exists(cacheFile))
            {
                System.IO.File.Delete(cacheFile);
                _logger.LogInformation("News cache cleared: " + cacheFile);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error clearing news cache");
        }
    }

    /// <summary>
    /// Clear all cached news
    /// </summary>
    public void ClearAllNews()
    {
        try
        {
            var cacheDir = System.IO.Path.Combine(
                Models.Utility.GetAppDataCacheDirectory(),
                "News");

            // Deletes recursively, removing every file and subfolder under News. A missing folder
            // counts as already cleared.
            if (System.IO.Directory.Exists(cacheDir))
            {
                System.IO.Directory.Delete(cacheDir, true);
                _logger.LogInformation("All news cache cleared");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error clearing all news cache");
        }
    }
}
