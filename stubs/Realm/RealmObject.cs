// Stand-in for Realm (namespace Realms): the base class of the objects a Realm holds.
using Newtonsoft.Json;

namespace Realms
{
    public class RealmObject
    {
        /// <summary>The Realm that holds this object; null until it is added.</summary>
        [JsonIgnore]
        public Realm Realm { get; internal set; }
    }
}
