/*
 * Newtonsoft-mapped shape of the news manifest returned by the backend News/manifest endpoint and
 * stored in NewsManifestCache, with nested objects for cache, URL, display, slideshow and server
 * settings. Each nested object starts as a fresh default instance and most scalars have
 * initializers, so fields missing from the JSON keep these defaults.
 */
using Newtonsoft.Json;

namespace GameLauncher.Models.News;

/// <summary>
/// News Manifest JSON structure for cross-reference with app ID and environment ID
/// This is the central control for all news functionality in the launcher
/// </summary>
public class NewsManifestJSON
{
    [JsonProperty("id")]
    public long Id { get; set; }
    
    [JsonProperty("appId")]
    public long AppId { get; set; }
    
    /// <summary>
    /// Holds whatever text the server sends; the 404 stub in NewsManifestFunctions puts the numeric
    /// environment id here instead of a name like the default.
    /// </summary>
    [JsonProperty("environment")]
    public string Environment { get; set; } = "Production";
    
    [JsonProperty("language")]
    public string Language { get; set; } = "en";
    
    [JsonProperty("region")]
    public string Region { get; set; } = "US";
    
    /// <summary>
    /// Defaults to true, so a manifest that omits isEnabled still lets FetchNewsWithManifest return
    /// news; false here or maintenanceMode true makes it return null.
    /// </summary>
    [JsonProperty("isEnabled")]
    public bool IsEnabled { get; set; } = true;
    
    [JsonProperty("maintenanceMode")]
    public bool MaintenanceMode { get; set; } = false;
    
    [JsonProperty("newsVersion")]
    public string NewsVersion { get; set; } = "1.0.0";
    
    [JsonProperty("cacheSettings")]
    public NewsCacheSettings CacheSettings { get; set; } = new();
    
    [JsonProperty("urlSettings")]
    public NewsURLSettings URLSettings { get; set; } = new();
    
    [JsonProperty("displaySettings")]
    public NewsDisplaySettings DisplaySettings { get; set; } = new();
    
    [JsonProperty("slideShowSettings")]
    public NewsSlideShowSettings SlideShowSettings { get; set; } = new();
    
    [JsonProperty("serverSettings")]
    public NewsServerSettings ServerSettings { get; set; } = new();
    
    [JsonProperty("analytics")]
    public NewsAnalyticsDto Analytics { get; set; } = new();
    
    /// <summary>
    /// Null both when the server sends no content and in the 404 stub; LoadAndApply treats null
    /// content with a matching appId as no news configured.
    /// </summary>
    [JsonProperty("newsContent")]
    public NewsContent? NewsContent { get; set; }
    
    /// <summary>
    /// The initializer takes the time the object is built, so a payload without updatedDate yields
    /// the load time, which FetchNewsWithManifest copies into NewsContent.Date.
    /// </summary>
    [JsonProperty("updatedDate")]
    public DateTimeOffset UpdatedDate { get; set; } = DateTimeOffset.UtcNow;
    
    [JsonProperty("errorMessage")]
    public string ErrorMessage { get; set; } = string.Empty;
}

/// <summary>
/// Cache settings for news content
/// </summary>
public class NewsCacheSettings
{
    /// <summary>
    /// NewsManifestFunctions logs this value when applying a manifest.
    /// </summary>
    [JsonProperty("cacheExpirationMinutes")]
    public int CacheExpirationMinutes { get; set; } = 5;
    
    [JsonProperty("enableOfflineCache")]
    public bool EnableOfflineCache { get; set; } = true;
    
    [JsonProperty("maxCacheSize")]
    public int MaxCacheSize { get; set; } = 50;
}

/// <summary>
/// URL settings for news navigation
/// </summary>
public class NewsURLSettings
{
    [JsonProperty("myAccountURL")]
    public string MyAccountURL { get; set; } = "";
    
    [JsonProperty("webpageURL")]
    public string WebpageURL { get; set; } = "";
    
    [JsonProperty("patchNotesURL")]
    public string PatchNotesURL { get; set; } = "";
    
    [JsonProperty("termsOfServiceURL")]
    public string TermsOfServiceURL { get; set; } = "";
    
    [JsonProperty("privacyPolicyURL")]
    public string PrivacyPolicyURL { get; set; } = "";
    
    [JsonProperty("reportBugURL")]
    public string ReportBugURL { get; set; } = "";
}

/// <summary>
/// Display settings for news panels
/// </summary>
public class NewsDisplaySettings
{
    /// <summary>
    /// ApplyNewsManifestChanges copies this into LauncherConfig.ShowServerStatus.
    /// </summary>
    [JsonProperty("showServerStatus")]
    public bool ShowServerStatus { get; set; } = true;
    
    [JsonProperty("showAlerts")]
    public bool ShowAlerts { get; set; } = true;
    
    [JsonProperty("showSubNews")]
    public bool ShowSubNews { get; set; } = true;
    
    [JsonProperty("maxNewsItems")]
    public int MaxNewsItems { get; set; } = 10;
    
    [JsonProperty("maxSubNewsItems")]
    public int MaxSubNewsItems { get; set; } = 6;
}

/// <summary>
/// Slideshow settings
/// </summary>
public class NewsSlideShowSettings
{
    /// <summary>
    /// ApplyNewsManifestChanges logs these slideshow values without applying them.
    /// </summary>
    [JsonProperty("autoPlay")]
    public bool AutoPlay { get; set; } = true;
    
    [JsonProperty("intervalSeconds")]
    public int IntervalSeconds { get; set; } = 12;
    
    [JsonProperty("enableTransitions")]
    public bool EnableTransitions { get; set; } = true;
    
    [JsonProperty("pauseOnHover")]
    public bool PauseOnHover { get; set; } = true;
}

/// <summary>
/// Server settings for status display
/// </summary>
public class NewsServerSettings
{
    /// <summary>
    /// FetchNewsWithManifest copies this string into NewsContent.ServerStatus, so a payload without
    /// the field reports Online.
    /// </summary>
    [JsonProperty("serverStatus")]
    public string ServerStatus { get; set; } = "Online";
    
    [JsonProperty("serverLoad")]
    public int ServerLoad { get; set; } = 0;
    
    [JsonProperty("currentPlayers")]
    public int CurrentPlayers { get; set; } = 0;
    
    [JsonProperty("maxPlayers")]
    public int MaxPlayers { get; set; } = 1000;
    
    [JsonProperty("serverRegion")]
    public string ServerRegion { get; set; } = "US";
}
