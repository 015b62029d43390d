// Stand-in for Plugin.Settings (Xam.Plugins.Settings): values by key in the file settings.json of
// the app's data folder, read and written on each access; a missing key gives the caller's default.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        /// <summary>
        /// Only string, int, bool and DateTime are here; the plugin also takes long, double, float,
        /// decimal and Guid.
        /// </summary>
        int GetValueOrDefault(string key, int defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        DateTime GetValueOrDefault(string key, DateTime defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, int value);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, DateTime value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new SettingsImplementation();
    }

    /// <summary>
    /// Values are strings in one JSON file, not Android's SharedPreferences as in the plugin; each
    /// get reads and parses the whole file, and each set rewrites it.
    /// </summary>
    class SettingsImplementation : ISettings
    {
        static readonly object fileLock = new object();

        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "settings.json");

        static Dictionary<string, string> Load()
        {
            if (!File.Exists(FilePath))
            {
                return new Dictionary<string, string>();
            }
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>();
        }

        static string Get(string key)
        {
            lock (fileLock)
            {
                return Load().TryGetValue(key, out string value) ? value : null;
            }
        }

        static bool Set(string key, string value)
        {
            lock (fileLock)
            {
                var values = Load();
                values[key] = value;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
                return true;
            }
        }

        public string GetValueOrDefault(string key, string defaultValue)
        {
            return Get(key) ?? defaultValue;
        }

        public int GetValueOrDefault(string key, int defaultValue)
        {
            string value = Get(key);
            return value == null ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public bool GetValueOrDefault(string key, bool defaultValue)
        {
            string value = Get(key);
            return value == null ? defaultValue : bool.Parse(value);
        }

        public DateTime GetValueOrDefault(string key, DateTime defaultValue)
        {
            string value = Get(key);
            return value == null ? defaultValue : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        public bool AddOrUpdateValue(string key, string value) => Set(key, value);

        public bool AddOrUpdateValue(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));

        public bool AddOrUpdateValue(string key, bool value) => Set(key, value.ToString());

        public bool AddOrUpdateValue(string key, DateTime value) => Set(key, value.ToString("o", CultureInfo.InvariantCulture));
    }
}
