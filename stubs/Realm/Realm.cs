// Stand-in for Realm (namespace Realms): the objects of one database file under the app's data
// folder. Objects are kept live in memory, one Realm per file, so every GetInstance of the same
// path shares them; each write saves the file (JSON of the objects' public read-write properties,
// by type) so that the data outlive the process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Realms
{
    public class Realm
    {
        static readonly Dictionary<string, Realm> openRealms = new Dictionary<string, Realm>();

        static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new StoredPropertiesResolver(),
            DateParseHandling = DateParseHandling.None,
            Formatting = Formatting.Indented
        });

        readonly object sync = new object();
        readonly string path;
        // Objects of the file whose type nobody has asked for yet, by type name.
        readonly JObject unread;
        // Live objects, by type.
        readonly Dictionary<Type, IList> objects = new Dictionary<Type, IList>();
        int writeDepth;

        Realm(string path)
        {
            this.path = path;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (File.Exists(path))
            {
                using (var reader = new JsonTextReader(new StreamReader(path)) { DateParseHandling = DateParseHandling.None })
                {
                    unread = JObject.Load(reader);
                }
            }
            else
            {
                unread = new JObject();
                Save();
            }
        }

        public static Realm GetInstance()
        {
            return GetInstance(new RealmConfiguration());
        }

        /// <summary>
        /// Every call for the same full path returns the same object, on every thread, unlike
        /// Realm, which gives each thread its own instance.
        /// </summary>
        public static Realm GetInstance(RealmConfiguration config)
        {
            string fullPath = Path.GetFullPath(config.DatabasePath);
            lock (openRealms)
            {
                if (!openRealms.TryGetValue(fullPath, out Realm realm))
                {
                    realm = new Realm(fullPath);
                    openRealms[fullPath] = realm;
                }
                return realm;
            }
        }

        public T Find<T>(string primaryKey) where T : RealmObject
        {
            lock (sync)
            {
                PropertyInfo key = PrimaryKey(typeof(T));
                return ObjectsOf(typeof(T)).Cast<T>().FirstOrDefault(o => Equals(key.GetValue(o), primaryKey));
            }
        }

        /// <summary>
        /// This is a snapshot: objects added or removed later do not show in it, unlike Realm's
        /// live query results.
        /// </summary>
        public IQueryable<T> All<T>() where T : RealmObject
        {
            lock (sync)
            {
                return ObjectsOf(typeof(T)).Cast<T>().ToList().AsQueryable();
            }
        }

        /// <summary>
        /// This works outside Write too and is saved only by the next Write, while Realm throws
        /// outside a write transaction; with update, the new object takes the old one's place in
        /// the list instead of updating it.
        /// </summary>
        public T Add<T>(T obj, bool update = false) where T : RealmObject
        {
            lock (sync)
            {
                Type type = obj.GetType();
                IList list = ObjectsOf(type);
                if (obj.Realm == this && list.Contains(obj))
                {
                    return obj;
                }
                PropertyInfo key = PrimaryKey(type);
                if (key != null)
                {
                    object keyValue = key.GetValue(obj);
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (Equals(key.GetValue(list[i]), keyValue))
                        {
                            if (!update)
                            {
                                // Realm throws its own duplicate primary key exception type here.
                                throw new InvalidOperationException($"A {type.Name} with the primary key '{keyValue}' is already in the Realm.");
                            }
                            list[i] = obj;
                            obj.Realm = this;
                            return obj;
                        }
                    }
                }
                list.Add(obj);
                obj.Realm = this;
                return obj;
            }
        }

        public void Remove(RealmObject obj)
        {
            lock (sync)
            {
                ObjectsOf(obj.GetType()).Remove(obj);
                obj.Realm = null;
            }
        }

        /// <summary>
        /// Property changes on live objects, even those made outside Write, stay in memory and
        /// reach the file at the next outermost Write; Realm accepts them only inside one.
        /// </summary>
        public void Write(Action action)
        {
            lock (sync)
            {
                writeDepth++;
                try
                {
                    action();
                }
                finally
                {
                    writeDepth--;
                }
                if (writeDepth == 0)
                {
                    Save();
                }
            }
        }

        public Task WriteAsync(Action<Realm> action)
        {
            return Task.Run(() => Write(() => action(this)));
        }

        static PropertyInfo PrimaryKey(Type type)
        {
            return type.GetProperties().FirstOrDefault(p => p.IsDefined(typeof(PrimaryKeyAttribute), true));
        }

        // The live objects of one type, read from the file the first time the type is asked for.
        IList ObjectsOf(Type type)
        {
            if (!objects.TryGetValue(type, out IList list))
            {
                Type listType = typeof(List<>).MakeGenericType(type);
                if (unread[type.FullName] is JArray stored)
                {
                    list = (IList)stored.ToObject(listType, serializer);
                    unread.Remove(type.FullName);
                    foreach (RealmObject item in list)
                    {
                        item.Realm = this;
                    }
                }
                else
                {
                    list = (IList)Activator.CreateInstance(listType);
                }
                objects[type] = list;
            }
            return list;
        }

        void Save()
        {
            var file = (JObject)unread.DeepClone();
            foreach (KeyValuePair<Type, IList> pair in objects)
            {
                file[pair.Key.FullName] = JArray.FromObject(pair.Value, serializer);
            }
            string temporary = path + ".saving";
            File.WriteAllText(temporary, file.ToString());
            File.Copy(temporary, path, true);
            File.Delete(temporary);
        }

        // Saves the public read-write properties of an object under their own names, except those
        // marked [Ignored] and RealmObject.Realm.
        class StoredPropertiesResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                if (!typeof(RealmObject).IsAssignableFrom(type))
                {
                    return base.CreateProperties(type, memberSerialization);
                }
                var properties = new List<JsonProperty>();
                foreach (PropertyInfo info in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (info.DeclaringType == typeof(RealmObject) || info.GetGetMethod() == null || info.GetSetMethod() == null
                        || info.GetIndexParameters().Length > 0 || info.IsDefined(typeof(IgnoredAttribute), true))
                    {
                        continue;
                    }
                    JsonProperty property = CreateProperty(info, memberSerialization);
                    property.PropertyName = info.Name;
                    property.Ignored = false;
                    property.Readable = true;
                    property.Writable = true;
                    properties.Add(property);
                }
                return properties;
            }
        }
    }
}
