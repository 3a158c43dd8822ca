/*
 * Gathers shared launcher helpers: HTTP text download with retries, internet probing, URL checks
 * and opening, slug building, byte formatting, free disk space, data-directory lookups, and image
 * loading into Avalonia controls. Image loading is layered: the public entry points expand a URL
 * into CDN mirror candidates, LoadImageInternalAsync routes each candidate to a GIF path or a
 * static path, and the static path tries an embedded resource, a recent-cache fast path, a
 * validated cache, a fresh download and finally WebClient. GIFs are written to disk under
 * content-hashed names and shown as animated sources, with the URL-to-file map and per-file
 * semaphores held in static state shared by all calls. Both HttpClient instances are built once in
 * the static constructor and reused for the life of the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using AnimatedImage.Avalonia;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using GameLauncher;
using GameLauncher.API.Models;
using GameLauncher.Helpers;
using GameLauncher.Models.News;
using Process = System.Diagnostics.Process;
namespace GameLauncher.Models;
public static class Utility
{
    /// <summary>
    /// Shared client for text downloads, created once and reused by every call so connections are
    /// pooled instead of being opened per request.
    /// </summary>
    private static readonly HttpClient _httpClient;

    /// <summary>
    /// Separate client for connectivity probes, with 5-second connect and overall timeouts so an
    /// offline check gives up long before the main client's 30-second limit.
    /// </summary>
    private static readonly HttpClient _internetCheckClient;

    /// <summary>
    /// Maps a GIF source URL to the file it was written to; callers lock on the dictionary itself,
    /// and an entry whose file no longer exists is removed when it is looked up.
    /// </summary>
    private static readonly Dictionary<string, string> _gifProcessingCache;

    /// <summary>
    /// One semaphore per on-disk GIF path, so the existence check and the write for a given file
    /// run one at a time; lookups and inserts are guarded by _gifLocksDictionaryLock.
    /// </summary>
    private static readonly Dictionary<string, SemaphoreSlim> _gifFileLocks;

    private static readonly object _gifLocksDictionaryLock;

    static Utility()
    {
        // Pooled probe connections older than one minute are replaced rather than reused.
        SocketsHttpHandler internetCheckHandler = new SocketsHttpHandler
        {
            PooledConnectionLifetime = TimeSpan.FromMinutes(1.0),
            ConnectTimeout = TimeSpan.FromSeconds(5.0)
        };
        _internetCheckClient = new HttpClient(internetCheckHandler)
        {
            Timeout = TimeSpan.FromSeconds(5.0)
        };
        _gifProcessingCache = new Dictionary<string, string>();
        _gifFileLocks = new Dictionary<string, SemaphoreSlim>();
        _gifLocksDictionaryLock = new object();
        // Sets the process-wide ServicePointManager protocol, a setting of the WebRequest stack
        // that URLExists and the WebClient fallback use; the SocketsHttpHandler clients here do
        // not read it.
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        // No properties are set, so TLS version and certificate validation follow the platform
        // defaults.
        SslClientAuthenticationOptions sslOptions = new SslClientAuthenticationOptions();
        // Responses compressed with gzip or deflate are decompressed transparently, at most 20
        // connections are opened per server, and pooled connections are renewed every 5 minutes so
        // DNS changes eventually take effect.
        HttpClient httpClient = new HttpClient(new SocketsHttpHandler
        {
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
            PooledConnectionLifetime = TimeSpan.FromMinutes(5.0),
            MaxConnectionsPerServer = 20,
            ConnectTimeout = TimeSpan.FromSeconds(10.0),
            SslOptions = sslOptions
        })
        {
            // A request that exceeds this limit throws TaskCanceledException, which
            // DownloadTextFileAsync logs as a timeout and retries.
            Timeout = TimeSpan.FromSeconds(30.0)
        };
        _httpClient = httpClient;
        // Every request sent through _httpClient carries this User-Agent header.
        _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("GameLauncherClient/1.0");
    }

    /// <summary>
    /// Downloads a URL as text, retrying with exponential backoff; returns null once attempts run
    /// out, and throws ArgumentException for a blank URL.
    /// </summary>
    public static async Task<string?> DownloadTextFileAsync(string url, int maxRetries = 3, CancellationToken cancellationToken = default(CancellationToken))
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            throw new ArgumentException("URL cannot be null or whitespace.", "url");
        }
        // Attempts are counted from 1, so maxRetries is the total number of tries; with maxRetries
        // of 0 or 1 the first failure already returns null.
        int attempt = 0;
        TimeSpan delay = TimeSpan.FromSeconds(2.0);
        Random rng = new Random();
        // The loop leaves only through a return or through an exception thrown outside the try.
        while (true)
        {
            try
            {
                attempt++;
                using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
                using HttpResponseMessage response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                // A non-success status is turned into an exception so it passes through the same
                // retry filters as network errors.
                if (!response.IsSuccessStatusCode)
                {
                    Console.WriteLine($"[Attempt {attempt}] Received {(int)response.StatusCode} {response.ReasonPhrase}. Retrying...");
                    throw new HttpRequestException($"Non-success status code: {response.StatusCode}");
                }
                // With ResponseHeadersRead the body is read here, after the headers have arrived.
                return await response.Content.ReadAsStringAsync(cancellationToken);
            }
            catch (HttpRequestException ex) when (attempt < maxRetries)
            {
                // While attempt is below maxRetries each failure kind is logged and control falls
                // to the delay below; once attempt reaches maxRetries only the last catch matches.
                Console.WriteLine($"[Attempt {attempt}] HTTP error: {ex.Message}");
            }
            catch (TaskCanceledException ex2) when (!cancellationToken.IsCancellationRequested && attempt < maxRetries)
            {
                // A cancellation from the caller's token is excluded here but still matches the
                // general filter below while attempts remain; it then surfaces as
                // OperationCanceledException from Task.Delay, which is outside the try.
                Console.WriteLine($"[Attempt {attempt}] Request timed out: {ex2.Message}");
            }
            catch (Exception ex3) when (attempt < maxRetries)
            {
                Console.WriteLine($"[Attempt {attempt}] Unexpected error: {ex3.Message}");
            }
            catch (Exception ex4)
            {
                // Example with maxRetries 3: the third failure fails every filter above and lands
                // here, so the caller gets null rather than an exception.
                Console.WriteLine($"Failed after {attempt} attempts: {ex4}");
                return null;
            }
            // Adds 0 to 999 ms of random jitter so clients failing together do not retry in step.
            TimeSpan jitter = TimeSpan.FromMilliseconds(rng.Next(0, 1000));
            TimeSpan delayWithJitter = delay + jitter;
            Console.WriteLine($"Waiting {delayWithJitter.TotalSeconds:F1}s before next retry...");
            // Throws if the token is cancelled while waiting, ending the method with an exception
            // instead of null.
            await Task.Delay(delayWithJitter, cancellationToken);
            // Base delays run 2 s, 4 s, 8 s, so with three attempts the total wait is roughly 6 to
            // 8 seconds.
            delay = TimeSpan.FromSeconds(delay.TotalSeconds * 2.0);
        }
    }

    /// <summary>
    /// Reports whether a public probe address answers with a success status; false when no
    /// interface is up, every probe fails, or cancellation is requested.
    /// </summary>
    public static async Task<bool> IsConnectedToInternet(CancellationToken cancellationToken = default(CancellationToken))
    {
        // Cheap OS check that skips all network probes when no interface is available.
        if (!NetworkInterface.GetIsNetworkAvailable())
        {
            return false;
        }
        // Probes are tried in order and the first success wins; with the 5-second client timeout
        // the worst case is about 20 seconds.
        string[] array = new string[4] { "http://www.msftconnecttest.com/connecttest.txt", "http://captive.apple.com", "https://www.baidu.com", "http://www.google.com" };
        foreach (string item in array)
        {
            try
            {
                using HttpResponseMessage response = await _internetCheckClient.GetAsync(item, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                // A non-success status does not end the check; the loop moves to the next probe.
                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
            }
            catch
            {
                // Any other exception is swallowed so the next probe is tried, except when the
                // caller has cancelled.
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Sets the target opacity at once and then waits the given duration, so awaiting callers
    /// resume after that time; hit testing stays on only for a target above zero.
    /// </summary>
    public static async Task CreateOpacityAnimation(this Control panel, double fromValue, double ToValue, double durationSeconds = 0.5)
    {
        panel.Opacity = ToValue;
        panel.IsHitTestVisible = ToValue > 0.0;
        // The duration is truncated to whole milliseconds, so 0.5 s waits 500 ms.
        await Task.Delay((int)(durationSeconds * 1000.0));
    }

    /// <summary>
    /// Sets the given opacity immediately and turns hit testing off, so a hidden control cannot
    /// take clicks.
    /// </summary>
    public static void FadeOut(this Control panel, double durationSeconds = 0.15000000596046448, double ToValue = 0.0)
    {
        panel.Opacity = ToValue;
        panel.IsHitTestVisible = false;
    }

    /// <summary>
    /// Sets the given opacity immediately and turns hit testing back on.
    /// </summary>
    public static void FadeIn(this Control panel, double durationSeconds = 0.5, double ToValue = 1.0)
    {
        panel.Opacity = ToValue;
        panel.IsHitTestVisible = true;
    }

    /// <summary>
    /// Sends a HEAD request and returns true only for status 200; any exception, including the
    /// WebException that GetResponse throws for error statuses, yields false.
    /// </summary>
    public static bool URLExists(string url)
    {
        try
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.Method = "HEAD";
            using HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            // Redirects are followed by default, so a redirect chain ending in 200 counts as
            // existing; a 204 returns false.
            return httpWebResponse.StatusCode == HttpStatusCode.OK;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Awaitable form of URLExists with the same HEAD request and the same true-only-for-200 rule.
    /// </summary>
    public static async Task<bool> URLExistsAsync(string url)
    {
        try
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.Method = "HEAD";
            using HttpWebResponse httpWebResponse = (HttpWebResponse)(await httpWebRequest.GetResponseAsync());
            return httpWebResponse.StatusCode == HttpStatusCode.OK;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Opens a URL through the OS shell; an empty URL is logged and ignored.
    /// </summary>
    public static void OpenURL(string URL)
    {
        if (string.IsNullOrEmpty(URL))
        {
            GameLauncher.App.LogErrorToFile("OpenURL: Empty URL provided");
            return;
        }
        try
        {
            // Shell execution makes the OS hand the URL to its default handler instead of trying
            // to run it as a program.
            ProcessStartInfo psi = new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = URL
            };
            // Failures to start the handler are swallowed, so the caller gets no signal that
            // nothing opened.
            Process.Start(psi);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Records a UI click for analytics and then opens the URL through the single-argument
    /// overload.
    /// </summary>
    public static void OpenURL(string URL, string elementType, string elementId, string elementName = null, long? appId = null)
    {
        // Tracking runs before the empty-URL check in OpenURL, so a click is recorded even when
        // nothing opens.
        global::GameLauncher.Services.Analytics.AnalyticsService.TrackUiClick(elementType, elementId, elementName, URL, appId);
        OpenURL(URL);
    }

    /// <summary>
    /// Turns text into a lowercase id of letters, digits and single hyphens, at most 40 characters,
    /// or "unknown" when nothing usable remains.
    /// </summary>
    public static string SlugifyElementId(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return "unknown";
        }
        StringBuilder sb = new StringBuilder(text.Length);
        string value = text.Trim().ToLowerInvariant();
        // Example: "  Play Now!! " becomes "play now!!", then "play-now-" because each run of
        // other characters yields one hyphen, then "play-now" after the final trim.
        for (int i = 0; i < value.Length; i++)
        {
            char c = value[i];
            if (char.IsLetterOrDigit(c))
            {
                sb.Append(c);
            }
            else if (sb.Length > 0 && sb[sb.Length - 1] != '-')
            {
                sb.Append('-');
            }
        }
        // IsLetterOrDigit accepts non-ASCII letters and digits, so they survive; text made only of
        // punctuation trims to empty here.
        string slug = sb.ToString().Trim('-');
        if (slug.Length == 0)
        {
            return "unknown";
        }
        if (slug.Length <= 40)
        {
            return slug;
        }
        // Cutting at 40 can leave a trailing hyphen, so it is trimmed again and the result can be
        // shorter than 40.
        return slug.Substring(0, 40).Trim('-');
    }

    /// <summary>
    /// Detaches and disposes the control's bitmap; a source of any other type is left in place.
    /// </summary>
    public static void DisposeOldImageSource(Image imageControl)
    {
        if (imageControl?.Source is Bitmap oldBitmap)
        {
            // Source is cleared before disposal so the control never holds a disposed bitmap.
            imageControl.Source = null;
            oldBitmap.Dispose();
        }
    }

    /// <summary>
    /// Returns the value of the "v" query parameter, or null when the query has none.
    /// </summary>
    public static string ExtractIDFromYoutubeURL(string URL)
    {
        // Throws UriFormatException for relative or malformed input; a link that carries the id in
        // its path rather than the query yields null.
        Uri uri = new Uri(URL);
        return HttpUtility.ParseQueryString(uri.Query).Get("v");
    }

    /// <summary>
    /// Builds the thumbnail address by inserting the id into a fixed path, without checking the id.
    /// </summary>
    public static string GetVideoThumbnail(string ID)
    {
        return $"https://img.youtube.com/vi/{ID}/maxresdefault.jpg";
    }

    /// <summary>
    /// Resolves one image URL into a bitmap and passes it, or null on failure, to setImage; each
    /// path ends with a setImage call, though the WebClient path makes it later from its completion
    /// event.
    /// </summary>
    private static async Task LoadImageCommonAsyncInternal(string imageUrl, Action<Bitmap?> setImage)
    {
        if (string.IsNullOrEmpty(imageUrl))
        {
            setImage?.Invoke(null);
            return;
        }
        // Embedded resource paths are loaded synchronously from the application's assets; a load
        // failure yields null with no network attempt.
        if (imageUrl.StartsWith("pack://application:,,,/") || imageUrl.StartsWith("avares://") || (imageUrl.StartsWith("/") && !imageUrl.StartsWith("http")))
        {
            try
            {
                Bitmap bitmap = AvaloniaBrireTro.Helpers.ImageHelper.LoadFromResource(imageUrl);
                setImage?.Invoke(bitmap);
            }
            catch
            {
                setImage?.Invoke(null);
            }
            return;
        }
        // A URL cached within the bypass window is served from the cache without asking the server
        // whether it changed.
        if (ImageCache.WasRecentlyCached(imageUrl, ImageCache.RecentCacheBypassWindow))
        {
            Bitmap? fastCached = ImageCache.GetImageFromCacheFast(imageUrl);
            if (fastCached != null)
            {
                Console.WriteLine("[IMAGE/SUCCESS] Returning recently-cached image (fast path, no server validation)");
                setImage?.Invoke(fastCached);
                return;
            }
        }
        // The validating lookup may contact the server; if it throws, the plain cache lookup below
        // is used instead.
        Bitmap? validatedCached = null;
        try
        {
            validatedCached = await ImageCache.GetImageFromCacheWithValidationAsync(imageUrl);
        }
        catch
        {
            validatedCached = ImageCache.GetImageFromCache(imageUrl);
        }
        if (validatedCached != null)
        {
            setImage?.Invoke(validatedCached);
            return;
        }
        // Downloads with metadata so the cache can store the MIME type and server modification
        // time for later validation.
        try
        {
            var (imageBytes, actualMimeType, serverLastModified) = await ImageCache.DownloadImageWithMetadataAsync(imageUrl);
            // Null bytes end the load with null, without trying the WebClient fallback.
            if (imageBytes != null)
            {
                Bitmap? bitmap2;
                using (MemoryStream memoryStream = new MemoryStream(imageBytes))
                {
                    // Decoding happens before caching, so bytes that cannot be decoded throw here,
                    // are never cached, and send control to the WebClient fallback.
                    bitmap2 = new Bitmap(memoryStream);
                }
                ImageCache.AddImageToCache(imageUrl, imageBytes, actualMimeType, serverLastModified);
                setImage?.Invoke(bitmap2);
                return;
            }
            setImage?.Invoke(null);
            return;
        }
        catch
        {
        }
        using WebClient webClient = new WebClient();
        // Reached only when the download or decode above threw; the bytes are fetched again and
        // handled in this completion callback.
        webClient.DownloadDataCompleted += delegate(object s, DownloadDataCompletedEventArgs args)
        {
            if (args.Error != null)
            {
                setImage?.Invoke(null);
                return;
            }
            try
            {
                // Result holds the downloaded bytes once Error has been checked as null.
                byte[] result = args.Result;
                Bitmap? bitmap3;
                using (MemoryStream memoryStream2 = new MemoryStream(result))
                {
                    bitmap3 = new Bitmap(memoryStream2);
                }
                setImage?.Invoke(bitmap3);
                // The bitmap is handed over before caching, and this cache entry carries no MIME
                // type or modification time.
                ImageCache.AddImageToCache(imageUrl, result);
            }
            catch
            {
                setImage?.Invoke(null);
            }
        };
        try
        {
            // Only starts the transfer; failures raised while starting it report null immediately.
            webClient.DownloadDataAsync(new Uri(imageUrl));
        }
        catch
        {
            setImage?.Invoke(null);
        }
    }

    /// <summary>
    /// Loads an image into a control, trying the primary URL and its CDN mirrors in order and then
    /// the local fallback; onComplete reports true only when a CDN candidate succeeded.
    /// </summary>
    public static async Task LoadImageAsync(string primaryUrl, Image imageControl, string fallbackUrl = null, Action<bool> onComplete = null)
    {
        bool wasAlreadyCached = false;
        if (!string.IsNullOrWhiteSpace(primaryUrl) && imageControl != null)
        {
            try
            {
                // Cache probe used only to decide on the shimmer; its exceptions are ignored and
                // count as not cached.
                wasAlreadyCached = ImageCache.GetImageFromCache(primaryUrl) != null;
            }
            catch
            {
            }
        }
        // The shimmer appears only for an empty control with an uncached image, so reloading a
        // filled control does not flash.
        if (imageControl != null && !wasAlreadyCached && imageControl.Source == null)
        {
            ImageLoadingShimmer.Show(imageControl);
        }
        try
        {
            // A blank primary URL goes straight to the fallback and still reports false.
            if (string.IsNullOrWhiteSpace(primaryUrl))
            {
                if (!string.IsNullOrWhiteSpace(fallbackUrl) && imageControl != null)
                {
                    await LoadImageInternalAsync(fallbackUrl, imageControl, null, null);
                }
                onComplete?.Invoke(obj: false);
                return;
            }
            // The log lines treat index 0 as the primary URL and later entries as mirrors.
            IReadOnlyList<string> candidateUrls = CdnMirrorHelper.GetMirrorUrls(primaryUrl);
            for (int i = 0; i < candidateUrls.Count; i++)
            {
                string url = candidateUrls[i];
                if (i > 0)
                {
                    Console.WriteLine($"[IMAGE] Primary failed, trying mirror [{i - 1}]: {url}");
                }
                // Bridges the callback to an await: the loop waits for the callback even after
                // LoadImageInternalAsync has returned, as in the GIF path where it is posted to
                // the UI thread; TrySetResult tolerates a second call.
                TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
                await LoadImageInternalAsync(url, imageControl, fallbackUrl, delegate(bool success)
                {
                    tcs.TrySetResult(success);
                });
                if (await tcs.Task)
                {
                    onComplete?.Invoke(obj: true);
                    return;
                }
            }
            // Shown after every candidate has failed; onComplete still reports false even when the
            // fallback image loads.
            if (!string.IsNullOrWhiteSpace(fallbackUrl) && imageControl != null)
            {
                Console.WriteLine($"[IMAGE] All {candidateUrls.Count} CDN URL(s) failed, using local fallback: {fallbackUrl}");
                await LoadImageInternalAsync(fallbackUrl, imageControl, null, null);
            }
            onComplete?.Invoke(obj: false);
        }
        finally
        {
            // The shimmer is hidden on every exit, including exceptions.
            if (imageControl != null)
            {
                ImageLoadingShimmer.Hide(imageControl);
            }
        }
    }

    public static Task<Bitmap?> LoadImageAsBitmapAsync(string? primaryUrl)
    {
        return LoadImageAsBitmapAsync(primaryUrl, null);
    }

    /// <summary>
    /// Returns the first bitmap that the primary URL or a mirror yields, or null; an optional
    /// control shows a shimmer while loading.
    /// </summary>
    public static async Task<Bitmap?> LoadImageAsBitmapAsync(string? primaryUrl, Image? shimmerTarget)
    {
        if (string.IsNullOrWhiteSpace(primaryUrl))
        {
            return null;
        }
        if (shimmerTarget != null)
        {
            ImageLoadingShimmer.Show(shimmerTarget);
        }
        try
        {
            IReadOnlyList<string> candidateUrls = CdnMirrorHelper.GetMirrorUrls(primaryUrl);
            for (int i = 0; i < candidateUrls.Count; i++)
            {
                string url = candidateUrls[i];
                if (i > 0)
                {
                    Console.WriteLine($"[IMAGE/BITMAP] Primary failed, trying mirror [{i - 1}]: {url}");
                }
                // Each candidate goes through LoadImageAsync(string), which catches its own errors
                // and returns null, so a failure moves to the next mirror.
                Bitmap? result = await LoadImageAsync(url).ConfigureAwait(continueOnCapturedContext: false);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
        finally
        {
            if (shimmerTarget != null)
            {
                ImageLoadingShimmer.Hide(shimmerTarget);
            }
        }
    }

    /// <summary>
    /// Starts a preload and discards its task; PreloadImageCoreAsync catches its own exceptions, so
    /// the task does not fault.
    /// </summary>
    public static void PreloadImageAsync(string primaryUrl)
    {
        PreloadImageCoreAsync(primaryUrl);
    }

    /// <summary>
    /// Same preload as PreloadImageAsync but returns the task so the caller can await completion.
    /// </summary>
    public static Task PreloadImageHighPriorityAsync(string primaryUrl)
    {
        return PreloadImageCoreAsync(primaryUrl);
    }

    /// <summary>
    /// Warms the cache with an app's cover, logo and icon; a null settings object or blank URLs are
    /// skipped.
    /// </summary>
    public static async Task PreloadAppImagesForInstallAsync(GameLauncher.API.Models.AppModel.AppAppearanceSettings? settings)
    {
        if (settings == null)
        {
            return;
        }
        // The preloads run concurrently and are awaited together.
        List<Task> tasks = new List<Task>();
        if (!string.IsNullOrWhiteSpace(settings!.CoverUrl))
        {
            tasks.Add(PreloadImageCoreAsync(settings!.CoverUrl));
        }
        if (!string.IsNullOrWhiteSpace(settings!.LogoUrl))
        {
            tasks.Add(PreloadImageCoreAsync(settings!.LogoUrl));
        }
        if (!string.IsNullOrWhiteSpace(settings!.IconUrl))
        {
            tasks.Add(PreloadImageCoreAsync(settings!.IconUrl));
        }
        if (tasks.Count > 0)
        {
            await Task.WhenAll(tasks);
        }
    }

    /// <summary>
    /// Downloads an image into the cache without decoding it, trying the primary URL and then each
    /// mirror until one yields non-empty bytes.
    /// </summary>
    private static async Task PreloadImageCoreAsync(string? primaryUrl)
    {
        if (string.IsNullOrWhiteSpace(primaryUrl))
        {
            return;
        }
        try
        {
            // Nothing is done when the primary URL is already cached.
            if (ImageCache.GetImageFromCache(primaryUrl) != null)
            {
                return;
            }
            IReadOnlyList<string> candidateUrls = CdnMirrorHelper.GetMirrorUrls(primaryUrl);
            foreach (string url in candidateUrls)
            {
                try
                {
                    // A mirror that is already cached ends the preload without copying the entry
                    // under the primary URL.
                    if (ImageCache.GetImageFromCache(url) != null)
                    {
                        return;
                    }
                    var (imageBytes, actualMimeType, serverLastModified) = await ImageCache.DownloadImageWithMetadataAsync(url).ConfigureAwait(continueOnCapturedContext: false);
                    // Empty or null bytes fall through to the next mirror.
                    if (imageBytes != null && imageBytes.Length != 0)
                    {
                        ImageCache.AddImageToCache(url, imageBytes, actualMimeType, serverLastModified);
                        // Bytes from a mirror are also stored under the primary URL, so later
                        // lookups by the primary URL hit the cache; the case-insensitive check
                        // avoids storing the same URL twice.
                        if (!string.Equals(url, primaryUrl, StringComparison.OrdinalIgnoreCase))
                        {
                            ImageCache.AddImageToCache(primaryUrl, imageBytes, actualMimeType, serverLastModified);
                        }
                        Console.WriteLine("[IMAGE/PRELOAD] Cached: " + primaryUrl + " (via " + url + ")");
                        return;
                    }
                }
                catch (Exception ex2)
                {
                    // A failing mirror is logged and the loop continues with the next one.
                    Console.WriteLine("[IMAGE/PRELOAD] Mirror failed: " + url + " — " + ex2.Message);
                }
            }
        }
        catch (Exception ex)
        {
            // Catches failures outside the per-mirror loop, such as the initial cache lookup or
            // mirror expansion.
            Console.WriteLine("[IMAGE/PRELOAD] Failed: " + primaryUrl + " — " + ex.Message);
        }
    }

    /// <summary>
    /// Loads one candidate URL into a control and reports success through onComplete; a null
    /// control reports false.
    /// </summary>
    private static async Task LoadImageInternalAsync(string url, Image? imageControl, string? fallbackUrl, Action<bool> onComplete)
    {
        if (imageControl == null)
        {
            onComplete?.Invoke(obj: false);
            return;
        }
        // GIFs are chosen by URL extension and go through the animated, file-backed path.
        if (IsGifImage(url))
        {
            await LoadGifInternalAsync(url, imageControl, fallbackUrl, onComplete);
            return;
        }

            // Static path: a decoded bitmap replaces the control's source, disposing the previous
            // one, and reports true.
            await LoadImageCommonAsyncInternal(url, delegate(Bitmap? image)
        {
            if (image != null)
            {
                DisposeOldImageSource(imageControl);
                imageControl.Source = image;
                onComplete?.Invoke(obj: true);
            }
            else
            {
                onComplete?.Invoke(obj: false);
            }
        });
    }

    /// <summary>
    /// Shows a GIF as an animated source backed by a local file, reusing a file already written for
    /// the same URL.
    /// </summary>
    private static async Task LoadGifInternalAsync(string url, Image? imageControl, string fallbackUrl, Action<bool> onComplete)
    {
        try
        {
            string cachedGifPath = null;
            // A mapping whose file was deleted is dropped so the GIF is downloaded again.
            lock (_gifProcessingCache)
            {
                if (_gifProcessingCache.TryGetValue(url, out cachedGifPath) && !File.Exists(cachedGifPath))
                {
                    _gifProcessingCache.Remove(url);
                    cachedGifPath = null;
                }
            }
            if (!string.IsNullOrEmpty(cachedGifPath))
            {
                // The UI update is posted without being awaited, so this task finishes before
                // onComplete runs on the UI thread.
                await Task.Run(delegate
                {
                    Dispatcher.UIThread.InvokeAsync(delegate
                    {
                        try
                        {
                            DisposeOldImageSource(imageControl);
                            ImageBehavior.SetAnimatedSource(imageControl, new AnimatedImageSourceUri(new Uri(cachedGifPath)));
                            onComplete?.Invoke(obj: true);
                        }
                        catch
                        {
                            onComplete?.Invoke(obj: false);
                        }
                    });
                });
            }
            else
            {
                 // Download path: writes the bytes to the image cache folder, records the mapping,
                 // then sets the animated source on the UI thread.
                 await Task.Run(async delegate
                {
                    try
                    {
                        var (array, mimeType, serverLastModified) = await ImageCache.DownloadImageWithMetadataAsync(url);
                        if (array != null && array.Length != 0)
                        {
                            string cacheDir = Path.Combine(GetAppDataCacheDirectory(), "Images");
                            if (!Directory.Exists(cacheDir))
                            {
                                Directory.CreateDirectory(cacheDir);
                            }
                            // Uses the last path segment as the name; a segment without a dot gets
                            // a random cached_<guid>.gif name.
                            string text = Path.GetFileName(new Uri(url).AbsolutePath);
                            if (string.IsNullOrEmpty(text) || !text.Contains("."))
                            {
                                text = $"cached_{Guid.NewGuid()}.gif";
                            }
                            // Example: bytes hashing to 64 hex characters H from
                            // ".../anim/spin.gif" are stored as "H_spin.gif", so identical content
                            // from the same file name maps to one file.
                            string cachedFilePath = Path.Combine(cacheDir, Convert.ToHexString(SHA256.HashData(array)) + "_" + text);
                            SemaphoreSlim fileLock;
                            // The semaphore is created under the dictionary lock so concurrent
                            // loads of one path share a single instance.
                            lock (_gifLocksDictionaryLock)
                            {
                                if (!_gifFileLocks.TryGetValue(cachedFilePath, out fileLock))
                                {
                                    fileLock = new SemaphoreSlim(1, 1);
                                    _gifFileLocks[cachedFilePath] = fileLock;
                                }
                            }
                            // Waiting here keeps a second load from writing the same file while
                            // the first is writing.
                            await fileLock.WaitAsync();
                            try
                            {
                                // An existing file is reused as is; the file name includes a
                                // hash of the content, so only identical bytes share one file.
                                if (!File.Exists(cachedFilePath))
                                {
                                    await File.WriteAllBytesAsync(cachedFilePath, array);
                                }
                                // Recorded after the file exists, so a later lookup never points
                                // at a missing file.
                                lock (_gifProcessingCache)
                                {
                                    _gifProcessingCache[url] = cachedFilePath;
                                }
                            }
                            finally
                            {
                                fileLock.Release();
                            }
                            // The animated source is set on the UI thread because it changes the
                            // control; this call is not awaited.
                            Dispatcher.UIThread.InvokeAsync(delegate
                            {
                                try
                                {
                                    DisposeOldImageSource(imageControl);
                                    ImageBehavior.SetAnimatedSource(imageControl, new AnimatedImageSourceUri(new Uri(cachedFilePath)));
                                    onComplete?.Invoke(obj: true);
                                }
                                catch
                                {
                                    onComplete?.Invoke(obj: false);
                                }
                            });
                            // The bytes also go into the general image cache with their metadata.
                            ImageCache.AddImageToCache(url, array, mimeType, serverLastModified);
                        }
                        else
                        {
                            // Empty downloads report failure without touching the control.
                            onComplete?.Invoke(obj: false);
                        }
                    }
                    catch
                    {
                        onComplete?.Invoke(obj: false);
                    }
                });
            }
        }
        catch
        {
            // Failures not handled inside the worker delegates fall back to static loading, which
            // shows the first frame as a plain bitmap.
            await LoadImageCommonAsyncInternal(url, delegate(Bitmap? image)
            {
                if (image != null)
                {
                    DisposeOldImageSource(imageControl);
                    imageControl.Source = image;
                    onComplete?.Invoke(obj: true);
                }
                else
                {
                    onComplete?.Invoke(obj: false);
                }
            });
        }
    }

    [Obsolete("Use unified LoadImageAsync(primaryUrl, imageControl, fallbackUrl, onComplete) instead.")]
    public static void LoadImageWithMirrorFallback(string primaryImageUrl, Image imageControl, string fallbackImageUrl = null, Action<bool> onComplete = null)
    {
        // Starts the unified loader and discards its task, so callers cannot await completion.
        _ = LoadImageAsync(primaryImageUrl, imageControl, fallbackImageUrl, onComplete);
    }

    public static void LoadImage(string imageUrl, Image imageControl)
    {
        // Fire-and-forget form of the unified loader with no fallback URL and no completion
        // callback.
        _ = LoadImageAsync(imageUrl, imageControl);
    }

    public static void LoadImage(string imageUrl, Action<Bitmap?> onImageLoaded)
    {
        // Calls the static loader directly, so mirrors, GIF animation and the shimmer are all
        // skipped.
        _ = LoadImageCommonAsyncInternal(imageUrl, onImageLoaded);
    }

    /// <summary>
    /// Returns a bitmap for one URL, or null; it follows the same steps as
    /// LoadImageCommonAsyncInternal but sends every exception to the outer catch and has no
    /// WebClient fallback.
    /// </summary>
    public static async Task<Bitmap?> LoadImageAsync(string imageUrl)
    {
        string safeImageUrl = imageUrl ?? "NULL";
        Console.WriteLine("[IMAGE/LOAD] ========== LoadImageAsync called for: " + safeImageUrl + " ==========");
        if (string.IsNullOrWhiteSpace(imageUrl))
        {
            Console.WriteLine("[IMAGE/ERROR] imageUrl is null or empty, returning null");
            return null;
        }
        try
        {
            // Embedded resources load synchronously; a failure here is caught by the outer handler
            // and returns null.
            if (imageUrl.StartsWith("pack://application:,,,/") || imageUrl.StartsWith("avares://") || (imageUrl.StartsWith("/") && !imageUrl.StartsWith("http")))
            {
                Console.WriteLine("[IMAGE/RESOURCE] Loading embedded resource: " + imageUrl);
                Bitmap embeddedBitmap = AvaloniaBrireTro.Helpers.ImageHelper.LoadFromResource(imageUrl);
                Console.WriteLine("[IMAGE/RESOURCE] Embedded resource loaded successfully");
                return embeddedBitmap;
            }
            Console.WriteLine("[IMAGE/CACHE] Checking cache for image");
            if (ImageCache.WasRecentlyCached(imageUrl, ImageCache.RecentCacheBypassWindow))
            {
                Bitmap? fastCached = ImageCache.GetImageFromCacheFast(imageUrl);
                if (fastCached != null)
                {
                    Console.WriteLine("[IMAGE/SUCCESS] Returning recently-cached image (fast path, no server validation)");
                    return fastCached;
                }
            }
            Bitmap? cachedImage = null;
            try
            {
                // ConfigureAwait(false) lets later steps, and the returned bitmap's creation, run
                // off the caller's context.
                cachedImage = await ImageCache.GetImageFromCacheWithValidationAsync(imageUrl).ConfigureAwait(continueOnCapturedContext: false);
                if (cachedImage != null)
                {
                    Console.WriteLine("[IMAGE/CACHE] Image found in cache with validation");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[IMAGE/CACHE] Cache validation failed: " + ex.Message + ", trying regular cache");
                cachedImage = ImageCache.GetImageFromCache(imageUrl);
                if (cachedImage != null)
                {
                    Console.WriteLine("[IMAGE/CACHE] Image found in regular cache");
                }
            }
            if (cachedImage != null)
            {
                Console.WriteLine("[IMAGE/SUCCESS] Returning cached image");
                return cachedImage;
            }
            Console.WriteLine("[IMAGE/DOWNLOAD] Image not in cache, downloading");
            var (imageBytes, actualMimeType, serverLastModified) = await ImageCache.DownloadImageWithMetadataAsync(imageUrl).ConfigureAwait(continueOnCapturedContext: false);
            if (imageBytes != null)
            {
                Console.WriteLine($"[IMAGE/DOWNLOAD] Downloaded {imageBytes.Length} bytes");
                using MemoryStream stream = new MemoryStream(imageBytes);
                // The bitmap is decoded before caching, so undecodable bytes throw, are not
                // cached, and the method returns null.
                Bitmap bitmap = new Bitmap(stream);
                ImageCache.AddImageToCache(imageUrl, imageBytes, actualMimeType, serverLastModified);
                Console.WriteLine("[IMAGE/SUCCESS] Image downloaded, cached, and created successfully");
                return bitmap;
            }
            Console.WriteLine("[IMAGE/ERROR] Download result had null image bytes");
            return null;
        }
        catch (Exception ex2)
        {
            // Every failure, from resource loading to decoding, is logged with its stack trace and
            // turned into null.
            Console.WriteLine("[IMAGE/ERROR] Exception in LoadImageAsync: " + ex2.Message);
            Console.WriteLine("[IMAGE/ERROR] Stack trace: " + ex2.StackTrace);
            return null;
        }
    }

    /// <summary>
    /// Treats a URL as a GIF only when its full text ends in ".gif", ignoring case.
    /// </summary>
    public static bool IsGifImage(string imageUrl)
    {
        if (string.IsNullOrEmpty(imageUrl))
        {
            return false;
        }

        // Example: "A.GIF" is a GIF, but "a.gif?v=2" is not because the query string follows the
        // extension.
        return imageUrl.EndsWith(".gif", StringComparison.OrdinalIgnoreCase);

    }

    private static void RefreshGifAnimation(Image imageControl, string gifPath)
    {
        if (imageControl == null || string.IsNullOrEmpty(gifPath))
        {
            return;
        }
        try
        {
            Task.Run(async delegate
            {
                await Task.Delay(100);
                Dispatcher.UIThread.InvokeAsync(delegate
                {
                });
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error scheduling GIF refresh: " + ex.Message);
        }
    }

    [Obsolete("Use unified LoadImageAsync(primaryUrl, imageControl, fallbackUrl, onComplete) instead.")]
    public static async Task LoadImageWithGifSupportAsync(string imageUrl, Image imageControl, string fallbackImageUrl = null, Action<bool> onComplete = null)
    {
        // Forwards to the unified loader, which already handles GIFs and mirrors.
        await LoadImageAsync(imageUrl, imageControl, fallbackImageUrl, onComplete);
    }

    [Obsolete("Use unified LoadImageAsync(primaryUrl, imageControl, fallbackUrl, onComplete) instead.")]
    public static async Task LoadImageWithGifSupportAndMirrorFallbackAsync(string primaryImageUrl, Image imageControl, string fallbackImageUrl = null, Action<bool> onComplete = null)
    {
        // Same forwarding as LoadImageWithGifSupportAsync; no separate mirror logic remains here.
        await LoadImageAsync(primaryImageUrl, imageControl, fallbackImageUrl, onComplete);
    }

    /// <summary>
    /// Formats a byte count with binary units and up to two decimals; examples: 1536 gives "1.5
    /// KB", 1048576 gives "1 MB".
    /// </summary>
    public static string FormatBytes(this long bytes)
    {
        string[] array = new string[5] { "B", "KB", "MB", "GB", "TB" };
        int suffixIndex = 0;
        double size = bytes;
        // Division stops at TB, so 5 PB prints as "5120 TB"; negative counts never enter the loop
        // and print in bytes.
        while (size >= 1024 && suffixIndex < array.Length - 1)
        {
            suffixIndex++;
            size /= 1024;
        }
        // Interpolation uses the current culture, so the decimal separator follows the user's
        // locale.
        return $"{size:0.##} {array[suffixIndex]}";
    }

    /// <summary>
    /// Returns the free bytes available to the current user on the drive holding the path.
    /// </summary>
    public static long GetFreeDiskSpace(string gamePath)
    {
        // A relative path has an empty root and a null path a null root, and DriveInfo throws for
        // both.
        DriveInfo driveInfo = new DriveInfo(Path.GetPathRoot(gamePath));
        return driveInfo.AvailableFreeSpace;
    }

    public static string GetAppDataDirectory()
    {
        // All directory helpers below delegate to LauncherDataPaths and add no logic of their own.
        return GameLauncher.Utilities.LauncherDataPaths.GetRootDirectory();
    }

    public static string GetLogsDirectory()
    {
        return GameLauncher.Utilities.LauncherDataPaths.GetLogsDirectory();
    }

    public static string GetSettingsDirectory()
    {
        return GameLauncher.Utilities.LauncherDataPaths.GetSettingsDirectory();
    }

    public static string GetDataDirectory()
    {
        return GameLauncher.Utilities.LauncherDataPaths.GetDataDirectory();
    }

    /// <summary>
    /// The GIF loader stores its files in an "Images" folder under this directory.
    /// </summary>
    public static string GetAppDataCacheDirectory()
    {
        return GameLauncher.Utilities.LauncherDataPaths.GetCacheDirectory();
    }

    [Obsolete("Use GetAppDataCacheDirectory() for cache files. This should only be used for temporary update files.")]
    public static string GetCacheDirectory()
    {
        // Returns the temporary directory, not the cache directory that GetAppDataCacheDirectory
        // gives.
        return GameLauncher.Utilities.LauncherDataPaths.GetTempDirectory();
    }

    public static string GetTempUpdatesDirectory()
    {
        // Returns the directory that LauncherDataPaths designates for temporary update files.
        return GameLauncher.Utilities.LauncherDataPaths.GetTempUpdatesDirectory();
    }
}
