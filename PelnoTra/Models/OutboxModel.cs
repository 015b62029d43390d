using System;
using Newtonsoft.Json;
using Realms;

namespace PelnoTra.Models
{
    /// <summary>
    /// One queued upload, kept in the default Realm: the object as JSON with its type name, its
    /// owner, when it was added and sent, how far its sync has got (OutboxStage) and the server's
    /// last reply.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class OutboxModel : RealmObject
    {
        /// <summary>
        /// A new GUID; it is also sent as the TransactionID of the item's uploads.
        /// </summary>
        [PrimaryKey]
        [Preserve]
        public string ID { get; set; }

        [Preserve]
        public long? User_ID { get; set; }

        [Preserve]
        public DateTimeOffset DateAdded { get; set; }

        /// <summary>
        /// The full type name of the queued object, e.g. "PelnoTra.Models.FormResponse".
        /// </summary>
        [Preserve]
        public string OutboxObjectType { get; set; }

        [Preserve]
        public string OutboxObject { get; set; }

        /// <summary>
        /// An OutboxStage value, 0 to 3.
        /// </summary>
        [Preserve]
        public int CurrentStage { get; set; }

        [Preserve]
        public DateTimeOffset? DateSubmitted { get; set; }

        /// <summary>
        /// The last UniversalModel reply as JSON.
        /// </summary>
        [Preserve]
        public string Response { get; set; }

        /// <summary>
        /// OutboxObjectType as a type name of this app: a name whose type is no longer found (a
        /// renamed namespace) is mapped to the model of the same class name, when there is one.
        /// </summary>
        [Ignored]
        public string OutboxObjectTypeConverted
        {
            get
            {
                Type type = GetObjectType(OutboxObjectType);
                return type != null ? type.ToString() : OutboxObjectType;
            }
        }

        /// <summary>
        /// The queued object, read from OutboxObject as its own type; null when the type is
        /// unknown or there is no object.
        /// </summary>
        [Ignored]
        public object LoadedObject
        {
            get
            {
                Type type = GetObjectType(OutboxObjectType);
                if (type == null || string.IsNullOrWhiteSpace(OutboxObject))
                {
                    return null;
                }
                return JsonConvert.DeserializeObject(OutboxObject, type);
            }
        }

        /// <summary>
        /// The last reply read back from Response; null when there is none.
        /// </summary>
        [Ignored]
        public UniversalModel LoadedResponse
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Response))
                {
                    return null;
                }
                return JsonConvert.DeserializeObject<UniversalModel>(Response);
            }
        }

        [Preserve]
        public OutboxModel()
        {
            ID = Guid.NewGuid().ToString();
            DateAdded = DateTime.UtcNow;
            CurrentStage = (int)OutboxStage.NOT_STARTED;
        }

        private static Type GetObjectType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }

            var assembly = typeof(OutboxModel).Assembly;
            Type type = assembly.GetType(typeName);
            if (type == null)
            {
                string className = typeName.Substring(typeName.LastIndexOf('.') + 1);
                type = assembly.GetType(typeof(OutboxModel).Namespace + "." + className);
            }
            return type;
        }
    }
}
