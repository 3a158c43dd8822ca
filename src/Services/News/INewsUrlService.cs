/*
 * Applies manifest URLs and server status to news content and builds per-key cache file paths.
 */
using GameLauncher.Models.News;

namespace GameLauncher.Services.News;

public interface INewsUrlService
{
    void ApplyManifestUrls(NewsContent newsContent);
    void UpdateServerStatus(NewsContent newsContent);
    string GetNewsCacheFilePath(long gameId, long environmentId, string language);
}
