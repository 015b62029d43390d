// Stand-in for Xamarin.Essentials.FileSystem: the app's folders live under the app's data folder
// (environment variable PELNOTRA_DATA, default a folder "PelnoTra" under the user's local application data).
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("PELNOTRA_DATA");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PelnoTra");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string CacheDirectory
        {
            get
            {
                var path = Path.Combine(AppDataDirectory, "cache");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
