/*
 * Holds one cached image: its source URL, raw bytes, MD5 hex, local cache time and optional HTTP
 * validators, plus age checks that ImageCache uses to discard entries.
 */
using System;

namespace GameLauncher.Models.News
{
    public class ImageCacheEntry
    {
        public string Url { get; set; }   
        public byte[] Bytes { get; set; }
        public string MD5Hash { get; set; }
        public DateTime CachedAt { get; set; }
        public string ETag { get; set; } = null;
        public DateTime? LastModified { get; set; } = null;

        public bool HasValidation => !string.IsNullOrEmpty(ETag) || LastModified.HasValue;

        /// <summary>
        /// True when CachedAt falls on today's local calendar date, whatever the time of day.
        /// </summary>
        public bool IsFresh => CachedAt.Day == DateTime.Now.Day &&
                               CachedAt.Month == DateTime.Now.Month &&
                               CachedAt.Year == DateTime.Now.Year;

        public bool IsExpired => CachedAt < DateTime.Now.AddMinutes(-15);

        public bool IsExpiredOrStale
        {
            get
            {
                // Any entry older than 15 minutes counts as stale. For example, one cached 20
                // minutes ago gives true, and one cached 10 minutes ago with an ETag gives false.
                if (IsExpired) return true;
                var maxAge = HasValidation ? TimeSpan.FromMinutes(15) : TimeSpan.FromHours(1);
                return DateTime.Now - CachedAt > maxAge;
            }
        }
    }
}
