// Stand-in for Xamarin.Essentials.SecureStorage: values by key in a file of the app's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The library keeps values in the iOS Keychain or in preferences encrypted with an Android
    /// KeyStore key. This stub writes each pair Base64-encoded to a single text file.
    /// </summary>
    public static class SecureStorage
    {
        static readonly object fileLock = new object();

        static string StorePath => Path.Combine(FileSystem.AppDataDirectory, "securestorage.dat");

        public static Task<string> GetAsync(string key)
        {
            lock (fileLock)
            {
                Read().TryGetValue(key, out var value);
                return Task.FromResult(value);
            }
        }

        /// <summary>
        /// A null value is not rejected here, unlike the library, which throws
        /// ArgumentNullException. Write skips null values, so setting null removes the key.
        /// </summary>
        public static Task SetAsync(string key, string value)
        {
            lock (fileLock)
            {
                var values = Read();
                values[key] = value;
                Write(values);
            }
            return Task.CompletedTask;
        }

        public static void RemoveAll()
        {
            lock (fileLock)
            {
                if (File.Exists(StorePath))
                {
                    File.Delete(StorePath);
                }
            }
        }

        // One line per value: the key and the value, each in Base64, separated by a space.
        static Dictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>();
            if (!File.Exists(StorePath))
            {
                return values;
            }
            foreach (var line in File.ReadAllLines(StorePath))
            {
                var parts = line.Split(' ');
                if (parts.Length == 2)
                {
                    values[Decode(parts[0])] = Decode(parts[1]);
                }
            }
            return values;
        }

        static void Write(Dictionary<string, string> values)
        {
            var lines = new List<string>();
            foreach (var pair in values)
            {
                if (pair.Value != null)
                {
                    lines.Add(Encode(pair.Key) + " " + Encode(pair.Value));
                }
            }
            File.WriteAllLines(StorePath, lines);
        }

        static string Encode(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        static string Decode(string text) => Encoding.UTF8.GetString(Convert.FromBase64String(text));
    }
}
