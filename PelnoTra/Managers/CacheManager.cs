/*
 * Keeps a local Realm database of API query results, one row per user and query string, and
 * creates the inbox and outbox folders under the app data directory. Every method opens the
 * database through GetRealmConfig, so they all share one file in the platform cache directory.
 * UpdateAllPageEntitiesCacheItemCachable can create rows that carry only the cachable and
 * crawlable flags. UpdateCacheItem stores the response text. GetCacheItem hands back a stored row,
 * or a new APIQueryCache whose error tells the caller whether no row exists or the row holds no
 * response yet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Realms;
using PelnoTra.Models;
using Xamarin.Essentials;

namespace PelnoTra.Managers
{
    public class CacheManager
    {
        /// <summary>
        /// These are folder names, not paths; the constructor joins each onto the app data
        /// directory. Because they are public, static and writable, a change only affects the
        /// folders created if it happens before a CacheManager is constructed.
        /// </summary>
        public static string inboxFolderString = "inbox";
        public static string outboxFolderString = "outbox";

        /// <summary>
        /// Every read and write in this class opens Realm with this configuration, so they all
        /// point at the same cacheDatabase.realm file.
        /// </summary>
        public RealmConfiguration GetRealmConfig()
        {
            var config = new RealmConfiguration();
            config.ShouldCompactOnLaunch = (total, used) =>
            {
                // totalBytes refers to the size of the file on disk in bytes (data + free space)
                // usedBytes refers to the number of bytes used by data in the file

                // Compact if the file is over 100MB in size and less than 50% 'used'
                ulong oneHundredMB = 100 * 1024 * 1024;
                // With 100MB as 104,857,600 bytes, a 150MB file using 60MB gives 0.4, so it is
                // compacted. A 150MB file using 90MB gives 0.6, and an 80MB file is never
                // compacted whatever its usage.
                return (total > oneHundredMB) && ((double)used / total) < 0.5;
            };

            // SET CACHE
            string path = FileSystem.CacheDirectory;
            string cacheDatabaseString = $"{path}/cacheDatabase.realm";
            return config.ConfigWithPath(cacheDatabaseString);
        }

        /// <summary>
        /// Opening the database here creates the file if it is missing, before any cache lookup
        /// needs it. The instance is not kept; later methods open their own.
        /// </summary>
        public CacheManager()
        {
            // READ CACHE
            Realm.GetInstance(GetRealmConfig());

            // CREATE INBOX AND OUTBOX FOLDERS IF THEY DON'T EXIST
            string mainFilePath = FileSystem.AppDataDirectory;
            // Directory.CreateDirectory does nothing when the folder already exists, so building a
            // CacheManager more than once is harmless here.
            Directory.CreateDirectory($"{mainFilePath}/{inboxFolderString}");
            Directory.CreateDirectory($"{mainFilePath}/{outboxFolderString}");
        }

        /// <summary>
        /// The caller checks the error field rather than null. A null user and a missing row both
        /// give LOCAL_DATA_MISSING. A row with a blank response gives DATA_NOT_CACHED. Otherwise
        /// the stored row itself is returned, not a copy.
        /// </summary>
        public APIQueryCache GetCacheItem(User user, string APIStringToGet)
        {
            if (user != null)
            {
                // READ THE CLOUD CACHE (LOCALLY)

                Realm db = Realm.GetInstance(GetRealmConfig());
                IQueryable<APIQueryCache> allQueryResults = db.All<APIQueryCache>().Where(c => c.User_ID == user.ID).Where(c => c.APIQueryString == APIStringToGet);

                if (allQueryResults.Count() > 0)
                {
                    // A row can exist without a response, because
                    // UpdateAllPageEntitiesCacheItemCachable creates rows that hold only the
                    // flags.
                    if (string.IsNullOrWhiteSpace(allQueryResults.First().APIQueryResponse))
                    {
                        return new APIQueryCache
                            {error = ErrorHelper.GenerateError(ErrorType.DATA_NOT_CACHED)};
                    }
                    else
                    {
                        return allQueryResults.First();
                    }
                }
                else
                {
                    return new APIQueryCache
                        { error = ErrorHelper.GenerateError(ErrorType.LOCAL_DATA_MISSING) };
                }
            }
            else
            {
                return new APIQueryCache
                    { error = ErrorHelper.GenerateError(ErrorType.LOCAL_DATA_MISSING) };
            }
        }

        /// <summary>
        /// For each entity with a non-blank URL, this finds or creates that user's row for the URL
        /// and sets its cachable and crawlable flags and timestamp. A null user or a null group
        /// list writes nothing.
        /// </summary>
        public void UpdateAllPageEntitiesCacheItemCachable(User user, List<DynamicEntityGroup> allGroups)
        {
            if (user != null && allGroups != null)
            {
                // UPDATE THE CLOUD CACHE (LOCALLY)

                Realm realm = Realm.GetInstance(GetRealmConfig());
                realm.WriteAsync(db =>
                {
                    IQueryable<APIQueryCache> allQueryResults = db.All<APIQueryCache>().Where(c => c.User_ID == user.ID);
                    List<APIQueryCache> allResults = new List<APIQueryCache>();

                    // IDENTIFY LIST OF QUERY STRINGS

                    foreach (DynamicEntityGroup group in allGroups)
                    {
                        foreach (DynamicEntity entity in group)
                        {
                            string APIStringToUpdate = entity.URL;

                            if (!string.IsNullOrWhiteSpace(APIStringToUpdate))
                            {
                                // An entity's flag is set when either the entity or its group has
                                // it. For example, a group with IsCachable false holding an entity
                                // with IsCachable true stores true.
                                bool isCachable = group.IsCachable || entity.IsCachable;
                                bool isCrawlable = group.IsCrawlable || entity.IsCrawlable;
                                IQueryable<APIQueryCache> cacheSearch =
                                    allQueryResults.Where(c => c.APIQueryString == APIStringToUpdate);
                                APIQueryCache newCacheItem;
                                if (cacheSearch.Count() > 0)
                                {
                                    newCacheItem = cacheSearch.First();
                                }
                                else
                                {
                                    newCacheItem = new APIQueryCache();
                                }

                                // APIQueryResponse is deliberately left alone, so a response that
                                // is already cached survives a flag refresh.
                                newCacheItem.APIQueryString = APIStringToUpdate;
                                newCacheItem.User_ID = user.ID;
                                newCacheItem.IsCachable = isCachable;
                                newCacheItem.IsCrawlable = isCrawlable;
                                newCacheItem.LastUpdatedDatestamp = DateTimeOffset.UtcNow;
                                allResults.Add(newCacheItem);
                            }
                        }
                    }

                    // ADD THIS SET TO THE CACHE

                    foreach (APIQueryCache result in allResults)
                    {
                        // The second argument makes Add update an existing row instead of failing
                        // on it, so rows found earlier in this write are saved over in place.
                        db.Add(result, true);
                    }
                });
            }
        }

        /// <summary>
        /// Upserts the response text for one user and query string, and reports through
        /// NewAPIResult.CacheUpdated whether the stored text changed.
        /// </summary>
        public async Task<bool> UpdateCacheItem(User user, string APIStringToUpdate, StringResponse NewAPIResult)
        {
            if (user != null)
            {
                // UPDATE THE CLOUD CACHE (LOCALLY)
                Realm realm = Realm.GetInstance(GetRealmConfig());

                await realm.WriteAsync(db =>
                {
                    IQueryable<APIQueryCache> cacheSearch =
                        db.All<APIQueryCache>().Where(c => c.User_ID == user.ID &&
                                                          c.APIQueryString == APIStringToUpdate);
                    APIQueryCache newCacheItem;
                    if (cacheSearch.Count() > 0)
                    {
                        newCacheItem = cacheSearch.First();
                    }
                    else
                    {
                        newCacheItem = new APIQueryCache();
                    }

                    // For a new row the stored response is null, so any non-null response counts
                    // as a change. CacheUpdated is only ever set to true here, never reset to
                    // false.
                    if (NewAPIResult.Response != newCacheItem.APIQueryResponse)
                    {
                        NewAPIResult.CacheUpdated = true;
                    }

                    newCacheItem.APIQueryString = APIStringToUpdate;
                    newCacheItem.User_ID = user.ID;
                    newCacheItem.APIQueryResponse = NewAPIResult.Response;
                    newCacheItem.LastUpdatedDatestamp = DateTimeOffset.UtcNow;
                    db.Add(newCacheItem, true);
                });
            }

            // This returns true in every case, including a null user where nothing is written.
            return true;
        }
    }
}
