/*
 * Loads, saves and clears cached news keyed by game id, environment id and language; ClearAllNews
 * takes no key.
 */
using GameLauncher.Models.News;

namespace GameLauncher.Services.News;

public interface INewsCacheService
{
    Task<NewsContent> LoadCachedNewsAsync(long gameId, long environmentId, string language);
    Task SaveCacheAsync(NewsContent newsContent, long gameId, long environmentId, string language);
    void ClearNewsCache(long gameId, long environmentId, string language);
    void ClearAllNews();
}
