using System.Collections.Generic;

namespace GameLauncher.Models.News
{
    /// <summary>
    /// The image cache file (Cache/Images/image_cache.xml, XmlSerializer).
    /// </summary>
    public class ImageCacheSettings
    {
        public List<ImageCacheEntry> ImageCache { get; set; } = new();
    }
}
