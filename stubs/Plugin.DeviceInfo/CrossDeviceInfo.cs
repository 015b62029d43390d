// Stand-in for Plugin.DeviceInfo: the device's id (made once and kept in a file of the app's data
// folder), its model and system version read from this machine, and platform Android.
using System;
using System.IO;
using Plugin.DeviceInfo.Abstractions;
using Xamarin.Essentials;

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform
    {
        Android
    }

    public interface IDeviceInfo
    {
        string Id { get; }
        string Model { get; }
        string Version { get; }
        Version VersionNumber { get; }
        Platform Platform { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new DeviceInfoImplementation();
    }

    class DeviceInfoImplementation : IDeviceInfo
    {
        static readonly object idLock = new object();

        /// <summary>
        /// The id is a random GUID kept in a file of the data folder, not Android's own device id
        /// as the plugin reads it; deleting the file gives a new id.
        /// </summary>
        public string Id
        {
            get
            {
                lock (idLock)
                {
                    string path = Path.Combine(FileSystem.AppDataDirectory, "device-id");
                    if (File.Exists(path))
                    {
                        string id = File.ReadAllText(path).Trim();
                        if (id.Length > 0)
                        {
                            return id;
                        }
                    }
                    string newId = Guid.NewGuid().ToString("N");
                    File.WriteAllText(path, newId);
                    return newId;
                }
            }
        }

        public string Model => Environment.MachineName;

        public string Version => VersionNumber.ToString();

        public Version VersionNumber => Environment.OSVersion.Version;

        public Platform Platform => Platform.Android;
    }
}
