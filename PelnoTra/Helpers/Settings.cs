/*
 * Static properties over the platform settings store from CrossSettings.Current. Each one reads
 * its own key with a default used when the key is absent and writes the value on every set. Only
 * LoggedInUser needs conversion: it is kept as a JSON string and turned back into a User on each
 * read.
 */
using System;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using PelnoTra.Models;
using Newtonsoft.Json;

namespace PelnoTra.Helpers
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// The expression body fetches CrossSettings.Current anew on every access rather than
        /// caching it.
        /// </summary>
        private static ISettings AppSettings => CrossSettings.Current;

        private static readonly string LoggedInUserDefault = null;
        private const string LoggedInUserKey = "loggedInUser";
        public static User LoggedInUser
        {
            get
            {
                // A missing or empty string yields null without calling the deserializer.
                string userJSON = AppSettings.GetValueOrDefault(LoggedInUserKey, LoggedInUserDefault);
                if (string.IsNullOrEmpty(userJSON))
                {
                    return null;
                }

                // Every read returns a fresh User, so changes to the returned object persist only
                // when it is assigned back.
                return JsonConvert.DeserializeObject<User>(userJSON);
            }
            set
            {
                // Assigning null stores the JSON text "null", which Json.NET reads back as a null
                // User.
                AppSettings.AddOrUpdateValue(LoggedInUserKey, JsonConvert.SerializeObject(value));
            }
        }

        /// <summary>
        /// 0 is what PreviousUserID returns before any value has been stored.
        /// </summary>
        private static readonly int PreviousUserIDDefault = 0;
        private const string PreviousUserIDKey = "previousUserID";
        public static int PreviousUserID
        {
            get => AppSettings.GetValueOrDefault(PreviousUserIDKey, PreviousUserIDDefault);
            set => AppSettings.AddOrUpdateValue(PreviousUserIDKey, value);
        }

        private static readonly bool SavePhotosToAlbumDefault = false;
        private const string SavePhotosToAlbumKey = "savePhotosToAlbum";
        public static bool SavePhotosToAlbum
        {
            get => AppSettings.GetValueOrDefault(SavePhotosToAlbumKey, SavePhotosToAlbumDefault);
            set => AppSettings.AddOrUpdateValue(SavePhotosToAlbumKey, value);
        }

        private static readonly bool CacheDownloadOverCellularDefault = false;
        private const string CacheDownloadOverCellularKey = "cacheDownloadOverCellular";
        public static bool CacheDownloadOverCellular
        {
            get => AppSettings.GetValueOrDefault(CacheDownloadOverCellularKey, CacheDownloadOverCellularDefault);
            set => AppSettings.AddOrUpdateValue(CacheDownloadOverCellularKey, value);
        }

        /// <summary>
        /// The defaults are set so that before either value is stored, Started (DateTime.MaxValue)
        /// is later than Finished (DateTime.MinValue).
        /// </summary>
        private static readonly DateTime CacheUpdateTaskLastStartedDefault = DateTime.MaxValue;
        private const string CacheUpdateTaskLastStartedKey = "cacheUpdateTaskLastStarted";
        public static DateTime CacheUpdateTaskLastStarted
        {
            get => AppSettings.GetValueOrDefault(CacheUpdateTaskLastStartedKey, CacheUpdateTaskLastStartedDefault);
            set => AppSettings.AddOrUpdateValue(CacheUpdateTaskLastStartedKey, value);
        }

        private static readonly DateTime CacheUpdateTaskLastFinishedDefault = DateTime.MinValue;
        private const string CacheUpdateTaskLastFinishedKey = "cacheUpdateTaskLastFinished";
        public static DateTime CacheUpdateTaskLastFinished
        {
            get => AppSettings.GetValueOrDefault(CacheUpdateTaskLastFinishedKey, CacheUpdateTaskLastFinishedDefault);
            set => AppSettings.AddOrUpdateValue(CacheUpdateTaskLastFinishedKey, value);
        }

        /// <summary>
        /// Until a status is stored, the getter returns the text "Not run".
        /// </summary>
        private static readonly string CacheUpdateTaskStatusDefault = "Not run";
        private const string CacheUpdateTaskStatusKey = "cacheUpdateTaskStatus";
        public static string CacheUpdateTaskStatus
        {
            get => AppSettings.GetValueOrDefault(CacheUpdateTaskStatusKey, CacheUpdateTaskStatusDefault);
            set => AppSettings.AddOrUpdateValue(CacheUpdateTaskStatusKey, value);
        }

        private static readonly int CacheUpdateItemsDownloadedDefault = 0;
        /// <summary>
        /// The key string is what is persisted, so renaming any key, including this capitalised
        /// one, makes earlier saved values unreadable.
        /// </summary>
        private const string CacheUpdateItemsDownloadedKey = "CacheUpdateItemsDownloaded";
        public static int CacheUpdateItemsDownloaded
        {
            get => AppSettings.GetValueOrDefault(CacheUpdateItemsDownloadedKey, CacheUpdateItemsDownloadedDefault);
            set => AppSettings.AddOrUpdateValue(CacheUpdateItemsDownloadedKey, value);
        }

        /// <summary>
        /// Before any sync is stored, OutboxLastSynced reads as DateTime.MinValue.
        /// </summary>
        private static readonly DateTime OutboxLastSyncedDefault = DateTime.MinValue;
        private const string OutboxLastSyncedKey = "outboxLastSynced";
        public static DateTime OutboxLastSynced
        {
            get => AppSettings.GetValueOrDefault(OutboxLastSyncedKey, OutboxLastSyncedDefault);
            set => AppSettings.AddOrUpdateValue(OutboxLastSyncedKey, value);
        }

    }
}
