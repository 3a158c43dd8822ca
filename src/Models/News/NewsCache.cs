/*
 * Persists news feeds as indented JSON files and reads them back, one file per app id and
 * language. The file's last write time serves as the cache timestamp. Every member rebuilds the
 * same path through CacheFilePath. Failures inside the try blocks are written to the console and
 * turned into a no-op or a null result rather than thrown.
 */
using System;
using Newtonsoft.Json;
using System.IO;
using System.Threading.Tasks;

namespace GameLauncher.Models.News
{
    /// <summary>
    /// Holds one JSON file per app id and language under the app-data cache "News" folder. Each
    /// save replaces the previous feed for that app in that language.
    /// </summary>
    public static class NewsCache
    {
        /// <summary>
        /// For example, appId 42 in "fr_FR" maps to ".../News/news_cache_42_fr_FR.json". Save, load
        /// and timestamp all go through this path.
        /// </summary>
        public static string CacheFilePath(long appId, string language) =>
            Path.Combine(GameLauncher.Models.Utility.GetAppDataCacheDirectory(), "News", $"news_cache_{appId}_{language}.json");

        public static async Task SaveAsync(long appId, string language, NewsContent json)
        {
            // The folder is created outside the try block, so an error creating it reaches the
            // caller instead of being logged.
            var dir = Path.GetDirectoryName(CacheFilePath(appId, language));
            Directory.CreateDirectory(dir!);

            try
            {
                // Null properties are left out of the file. Loading uses the same settings, so a
                // member absent from the file keeps its default, and extra JSON members are
                // skipped.
                var jsonStr = JsonConvert.SerializeObject(json, Formatting.Indented, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                });

                await File.WriteAllTextAsync(CacheFilePath(appId, language), jsonStr);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error saving manifest: {ex.Message}");
            }
        }

        public static DateTime? GetCacheTimestampUtc(long appId, string language)
        {
            try
            {
                var path = CacheFilePath(appId, language);
                if (!File.Exists(path))
                    return null;

                // Returns the file's last write time in UTC, which moves with each successful
                // save. Null means there is no cache file or the time could not be read.
                return File.GetLastWriteTimeUtc(path);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error reading news cache timestamp: {ex.Message}");
                return null;
            }
        }

        public static async Task<NewsContent?> LoadAsync(long appId, string language)
        {
            try
            {
                if (!File.Exists(CacheFilePath(appId, language)))
                    return null;

                var jsonContent = await File.ReadAllTextAsync(CacheFilePath(appId, language));
                // An empty or whitespace-only file counts as no cache, and so does any read or
                // parse error below.
                if (string.IsNullOrWhiteSpace(jsonContent))
                    return null;

                return JsonConvert.DeserializeObject<NewsContent>(jsonContent, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error deserializing manifest: {ex.Message}");
                return null;
            }
        }
    }
}
