/*
 * JSON converter between System.Version and its dotted string form; a null token reads as null,
 * and text that Version.Parse rejects throws.
 */
using System;
using Newtonsoft.Json;


namespace PelnoTra.Models
{
    public class VersionStringSerializer : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var version = value as Version;
            writer.WriteValue(version.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.Value is null)
            {
                return null;
            }
            return Version.Parse(reader.Value.ToString());
        }

        /// <summary>
        /// True only for string, so this converter applies to Version properties only when attached
        /// by attribute, as AppVersion does.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }
    }
}
