/*
 * Realm-persisted cache record keyed by a query string, holding the stored response text, a
 * last-updated time, an optional user id and two nullable flags; the constructor starts with an
 * empty key, the current UTC time and null flags.
 */
using System;
using Newtonsoft.Json;
using PelnoTra.Helpers;
using Realms;

namespace PelnoTra.Models
{
    [Preserve(AllMembers = true)]
    public class APIQueryCache : RealmObject
    {
        public Error error;

        [PrimaryKey]
        [Preserve]
        public string APIQueryString { get; set; }

        [Preserve]
        public DateTimeOffset LastUpdatedDatestamp { get; set; }

        [Preserve]
        public bool? IsCachable { get; set; }

        [Preserve]
        public bool? IsCrawlable { get; set; }

        [Preserve]
        public long? User_ID { get; set; }

        [Preserve]
        public string APIQueryResponse { get; set; }

        [Preserve]
        public APIQueryCache()
        {
            error = null;
            APIQueryString = "";
            User_ID = null;
            LastUpdatedDatestamp = DateTime.UtcNow;
            IsCachable = null;
            IsCrawlable = null;
        }
    }
}
