/*
 * Fetches mod.io game and mod records by id with an API key, and downloads a file to a path with
 * optional progress and expected MD5.
 */
using System.Threading;
using System.Threading.Tasks;

namespace GameLauncher.Services.Mods;

public interface IModioApiClient
{
    Task<ModioGame?> GetGameAsync(long gameId, string apiKey, CancellationToken cancellationToken = default);
    Task<ModioMod?> GetModAsync(long gameId, long modId, string apiKey, CancellationToken cancellationToken = default);
    Task DownloadFileAsync(string binaryUrl, string targetPath, System.IProgress<double>? progress, string? expectedMd5, CancellationToken cancellationToken = default);
}
