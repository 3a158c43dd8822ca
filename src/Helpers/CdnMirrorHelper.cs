using System;
using System.Collections.Generic;
using GameLauncher.Models.Patcher;

namespace GameLauncher.Helpers
{
    /// <summary>
    /// Maps a primary CDN URL to its corresponding mirror CDN URLs.
    /// Updated every time a new build manifest is fetched so the process
    /// always reflects the current active CDN configuration.
    /// </summary>
    public static class CdnMirrorHelper
    {
        /// <summary>Full base-URL strings for each mirror, e.g. "https://mirrorA.example.com"</summary>
        public static IReadOnlyList<string> MirrorHosts { get; private set; }

        /// <summary>The primary host currently in use, e.g. "https://primary.example.com"</summary>
        public static string PrimaryHost { get; private set; }

        /// <summary>
        /// Called after a new build is fetched.
        /// The first valid entry becomes the primary host, all further distinct hosts become mirrors.
        /// </summary>
        public static void UpdateFromBuildUrls(List<string> buildUrls)
        {
            // Both properties are cleared first, so every early return below leaves no stale
            // primary or mirrors from an earlier build.
            MirrorHosts = null;
            PrimaryHost = null;

            // A single URL has no mirror to offer, so null, empty and one-entry lists all end with
            // no primary and no mirrors.
            if (buildUrls == null || buildUrls.Count <= 1)
                return; // no mirrors configured

            var mirrors = new List<string>(buildUrls.Count - 1);
            string primary = null;

            foreach (var url in buildUrls)
            {
                // Relative or malformed entries are skipped; if the first entry is bad, the next
                // valid one becomes the primary.
                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) continue;

                var host = uri.GetLeftPart(UriPartial.Authority); // "https://host:port"
                // The first valid host is the primary. Later hosts equal to it, ignoring case, are
                // dropped, but repeated mirror hosts are kept; GetMirrorUrls removes the duplicate
                // URLs they would produce.
                if (primary == null)
                    primary = host;
                else if (!string.Equals(host, primary, StringComparison.OrdinalIgnoreCase))
                    mirrors.Add(host);
            }

            PrimaryHost = primary;
            // An empty mirror list is stored as null, so callers check for null rather than for a
            // count of zero.
            MirrorHosts = mirrors.Count > 0 ? mirrors : null;
            Console.WriteLine($"[CdnMirrorHelper] Updated — PrimaryHost={PrimaryHost ?? "NULL"}, Mirrors={MirrorHosts?.Count ?? 0}");
        }

        /// <summary>
        /// Returns a list of candidate URLs for a given file, starting with the original.
        /// Priority: 1. Original, 2. BuildInfo Mirrors, 3. SystemMirrorHostURL, 4. Derived mirror host.
        /// </summary>
        public static IReadOnlyList<string> GetMirrorUrls(string primaryUrl)
        {
            // An empty input gives an empty list rather than a list holding the empty string.
            if (string.IsNullOrEmpty(primaryUrl))
                return Array.Empty<string>();

            // Collapse double slashes in the path component of the URL
            primaryUrl = NormalizeUrlPath(primaryUrl);

            // The original URL is always first, so callers try it before any mirror.
            var result = new List<string> { primaryUrl };

            // Priority 1: Add BuildInfo-based mirrors (from patch manifest)
            if (MirrorHosts != null && MirrorHosts.Count > 0 && PrimaryHost != null)
            {
                // The stored primary has no trailing slash, so this trim only matters if the value
                // is set some other way; the prefix test is case-insensitive to match how hosts
                // were compared in UpdateFromBuildUrls.
                var primaryHostTrimmed = PrimaryHost.TrimEnd('/');
                if (primaryUrl.StartsWith(primaryHostTrimmed, StringComparison.OrdinalIgnoreCase))
                {
                    var path = primaryUrl.Substring(primaryHostTrimmed.Length);
                    path = NormalizePath(path);
                    foreach (var mirror in MirrorHosts)
                    {
                        var candidate = mirror.TrimEnd('/') + path;
                        // List.Contains is case-sensitive, so candidates that differ only in case
                        // are both kept.
                        if (!result.Contains(candidate))
                            result.Add(candidate);
                    }
                }
            }

            // Priority 2: Add LauncherConfig.SYSTEM_MIRROR_HOST_URL
            var systemMirror = LauncherConfig.SYSTEM_MIRROR_HOST_URL;
            // A blank or whitespace-only setting means no system mirror is configured.
            if (!string.IsNullOrWhiteSpace(systemMirror))
            {
                TryAddMirrorUrl(result, primaryUrl, systemMirror);
            }

            // Priority 3: Add the mirror derived from the CDN host name
            if (TryDeriveMirrorHost(primaryUrl, out var derivedMirrorHost))
            {
                TryAddMirrorUrl(result, primaryUrl, derivedMirrorHost);
            }

            return result;
        }

