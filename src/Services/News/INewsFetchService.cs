/*
 * Fetches news for a game environment and language, keeps the latest result and server state, and
 * raises events on success, failure and status change.
 */
using GameLauncher.Models.News;
using GameLauncher.Models.App;

namespace GameLauncher.Services.News;

public interface INewsFetchService
{
    event EventHandler<NewsContent> NewsFetched;
    event EventHandler NewsFetchFailed;
    event EventHandler<bool> ServerStatusChanged;

    NewsContent CurrentNewsContent { get; }
    bool IsServerOnline { get; }

    Task<NewsContent> FetchNewsAsync(AppInfo gameInfo, AppEnvironmentDto environment, string language);
    Task<bool> CheckServerStatusAsync(string url);
}
