// Stand-in for FFImageLoading.ImageService: downloads images by URL into the app's cache folder, where
// CachedImage finds them again (also when the device is offline).
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using FFImageLoading.Work;
using Xamarin.Essentials;

namespace FFImageLoading
{
    public class ImageService
    {
        static readonly HttpClient client = new HttpClient();

        readonly object cacheLock = new object();

        public static ImageService Instance { get; } = new ImageService();

        public TaskParameter LoadUrl(string url)
        {
            return new TaskParameter(url);
        }

        // The cached copy of the image at url, downloaded first if the cache does not hold it yet.
        internal async Task<string> GetCachedFileAsync(string url)
        {
            var path = CachePath(url);
            if (File.Exists(path))
            {
                return path;
            }
            var data = await client.GetByteArrayAsync(url);
            lock (cacheLock)
            {
                if (!File.Exists(path))
                {
                    File.WriteAllBytes(path, data);
                }
            }
            return path;
        }

        static string CachePath(string url)
        {
            var folder = Path.Combine(FileSystem.CacheDirectory, "images");
            Directory.CreateDirectory(folder);
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(url));
                return Path.Combine(folder, BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant());
            }
        }
    }

    public static class TaskParameterExtensions
    {
        // Starts the download into the cache and returns at once.
        public static void DownloadOnly(this TaskParameter parameters)
        {
            Task.Run(() => ImageService.Instance.GetCachedFileAsync(parameters.Path));
        }
    }
}
