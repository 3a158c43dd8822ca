/*
 * Feeds manifest-derived news data into launcher settings and builds per-game cache paths.
 * ApplyManifestUrls forwards four URL fields from the manifest to the configuration service. That
 * service can come through the constructor or later through SetLauncherConfigService, and it must
 * be present before the call or the URLs are skipped with a warning. UpdateServerStatus reads the
 * status string and logs it, and GetNewsCacheFilePath maps game, environment and language to a
 * file under the app-data cache.
 */
using System;
using System.IO;
using GameLauncher.Models;
using GameLauncher.Models.News;
using GameLauncher.Services.Configuration;
using Microsoft.Extensions.Logging;


namespace GameLauncher.Services.News;

/// <summary>
/// Handles URL management from manifest, server status, and news cache
/// </summary>
public class NewsUrlService : INewsUrlService
{
    private readonly ILogger<NewsUrlService> _logger;
    /// <summary>
    /// Not readonly because SetLauncherConfigService can replace it after construction; while it is
    /// null, ApplyManifestUrls only logs a warning.
    /// </summary>
    private ILauncherConfigurationService? _launcherConfigService;

    public NewsUrlService(ILogger<NewsUrlService> logger, ILauncherConfigurationService? launcherConfigService = null)
    {
        _logger = logger;
        _launcherConfigService = launcherConfigService;
        _logger.LogInformation("NewsUrlService initialized");
    }

    /// <summary>
    /// Set the launcher configuration service for updating shared properties
    /// </summary>
    public void SetLauncherConfigService(ILauncherConfigurationService service)
    {
        _launcherConfigService = service;
    }

    /// <summary>
    /// Apply URLs from manifest content via LauncherConfigurationService
    /// </summary>
    public void ApplyManifestUrls(NewsContent? newsContent)
    {
        // A null manifest is ignored silently, without the warning that is logged for a missing
        // service.
        if (newsContent == null) return;

        try
        {
            if (_launcherConfigService == null)
            {
                _logger.LogWarning("LauncherConfigurationService not set - cannot apply manifest URLs");
                return;
            }

            // Null URL fields become empty strings. Every other argument is a fixed empty string,
            // false, "Default" or "None", so each call passes the same values there whatever the
            // manifest holds.
            _launcherConfigService.UpdateUrls(
                newsContent.MyAccountUrl ?? "",
                newsContent.WebpageUrl ?? "",
                "",
                newsContent.PatchNotesUrl ?? "",
                newsContent.ReportBugUrl ?? "",
                "", "", "", "", "", "", "", "", "", "", "",
                "", "", "", "", "", "", "", "", "", "", "",
                false, false, false, false, false, false, false,
                false, false, false, false, false, false, false,
                false, false, false, false, false, false, false,
                false, false, false, false, false,
                "Default", false, false,
                "Default", false, false,
                "Default", false, false,
                "Default", false, false,
                "Default", false, false,
                "Default", false, false,
                "Default", false, false,
                "Default", false, false,
                "Default", false, false,
                "Default", false, false,
                "Default",
                "None",
                false, false, false, false, false, false,
                false, false, false, false, false);

            _logger.LogInformation("Manifest URLs applied via LauncherConfigurationService");
        }
        catch (Exception ex)
        {
            // Any exception from UpdateUrls is logged and swallowed, so callers never see a
            // failure from this method.
            _logger.LogError(ex, "Error applying manifest URLs");
        }
    }

    /// <summary>
    /// Update server status from manifest content
    /// </summary>
    public void UpdateServerStatus(NewsContent? newsContent)
    {
        if (newsContent == null) return;

        try
        {
            // Only the exact spellings "Online" and "online" count; for example "ONLINE" or "
            // Online" gives false, and a null status also gives false.
            bool isOnline = newsContent.ServerStatus == "Online" ||
                           newsContent.ServerStatus == "online";
            _logger.LogInformation("Server status updated (Online: {IsOnline})", isOnline);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating server status");
        }
    }

    /// <summary>
    /// Get news cache file path for a game environment and language
    /// Returns user-writable AppData path instead of program installation directory
    /// </summary>
    public string GetNewsCacheFilePath(long gameId, long environmentId, string language)
    {
        // Use AppData for user-writable cache
        var baseDir = Path.Combine(Models.Utility.GetAppDataCacheDirectory(), "News");
        var dir = Path.Combine(baseDir, gameId.ToString(), environmentId.ToString());
        // For gameId 7, environmentId 2 and language "en" this yields
        // <cache>/News/7/2/news_en.json. The path is only built here; nothing in this method
        // creates the directory.
        return Path.Combine(dir, $"news_{language}.json");
    }
}
