// Stand-in for Realm (namespace Realms): which database file a Realm opens.
using System.IO;
using Xamarin.Essentials;

namespace Realms
{
    public delegate bool ShouldCompactDelegate(ulong totalBytes, ulong bytesUsed);

    public class RealmConfiguration
    {
        public RealmConfiguration()
            : this(Path.Combine(FileSystem.AppDataDirectory, "default.realm"))
        {
        }

        RealmConfiguration(string databasePath)
        {
            DatabasePath = databasePath;
        }

        /// <summary>Absolute path of the database file; a relative path given is under the app's data folder.</summary>
        public string DatabasePath { get; }

        public ShouldCompactDelegate ShouldCompactOnLaunch { get; set; }

        public RealmConfiguration ConfigWithPath(string newConfigPath)
        {
            return new RealmConfiguration(Path.Combine(FileSystem.AppDataDirectory, newConfigPath))
            {
                ShouldCompactOnLaunch = ShouldCompactOnLaunch
            };
        }
    }
}
