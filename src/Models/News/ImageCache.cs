/*
 * Keeps downloaded image bytes in one process-wide list and persists that list as XML under the
 * app's cache directory, reloading it in the static constructor. Callers fetch bytes and HTTP
 * validators with DownloadImageWithMetadataAsync, store them with AddImageToCache, and later
 * decode them into Avalonia Bitmaps through one of three getters: one checks nothing, one checks
 * age, and one checks age and then asks the server with a conditional HEAD. Every change to the
 * list schedules a save that is delayed by 500 ms and restarted on each new change, while
 * FlushCache writes at once. _cacheLock guards the list, _saveLock guards the timer and pending
 * flag, and _writeLock serializes file writes.
 */
using Avalonia.Media.Imaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace GameLauncher.Models.News
{
    public static class ImageCache
    {
        /// <summary>
        /// Replaced wholesale by LoadCache; every read or change of its list in this class happens
        /// under _cacheLock, except the entry fields read after lookup in the async getter.
        /// </summary>
        private static ImageCacheSettings _settings = new ImageCacheSettings();
        /// <summary>
        /// Guards _settings and its ImageCache list; SaveCache is called while it is held, so the
        /// lock order in practice is _cacheLock, then _saveLock.
        /// </summary>
        private static readonly object _cacheLock = new object();
        /// <summary>
        /// Guards _saveTimer and _pendingSave only; it is held just long enough to arm the timer or
        /// test and clear the flag.
        /// </summary>
        private static readonly object _saveLock = new object();
        /// <summary>
        /// Serializes disk writes. Taken before _saveLock and _cacheLock, never while holding them.
        /// </summary>
        private static readonly object _writeLock = new object();
        /// <summary>
        /// Created lazily by the first ScheduleSave and then rearmed with Change; it is one-shot
        /// because its period is Timeout.Infinite.
        /// </summary>
        private static System.Threading.Timer _saveTimer;
        /// <summary>
        /// Set by every scheduled change and cleared by the writer before it serializes, so a timer
        /// tick with nothing new returns without touching the disk.
        /// </summary>
        private static bool _pendingSave = false;
        /// <summary>
        /// Enforced only when a new URL is added. For example, the 151st distinct URL causes the
        /// entry with the earliest CachedAt to be dropped.
        /// </summary>
        private const int MaxCacheEntries = 150;

        public static readonly TimeSpan RecentCacheBypassWindow = TimeSpan.FromMinutes(5);

        /// <summary>
        /// One shared client for HEAD and GET requests. A request that exceeds 30 seconds throws,
        /// which the callers below catch and turn into null or false results.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(30)
        };

        #region Image Download & Validation

        /// <summary>
        /// Validates if server has newer image than cached version using ETag or Last-Modified headers
        /// </summary>
        private static async Task<bool> IsServerImageNewerAsync(string url, ImageCacheEntry cacheEntry)
        {
            // Returns true only for a 2xx answer, so a 304, an error status or any exception keeps
            // the cached copy. A server that ignores the conditional headers and answers 200 is
            // treated as having a newer image.
            try
            {
                Console.WriteLine($"[IMAGE/CACHE] Validating with server: {url}");

                using var request = new HttpRequestMessage(HttpMethod.Head, url);

                if (!string.IsNullOrEmpty(cacheEntry.ETag))
                {
                    request.Headers.Add("If-None-Match", cacheEntry.ETag);
                }

                if (cacheEntry.LastModified.HasValue)
                {
                    // The "r" format writes the RFC 1123 date form that If-Modified-Since expects.
                    request.Headers.Add("If-Modified-Since", cacheEntry.LastModified.Value.ToString("r"));
                }

                using var response = await _httpClient.SendAsync(request).ConfigureAwait(false);

                Console.WriteLine($"[IMAGE/CACHE] Server response: {response.StatusCode}");

                if (response.StatusCode == System.Net.HttpStatusCode.NotModified)
                {
                    return false;
                }

                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[IMAGE/CACHE] Server validation exception: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Gets server metadata (ETag, Last-Modified) from image URL using HEAD request
        /// </summary>
        private static async Task<(string etag, DateTime? lastModified)> GetImageMetadataAsync(string url)
        {
            // Sends a plain HEAD with no conditions. It reads the headers even on a non-success
            // status, and any exception yields (null, null).
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Head, url);
                using var response = await _httpClient.SendAsync(request).ConfigureAwait(false);

                var etag = response.Headers.ETag?.Tag;
                DateTime? lastModified = null;
                // HttpClient files Last-Modified among content headers, not response headers,
                // which is why it is read from response.Content.
                if (response.Content.Headers.TryGetValues("Last-Modified", out var lmValues))
                {
                    var lmString = lmValues.FirstOrDefault();
                    if (lmString != null && DateTime.TryParseExact(lmString, "r",
                        System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.AssumeUniversal, out var parsed))
                    {
                        lastModified = parsed;
                    }
                }

                return (etag, lastModified);
            }
            catch
            {
                return (null, null);
            }
        }

        /// <summary>
        /// Adds image bytes to cache with metadata and handles eviction when capacity is reached.
        /// </summary>
        public static void AddImageToCache(string url, byte[] imageBytes)
        {
            // Stores the entry without validators, so GetImageFromCacheWithValidationAsync skips
            // the server check for it and only its age counts.
            AddImageToCache(url, imageBytes, null, null);
        }

        public static void AddImageToCache(string url, byte[] imageBytes, string etag, DateTime? lastModified)
        {
            lock (_cacheLock)
            {
                // At most one entry per URL is kept. An existing one is taken out and appended
                // again, which moves it to the end of the list, and its CachedAt is reset to now,
                // which also resets its age for the staleness checks and for eviction.
                if (_settings.ImageCache.Any(e => e.Url == url))
                {
                    var existingEntry = _settings.ImageCache.First(e => e.Url == url);
                    _settings.ImageCache.Remove(existingEntry);

                    existingEntry.Bytes = imageBytes;
                    using (var md5 = MD5.Create())
                    {
                        // Sixteen MD5 bytes become 32 lowercase hex characters, two per byte from
                        // "x2".
                        existingEntry.MD5Hash = md5.ComputeHash(imageBytes)
                                                   .Aggregate("", (current, b) => current + b.ToString("x2"));
                    }
                    existingEntry.CachedAt = DateTime.Now;
                    existingEntry.ETag = etag;
                    existingEntry.LastModified = lastModified;
                    _settings.ImageCache.Add(existingEntry);

                    Console.WriteLine($"[IMAGE/CACHE] Updated cache entry for: {url.Substring(0, Math.Min(url.Length, 60))}...");
                    // SaveCache only arms the timer, so no disk I/O happens while _cacheLock is
                    // held.
                    SaveCache();
                    return;
                }

                var newEntry = new ImageCacheEntry
                {
                    Url = url,
                    Bytes = imageBytes,
                    CachedAt = DateTime.Now,
                    ETag = etag,
                    LastModified = lastModified
                };

                // A null imageBytes makes ComputeHash throw here, before the new entry is added to
                // the list.
                using (var md5 = MD5.Create())
                {
                    newEntry.MD5Hash = md5.ComputeHash(imageBytes)
                                          .Aggregate("", (current, b) => current + b.ToString("x2"));
                }

                _settings.ImageCache.Add(newEntry);

                // The list is sorted again by CachedAt for each removal. That is cheap at 150
                // entries, and normally only one pass runs because each add grows the list by one.
                while (_settings.ImageCache.Count > MaxCacheEntries)
                {
                    var oldestEntry = _settings.ImageCache.OrderBy(e => e.CachedAt).First();
                    _settings.ImageCache.Remove(oldestEntry);
                    Console.WriteLine($"[IMAGE/CACHE] Evicted oldest entry: {oldestEntry.Url?.Substring(0, Math.Min(oldestEntry.Url.Length, 60))}...");
                }

                Console.WriteLine($"[IMAGE/CACHE] Added new cache entry for: {url.Substring(0, Math.Min(url.Length, 60))}... (Total: {_settings.ImageCache.Count})");
                SaveCache();
            }
        }

        /// <summary>
        /// Downloads an image and returns the bytes along with any cache-control metadata.
        /// </summary>
        public static async Task<(byte[] ImageBytes, string ETag, DateTime? LastModified)> DownloadImageWithMetadataAsync(string url)
        {
            // ResponseContentRead buffers the whole body before the call returns. This method does
            // not touch the cache, and on a failed status or any exception it returns three nulls,
            // so callers must check ImageBytes.
            try
            {
                using var response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseContentRead).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    return (null, null, null);
                }

                var etag = response.Headers.ETag?.Tag;
                DateTime? lastModified = null;
                if (response.Content.Headers.TryGetValues("Last-Modified", out var lmValues))
                {
                    var lmString = lmValues.FirstOrDefault();
                    if (lmString != null && DateTime.TryParseExact(lmString, "r",
                        System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.AssumeUniversal, out var parsed))
                    {
                        lastModified = parsed;
                    }
                }

                // The validators come from this GET response itself, so a later AddImageToCache
                // with them needs no extra HEAD request.
                var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                return (bytes, etag, lastModified);
            }
            catch
            {
                return (null, null, null);
            }
        }

        #endregion

        #region Cache Reading

        /// <summary>
        /// Gets a cached image from memory if it exists and is not expired/stale
        /// </summary>
        public static Bitmap GetImageFromCache(string url)
        {
            // Decoding happens while the lock is held. A stale entry is removed and null is
            // returned, which leaves the caller to download the image again.
            lock (_cacheLock)
            {
                var entry = _settings.ImageCache.FirstOrDefault(e => e.Url == url);
                if (entry != null)
                {
                    if (entry.IsExpiredOrStale)
                    {
                        _settings.ImageCache.Remove(entry);
                        SaveCache();
                        return null;
                    }

                    try
                    {
                        // Null Bytes makes the MemoryStream constructor throw, and undecodable
                        // data makes the Bitmap constructor throw. Both land in the catch, which
                        // drops the entry.
                        using var memoryStream = new MemoryStream(entry.Bytes);
                        return new Bitmap(memoryStream);
                    }
                    catch
                    {
                        _settings.ImageCache.Remove(entry);
                        SaveCache();
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Gets a bitmap from cache without any validation
        /// </summary>
        public static Bitmap GetImageFromCacheFast(string url)
        {
            lock (_cacheLock)
            {
                var entry = _settings.ImageCache.FirstOrDefault(e => e.Url == url);
                // Ignores age entirely. An entry whose Bytes is null is returned as null but left
                // in the list, unlike a decode failure, which removes it.
                if (entry?.Bytes == null) return null;

                try
                {
                    using var memoryStream = new MemoryStream(entry.Bytes);
                    return new Bitmap(memoryStream);
                }
                catch
                {
                    _settings.ImageCache.Remove(entry);
                    SaveCache();
                    return null;
                }
            }
        }

        /// <summary>
        /// Checks if image was recently cached
        /// </summary>
        public static bool WasRecentlyCached(string url, TimeSpan maxAge)
        {
            lock (_cacheLock)
            {
                var entry = _settings.ImageCache.FirstOrDefault(e => e.Url == url);
                // Compares local times. For example, an entry cached 3 minutes ago with a maxAge
                // of 5 minutes gives true, while a missing URL gives false.
                return entry != null && (DateTime.Now - entry.CachedAt) <= maxAge;
            }
        }

        /// <summary>
        /// Gets a cached image, validating with the server if the entry has ETag/Last-Modified metadata
        /// </summary>
        public static async Task<Bitmap> GetImageFromCacheWithValidationAsync(string url)
        {
            ImageCacheEntry entry;
            // The lookup holds the lock only briefly because C# does not allow await inside a lock
            // block, and the server check below awaits.
            lock (_cacheLock)
            {
                entry = _settings.ImageCache.FirstOrDefault(e => e.Url == url);
            }

            if (entry == null) return null;

            if (entry.IsExpiredOrStale)
            {
                lock (_cacheLock)
                {
                    _settings.ImageCache.Remove(entry);
                    SaveCache();
                }
                return null;
            }

            // Entries without an ETag or Last-Modified skip the network and go straight to
            // decoding.
            if (!string.IsNullOrEmpty(entry.ETag) || entry.LastModified.HasValue)
            {
                try
                {
                    var isNewer = await IsServerImageNewerAsync(url, entry).ConfigureAwait(false);
                    // A newer server image evicts the entry and returns null, so the caller must
                    // fetch again. A failed check returns false from IsServerImageNewerAsync, so
                    // the stale-checked bytes are still served.
                    if (isNewer)
                    {
                        lock (_cacheLock)
                        {
                            // The entry may already have been removed by another thread in the
                            // meantime; List.Remove then just returns false.
                            _settings.ImageCache.Remove(entry);
                            SaveCache();
                        }
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[IMAGE/CACHE] Server validation exception: {ex.Message}");
                }
            }

            try
            {
                using var memoryStream = new MemoryStream(entry.Bytes);
                return new Bitmap(memoryStream);
            }
            catch
            {
                lock (_cacheLock)
                {
                    _settings.ImageCache.Remove(entry);
                    SaveCache();
                }
                return null;
            }
        }

        #endregion

        #region Persistence

        private static string GetCacheFilePath()
        {
            // Resolves to Images/image_cache.xml beneath the directory returned by
            // Utility.GetAppDataCacheDirectory.
            return Path.Combine(Utility.GetAppDataCacheDirectory(), "Images", "image_cache.xml");
        }

        /// <summary>
        /// Each call pushes the write back to 500 ms after itself. For example, ten adds 100 ms
        /// apart produce one write about 500 ms after the last add.
        /// </summary>
        private static void ScheduleSave()
        {
            lock (_saveLock)
            {
                _pendingSave = true;
                if (_saveTimer == null)
                {
                    _saveTimer = new System.Threading.Timer(_ => SaveCacheInternal(), null, 500, Timeout.Infinite);
                }
                else
                {
                    _saveTimer.Change(500, Timeout.Infinite);
                }
            }
        }

        private static void SaveCacheInternal()
        {
            // Taken first so that a timer tick and FlushCache never write the file at the same
            // time. The pending flag is cleared before serializing, so a change made during the
            // write sets it again and rearms the timer.
            lock (_writeLock)
            {
                lock (_saveLock)
                {
                    if (!_pendingSave) return;
                    _pendingSave = false;
                }

                try
                {
                    var cacheFile = GetCacheFilePath();
                    var directory = Path.GetDirectoryName(cacheFile);
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    ImageCacheSettings settingsCopy;
                    lock (_cacheLock)
                    {
                        // Copies the list, not the entries, under _cacheLock, so serialization
                        // runs without blocking readers while still sharing the entry objects.
                        settingsCopy = new ImageCacheSettings
                        {
                            ImageCache = new List<ImageCacheEntry>(_settings.ImageCache)
                        };
                    }

                    // Serializes to a sibling .tmp file first, so the real file is replaced only
                    // after a complete write.
                    var tempFile = cacheFile + ".tmp";
                    var serializer = new XmlSerializer(typeof(ImageCacheSettings));
                    using (TextWriter writer = new StreamWriter(tempFile))
                    {
                        serializer.Serialize(writer, settingsCopy);
                    }

                    // File.Move without its overwrite flag throws when the target exists, so the
                    // old file is deleted first.
                    if (File.Exists(cacheFile)) File.Delete(cacheFile);
                    File.Move(tempFile, cacheFile);
                }
                catch (Exception ex)
                {
                    // The pending flag is already cleared here, so a failed write is not retried
                    // until another change schedules a save.
                    Console.WriteLine($"[IMAGE/CACHE] Error saving image cache: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Every change path calls this. It never writes synchronously; FlushCache is the only
        /// immediate write.
        /// </summary>
        private static void SaveCache()
        {
            ScheduleSave();
        }

        /// <summary>
        /// Runs from the static constructor. A missing file gives an empty cache, and an unreadable
        /// or malformed file is logged and also gives an empty cache.
        /// </summary>
        private static void LoadCache()
        {
            lock (_cacheLock)
            {
                try
                {
                    var cacheFile = GetCacheFilePath();
                    if (!File.Exists(cacheFile))
                    {
                        _settings = new ImageCacheSettings();
                        return;
                    }

                    var serializer = new XmlSerializer(typeof(ImageCacheSettings));
                    using TextReader reader = new StreamReader(cacheFile);
                    // The null-coalescing fallback keeps _settings non-null even if Deserialize
                    // yields null.
                    _settings = (ImageCacheSettings)serializer.Deserialize(reader) ?? new ImageCacheSettings();

                    Console.WriteLine($"[IMAGE/CACHE] Loaded {_settings.ImageCache.Count} cached images");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[IMAGE/CACHE] Error loading image cache: {ex.Message}");
                    _settings = new ImageCacheSettings();
                }
            }
        }

        /// <summary>
        /// Clears the in-memory cache
        /// </summary>
        public static void ClearMemoryCache()
        {
            // Does not schedule a save, so the XML file keeps the old entries until a later change
            // or FlushCache writes the current list.
            lock (_cacheLock)
            {
                var count = _settings.ImageCache.Count;
                _settings.ImageCache.Clear();
                Console.WriteLine($"[IMAGE/CACHE] Memory cache cleared ({count} entries removed)");
            }
        }

        /// <summary>
        /// Gets number of cached images
        /// </summary>
        public static int GetCacheCount()
        {
            lock (_cacheLock)
            {
                return _settings.ImageCache.Count;
            }
        }

        /// <summary>
        /// Gets total cache size in bytes
        /// </summary>
        public static long GetCacheSizeBytes()
        {
            lock (_cacheLock)
            {
                // Counts only image payload bytes, skipping entries whose Bytes is null. A long
                // total avoids int overflow when large images add up.
                long totalSize = 0;
                foreach (var entry in _settings.ImageCache)
                {
                    if (entry.Bytes != null)
                    {
                        totalSize += entry.Bytes.Length;
                    }
                }
                return totalSize;
            }
        }

        #endregion

        /// <summary>
        /// Runs once, before first use of any member. The User-Agent is added here, before any
        /// request can be sent, and the catch covers failures that escape LoadCache's own handling.
        /// </summary>
        static ImageCache()
        {
            _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("GameLauncherClient/1.0");

            try
            {
                LoadCache();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[IMAGE/CACHE] Error initializing image cache: {ex.Message}");
            }
        }

        /// <summary>
        /// Force immediate save to disk
        /// </summary>
        public static void FlushCache()
        {
            // Cancels any armed timer and forces the pending flag, so SaveCacheInternal writes
            // even when nothing was scheduled. A tick that is already running is serialized by
            // _writeLock and then finds the flag cleared.
            lock (_saveLock)
            {
                _saveTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                _pendingSave = true;
            }
            // Runs on the caller's thread and returns only after the write attempt finishes.
            SaveCacheInternal();
            Console.WriteLine("[IMAGE/CACHE] Cache flushed to disk");
        }
    }
}
