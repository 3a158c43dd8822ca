/*
 * Saves the launcher manifest to manifest_cache.json in the directory returned by
 * Utility.GetDataDirectory and reads it back. Both directions use identical Newtonsoft settings
 * (camel-case naming, null members left out, unknown members ignored) so a saved file loads into
 * the same shape. Neither method throws: failures are printed to the console, SaveAsync simply
 * returns, and LoadAsync returns null, which callers have to treat as no cache.
 */
namespace GameLauncher.Models.Patcher.Manifest;

using GameLauncher;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

internal static class LauncherManifestCache
{
    /// <summary>
    /// The path is computed once, when the class is first used. File.WriteAllTextAsync does not
    /// create directories, so this directory must already exist or the save fails and is only
    /// logged.
    /// </summary>
    private static readonly string CacheFilePath = Path.Combine(Utility.GetDataDirectory(),
                                                                "manifest_cache.json");

    public static async Task SaveAsync( LauncherManifestJSON json )
    {
        try
        {
            string jsonString = JsonConvert.SerializeObject(json,
                                                            Formatting.Indented,
                                                            new JsonSerializerSettings
                                                            {
                                                                NullValueHandling = NullValueHandling.Ignore,
                                                                MissingMemberHandling = MissingMemberHandling.Ignore,
                                                                ContractResolver = new DefaultContractResolver
                                                                {
                                                                    NamingStrategy = new CamelCaseNamingStrategy()
                                                                }
                                                            });

            // Each save replaces any earlier cache file in full.
            await File.WriteAllTextAsync(CacheFilePath, jsonString);
        }
        catch ( Exception ex )
        {
            Console.WriteLine($"Error saving manifest: {ex.Message}");
        }
    }

    public static async Task<LauncherManifestJSON?> LoadAsync()
    {
        try
        {
            // A missing file, empty or whitespace-only content and a failed parse all yield null,
            // so callers can't tell these cases apart.
            if ( !File.Exists(CacheFilePath) )
            {
                return null;
            }

            string jsonString = await File.ReadAllTextAsync(CacheFilePath);
            if ( string.IsNullOrWhiteSpace(jsonString) )
            {
                return null;
            }

            // A file holding only the JSON literal null also deserializes to null.
            return JsonConvert.DeserializeObject<LauncherManifestJSON>(jsonString,
                                                                       new JsonSerializerSettings
                                                                       {
                                                                           NullValueHandling = NullValueHandling.Ignore,
                                                                           MissingMemberHandling = MissingMemberHandling.Ignore,
                                                                           ContractResolver = new DefaultContractResolver
                                                                           {
                                                                               NamingStrategy = new CamelCaseNamingStrategy()
                                                                           }
                                                                       });
        }
        catch ( Exception ex )
        {
            Console.WriteLine($"Error deserializing manifest: {ex.Message}");
            return null;
        }
    }
}