        private static void TryAddMirrorUrl(List<string> result, string primaryUrl, string mirrorHost)
        {
            // A URL that cannot be parsed adds no candidate.
            if (!Uri.TryCreate(primaryUrl, UriKind.Absolute, out var original))
                return;

            // The authority is taken from the already normalized URL, so its length matches the
            // prefix that Substring cuts off.
            var primaryHost = original.GetLeftPart(UriPartial.Authority).TrimEnd('/');
            var mirrorHostTrimmed = mirrorHost.TrimEnd('/');

            // A mirror equal to the URL's own host would just repeat the original.
            if (string.Equals(primaryHost, mirrorHostTrimmed, StringComparison.OrdinalIgnoreCase))
                return; // original

            // The mirror host is a plain string prefix. If it carries a path, that path is kept in
            // front of the file path, and any double slash where they meet is not collapsed.
            var path = primaryUrl.Substring(primaryHost.Length);
            path = NormalizePath(path);

            var candidate = mirrorHostTrimmed + path;
            if (!result.Contains(candidate))
                result.Add(candidate);
        }

        /// <summary>
        /// Returns false with an empty string when the URL cannot be parsed or is not under the CDN
        /// domain.
        /// </summary>
        private static bool TryDeriveMirrorHost(string primaryUrl, out string derivedMirrorHost)
        {
            derivedMirrorHost = string.Empty;
            if (!Uri.TryCreate(primaryUrl, UriKind.Absolute, out var original))
                return false;

            var host = original.Host;

            // Hosts under the main CDN domain map to a mirror host keeping their subdomain prefix
            if (!host.Contains("cdn.patchstore.example"))
                return false;

            var prefix = host.Replace("cdn.patchstore.example", "").TrimEnd('.');
            derivedMirrorHost = string.IsNullOrEmpty(prefix)
                ? "https://patchstore-mirror.example"
                : "https://" + prefix + "-patchstore-mirror.example";
            return true;
        }

        /// <summary>
        /// Afterwards GetMirrorUrls returns only the system and derived mirrors until the next
        /// UpdateFromBuildUrls.
        /// </summary>
        public static void Clear()
        {
            MirrorHosts = null;
            PrimaryHost = null;
        }

        private static string NormalizeUrlPath(string url)
        {
            if (string.IsNullOrEmpty(url)) return url;

            // Strings without "://" or without a path are returned as they are, so the double
            // slash after the scheme is never touched.
            var schemeEnd = url.IndexOf("://", StringComparison.Ordinal);
            if (schemeEnd < 0) return url;

            var pathStart = url.IndexOf('/', schemeEnd + 3);
            if (pathStart < 0) return url;

            var authority = url.Substring(0, pathStart);
            var path = url.Substring(pathStart);
            path = NormalizePath(path);
            return authority + path;
        }

        /// <summary>
        /// Forcefully removes all double slashes from the path component of a URL.
        /// This handles recursive cases where replacing a double slash creates a new one.
        /// </summary>
        private static string NormalizePath(string path)
        {
            if (string.IsNullOrEmpty(path)) return path;
            while (path.Contains("//")) path = path.Replace("//", "/");
            return path;
        }
    }
}
