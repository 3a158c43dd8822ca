/*
 * Pairs news fetching with cached loading, exposing the same events and state properties as
 * INewsFetchService, plus a ClearNews call.
 */
using GameLauncher.Models.News;
using GameLauncher.Models.App;

namespace GameLauncher.Services.News;

public interface INewsService
{
    event EventHandler<NewsContent> NewsFetched;
    event EventHandler NewsFetchFailed;
    event EventHandler<bool> ServerStatusChanged;

    NewsContent CurrentNewsContent { get; }
    bool IsServerOnline { get; }

    Task<NewsContent> FetchNewsAsync(AppInfo gameInfo, AppEnvironmentDto environment, string language);
    Task<NewsContent> LoadCachedNewsAsync(long gameId, long environmentId, string language);
    void ClearNews();
}
