using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PelnoTra.Models;
using System.Linq;

namespace PelnoTra.Converters
{
    public class PhotoRecordCollectionConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ObservableCollection<PhotoRecord>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Kept symmetric with WriteJson, which first copies to a plain List so that only the
            // items are written; reading a List also keeps the serializer from choosing this
            // converter again for the same type.
            var list = serializer.Deserialize<List<PhotoRecord>>(reader);
            return list == null ? null : new ObservableCollection<PhotoRecord>(list);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var list = ((ObservableCollection<PhotoRecord>)value).ToList();
            serializer.Serialize(writer, list);
        }
    }
}
