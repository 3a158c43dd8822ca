/*
 * Looks up support, terms-of-service and privacy URLs for an app in a JSON map from app name to
 * link key to URL, and builds the launcher's vertical list of link buttons. AppLinksService loads
 * that map once per instance, from a cache file if one exists, otherwise over HTTP, saving the
 * response to the cache file. When a key is missing or blank it falls back to a local JSON file.
 * The loaded map sits in _cachedConfig behind a one-permit semaphore, so concurrent callers share
 * a single load. AppLinksControl creates fourteen Border links through AddLink and binds each to
 * DataContext properties named after its key.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using GameLauncher.Localization;
using Avalonia;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Immutable;
using Projektanker.Icons.Avalonia;
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace GameLauncher.Views.UI
{
    /// <summary>
    /// Settings read by AppLinksService; every member is optional, and TimeoutSeconds becomes the
    /// HttpClient timeout.
    /// </summary>
    public class AppLinksConfig
    {
        public string? ConfigUrl { get; set; }
        public string? CacheFile { get; set; }
        /// <summary>
        /// Path to a JSON file with the same app-to-link-key shape as the remote config; it is read
        /// again on every fallback lookup.
        /// </summary>
        public string? LocalFallback { get; set; }
        public string? UserAgent { get; set; }
        public int TimeoutSeconds { get; set; } = 10;
        public bool Debug { get; set; }
    }

    /// <summary>
    /// Provides methods to fetch Support/Terms/Privacy links from a remote configuration with local fallback.
    /// </summary>
    public class AppLinksService
    {
        private readonly AppLinksConfig _config;

        public AppLinksService(AppLinksConfig? config = null)
        {
            // With a null config every setting is empty, so the map loads as empty and every
            // lookup returns null.
            _config = config ?? new AppLinksConfig();
        }

        public async Task<string?> GetSupportUrlAsync(string appName) => await GetUrlAsync(appName, "support_url");
        public async Task<string?> GetTermsOfServiceUrlAsync(string appName) => await GetUrlAsync(appName, "terms_of_service_url");
        public async Task<string?> GetPrivacyPolicyUrlAsync(string appName) => await GetUrlAsync(appName, "privacy_policy_url");

        /// <summary>
        /// Awaiting the load first means the three lookups below all hit the cached map instead of
        /// queuing on the lock; links that resolve to null come back as empty strings.
        /// </summary>
        public async Task<(string support, string terms, string privacy)> GetAllLinksAsync(string appName)
        {
            // Preload config once (it's cached later) then fetch each concurrently
            _ = await FetchConfigAsync();
            var supportTask = GetUrlAsync(appName, "support_url");
            var termsTask = GetUrlAsync(appName, "terms_of_service_url");
            var privacyTask = GetUrlAsync(appName, "privacy_policy_url");
            return (await supportTask ?? string.Empty, await termsTask ?? string.Empty, await privacyTask ?? string.Empty);
        }

        /// <summary>
        /// Example: remote {"Game":{"support_url":"  "}} is blank, so the lookup for
        /// Game/support_url falls through to the local file. The local file's value is returned
        /// even if it is blank.
        /// </summary>
        private async Task<string?> GetUrlAsync(string appName, string linkKey)
        {
            var config = await FetchConfigAsync();
            if (config != null && config.TryGetValue(appName, out var appConfig) && appConfig.TryGetValue(linkKey, out var fromRemote) && !string.IsNullOrWhiteSpace(fromRemote))
            {
                return fromRemote;
            }
            return GetLocalFallbackUrl(appName, linkKey);
        }

        private async Task<System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>> FetchConfigAsync()
        {
            // Lock-free fast path; the same check is repeated inside the lock because another
            // caller may have finished loading while this one waited.
            if (_cachedConfig != null) return _cachedConfig;

            await _configLock.WaitAsync();
            try
            {
                if (_cachedConfig != null) return _cachedConfig;

                // Without a ConfigUrl the cache file is not consulted at all, and an empty map is
                // cached for this instance.
                if (string.IsNullOrWhiteSpace(_config.ConfigUrl))
                {
                    return _cachedConfig = new();
                }

                // Try cache file first if provided
                if (!string.IsNullOrWhiteSpace(_config.CacheFile) && File.Exists(_config.CacheFile))
                {
                    try
                    {
                        var cacheJson = await File.ReadAllTextAsync(_config.CacheFile);
                        var parsedCache = JsonSerializer.Deserialize<System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>>(cacheJson);
                        // No age check is made on the cache file: whenever it exists and parses to
                        // a non-null map, the remote URL is not contacted. A null or unparsable
                        // cache falls through to the remote fetch.
                        if (parsedCache != null)
                        {
                            if (_config.Debug) Console.WriteLine($"Using cached config from {_config.CacheFile}");
                            return _cachedConfig = parsedCache;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (_config.Debug) Console.WriteLine($"Failed to read cache file {_config.CacheFile}: {ex}");
                    }
                }

                // Fetch remote
                try
                {
                    // A fresh client is created for each load and disposed when this block exits.
                    using var handler = new HttpClientHandler();
                    using var client = new HttpClient(handler)
                    {
                        Timeout = TimeSpan.FromSeconds(_config.TimeoutSeconds)
                    };
                    if (!string.IsNullOrWhiteSpace(_config.UserAgent))
                    {
                        client.DefaultRequestHeaders.UserAgent.ParseAdd(_config.UserAgent);
                    }
                    else
                    {
                        // A generic user agent is sent when none is configured.
                        client.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0");
                    }

                    if (_config.Debug) Console.WriteLine($"Fetching app links config from {_config.ConfigUrl}");
                    // The status code is not checked before parsing. A body that is not this JSON
                    // shape throws, lands in the catch below, and leads to an empty map being
                    // cached.
                    var response = await client.GetAsync(_config.ConfigUrl);
                    var text = await response.Content.ReadAsStringAsync();
                    var parsed = JsonSerializer.Deserialize<System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>>(text);

                    if (parsed != null)
                    {
                        // The map is cached before the file write, so a failed write still leaves
                        // the fetched links in use.
                        _cachedConfig = parsed;

                        if (!string.IsNullOrWhiteSpace(_config.CacheFile))
                        {
                            try
                            {
                                // The raw response text is written unchanged, so the next run
                                // parses exactly these bytes through the cache-file branch above.
                                await File.WriteAllTextAsync(_config.CacheFile, text);
                            }
                            catch (Exception writeEx)
                            {
                                if (_config.Debug) Console.WriteLine($"Failed to write cache file {_config.CacheFile}: {writeEx}");
                            }
                        }

                        return _cachedConfig;
                    }
                    else
                    {
                        if (_config.Debug) Console.WriteLine($"Failed to fetch app links config; status code: {response.StatusCode}");
                    }
                }
                catch (Exception ex)
                {
                    if (_config.Debug) Console.WriteLine($"Error fetching remote app links config: {ex}");
                }

                // Every failed path ends here. The empty map is cached, so later calls on this
                // instance do not retry and all lookups go to the local fallback.
                return _cachedConfig = new();
            }
            finally
            {
                // Released in finally so the early returns inside the try also free the permit.
                _configLock.Release();
            }
        }

        /// <summary>
        /// Parses the fallback file on every call without caching it. Returns null when the path is
        /// blank, the file is absent, the app or key is missing, or reading throws.
        /// </summary>
        private string? GetLocalFallbackUrl(string appName, string linkKey)
        {
            try
            {
                var fallbackFile = _config.LocalFallback;
                if (string.IsNullOrWhiteSpace(fallbackFile) || !File.Exists(fallbackFile))
                    return null;

                var content = File.ReadAllText(fallbackFile);
                var config = JsonSerializer.Deserialize<System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>>(content);
                if (config != null && config.TryGetValue(appName, out var appConfig) && appConfig.TryGetValue(linkKey, out var url))
                {
                    return url;
                }
            }
            catch (Exception ex)
            {
                if (_config.Debug) Console.WriteLine($"Error reading local fallback '{_config.LocalFallback}': {ex}");
            }
            return null;
        }

        // cache and lock per instance
        private System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>? _cachedConfig;
        /// <summary>
        /// One permit, so at most one caller runs the load at a time.
        /// </summary>
        private readonly SemaphoreSlim _configLock = new(1, 1);
    }
    public partial class AppLinksControl : UserControl, ILocalizable
    {
        /// <summary>
        /// Assigned in InitializeComponent; the null! initializers only cover the time before that
        /// runs.
        /// </summary>
        private Border WebsiteLink = null!;
        private Border PatchNotesLink = null!;
        private Border SupportLink = null!;
        private Border MyAccountLink = null!;
        private Border ReportBugLink = null!;
        private Border ForumsLink = null!;
        private Border PrivacyPolicyLink = null!;
        private Border TermsOfServiceLink = null!;
        private Border StoreLink = null!;
        private Border CustomExternalLinkLink = null!;
        private Border CustomExternalLink2Link = null!;
        private Border CustomExternalLink3Link = null!;
        private Border CustomExternalLink4Link = null!;
        private Border CustomExternalLink5Link = null!;

        /// <summary>
        /// The order of the AddLink calls below is the top-to-bottom order of the links. The name
        /// scope is attached and completed only after all names are registered.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = new NameScope();

            var linksPanel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Spacing = 2
            };
            Content = linksPanel;

            WebsiteLink = AddLink(linksPanel, nameScope, "WebsiteLink", "Website", "fa-globe", "Site", WebsiteLink_MouseDown);
            PatchNotesLink = AddLink(linksPanel, nameScope, "PatchNotesLink", "PatchNotes", "fa-file-lines", "PatchNotes", PatchNotesLink_MouseDown);
            SupportLink = AddLink(linksPanel, nameScope, "SupportLink", "Support", "fa-question-circle", "Support", SupportLink_MouseDown);
            MyAccountLink = AddLink(linksPanel, nameScope, "MyAccountLink", "MyAccount", "fa-user-circle", "MyAccount", MyAccountLink_MouseDown);
            ReportBugLink = AddLink(linksPanel, nameScope, "ReportBugLink", "ReportBug", "fa-bug", "ReportBug", ReportBugLink_MouseDown);
            ForumsLink = AddLink(linksPanel, nameScope, "ForumsLink", "Forums", "fa-comments", "OpenExternalLink", ForumsLink_MouseDown);
            PrivacyPolicyLink = AddLink(linksPanel, nameScope, "PrivacyPolicyLink", "PrivacyPolicy", "fa-shield-halved", "OpenExternalLink", PrivacyPolicyLink_MouseDown);
            TermsOfServiceLink = AddLink(linksPanel, nameScope, "TermsOfServiceLink", "TermsOfService", "fa-file-contract", "OpenExternalLink", TermsOfServiceLink_MouseDown);
            StoreLink = AddLink(linksPanel, nameScope, "StoreLink", "Store", "fa-store", "OpenExternalLink", StoreLink_MouseDown);
            CustomExternalLinkLink = AddLink(linksPanel, nameScope, "CustomExternalLinkLink", "CustomExternalLink", null, "OpenExternalLink", CustomExternalLinkLink_MouseDown);
            CustomExternalLink2Link = AddLink(linksPanel, nameScope, "CustomExternalLink2Link", "CustomExternalLink2", null, "OpenExternalLink", CustomExternalLink2Link_MouseDown);
            CustomExternalLink3Link = AddLink(linksPanel, nameScope, "CustomExternalLink3Link", "CustomExternalLink3", null, "OpenExternalLink", CustomExternalLink3Link_MouseDown);
            CustomExternalLink4Link = AddLink(linksPanel, nameScope, "CustomExternalLink4Link", "CustomExternalLink4", null, "OpenExternalLink", CustomExternalLink4Link_MouseDown);
            CustomExternalLink5Link = AddLink(linksPanel, nameScope, "CustomExternalLink5Link", "CustomExternalLink5", null, "OpenExternalLink", CustomExternalLink5Link_MouseDown);

            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        /// <summary>
        /// The key drives the names of the DataContext bindings. For example, key "Support" binds
        /// SupportVisible, SupportText and SupportForeground. It also binds SupportIcon when no fixed
        /// icon is given.
        /// </summary>
        private static Border AddLink(Panel parent, NameScope nameScope, string name, string key, string? iconValue, string tooltipPath, EventHandler<PointerPressedEventArgs> onPressed)
        {
            var link = new Border { Name = name };
            parent.Children.Add(link);
            nameScope.Register(name, link);
            link.Classes.Add("project-link");
            // The "large" class follows the DataContext's UseLargeButtons. The same binding is repeated on
            // the icon and the text, so all three resize together.
            link.BindClass("large", new Binding("UseLargeButtons"), null);
            // Listening for Bubble as well as Direct lets presses on the child icon and text reach
            // the handler.
            link.AddHandler(InputElement.PointerPressedEvent, onPressed, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            // The tooltip binds to DesktopTooltips.Instance rather than the DataContext; several
            // links share the "OpenExternalLink" path and so show the same tooltip.
            link.Bind(ToolTip.TipProperty, new Binding(tooltipPath) { Source = DesktopTooltips.Instance });
            link.Bind(Visual.IsVisibleProperty, new Binding($"{key}Visible"));

            var content = new StackPanel { Orientation = Orientation.Horizontal };
            link.Child = content;

            var icon = new Icon();
            content.Children.Add(icon);
            // The nine named links pass a fixed icon; the five custom links pass null, so their
            // icon comes from the {key}Icon binding.
            if (iconValue != null)
            {
                icon.Value = iconValue;
            }
            else
            {
                icon.Bind(Icon.ValueProperty, new Binding($"{key}Icon"));
            }
            // Right margin of 8 leaves a gap between the icon and the text.
            icon.Margin = new Thickness(0, 0, 8, 0);
            icon.Classes.Add("project-link-icon");
            icon.BindClass("large", new Binding("UseLargeButtons"), null);
            icon.Bind(Icon.ForegroundProperty, new Binding($"{key}Foreground"));

            var text = new TextBlock();
            content.Children.Add(text);
            text.Bind(TextBlock.TextProperty, new Binding($"{key}Text"));
            text.Classes.Add("project-link-text");
            text.BindClass("large", new Binding("UseLargeButtons"), null);
            text.Bind(TextBlock.ForegroundProperty, new Binding($"{key}Foreground"));

            // Trailing external-link glyph with a fixed brush; it is not bound to {key}Foreground,
            // so it keeps its color when the link's color changes.
            content.Children.Add(new Icon
            {
                Value = "fa-external-link",
                FontSize = 10,
                Foreground = new ImmutableSolidColorBrush(0xFFB0B0B0),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0)
            });

            // The caller stores this Border in its field; it is already added to the parent and
            // registered under its name.
            return link;
        }
    }
}
