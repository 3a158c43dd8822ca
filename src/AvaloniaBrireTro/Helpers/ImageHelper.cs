/*
 * Loads Avalonia bitmaps from assets packed into the app or from images downloaded over HTTP.
 * Resource paths are rewritten into avares URIs against the entry assembly before the asset loader
 * opens them.
 */
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace AvaloniaBrireTro.Helpers
{
    public static class ImageHelper
    {
        public static Bitmap? LoadFromResource(string resourcePath)
        {
            Uri uri;

            // WPF-style pack URIs and /Resources/ paths name files this app keeps under Assets/.
            resourcePath = resourcePath.Replace("pack://application:,,,/", "/");
            // For example, "/Resources/icon.png" becomes "/Assets/icon.png".
            if (resourcePath.StartsWith("/Resources/")) resourcePath = "/Assets/" + resourcePath.Substring("/Resources/".Length);

            if (!resourcePath.StartsWith("avares://"))
            {
                var assemblyName = Assembly.GetEntryAssembly()?.GetName().Name;
                uri = new Uri("avares://" + assemblyName + "/" + resourcePath.TrimStart('/'));
            }
            else
            {
                uri = new Uri(resourcePath);
            }

            return new Bitmap(AssetLoader.Open(uri));
        }

        public static async Task<Bitmap?> LoadFromWeb(String resourcePath)
        {
            Uri uri = new Uri(resourcePath);

            using var httpClient = new HttpClient();

            try
            {
                httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("GameLauncherClient/1.0");

                byte[] data = await httpClient.GetByteArrayAsync(uri);

                // The bytes are fully buffered first, so decoding reads a seekable in-memory
                // stream.
                return new Bitmap(new MemoryStream(data));
            }
            catch (HttpRequestException e)
            {
                Console.WriteLine($"An error occurred while downloading image '{uri}' : {e.Message}");

                // Only HTTP request failures yield null; a decoding error or a malformed URI
                // reaches the caller.
                return null;
            }
        }
    }
}
