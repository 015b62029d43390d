/*
 * Reads flags through IntToBoolJsonConverter.ReadFlag and negates the result, and writes by
 * negating the value before IntToBool.ConvertBack. Both directions are the plain converter's
 * mapping flipped.
 */
using System;
using Newtonsoft.Json;

namespace PelnoTra.Converters
{
    /// <summary>
    /// The inverse of IntToBoolJsonConverter: 0 reads as true and 1 as false, and true is written
    /// as 0. Null stays null.
    /// </summary>
    public class IntToBoolInvertedJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            bool? b = value as bool?;
            if (!b.HasValue)
            {
                writer.WriteNull();
                return;
            }

            // The value is inverted first, so true goes in as false and comes out as 0.
            writer.WriteValue(IntToBool.ConvertBack(!b.Value).Value);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            bool? result = IntToBoolJsonConverter.ReadFlag(reader);

            if (!result.HasValue)
            {
                // A missing flag is not inverted: a plain bool still gets false, the same default
                // as the plain converter.
                if (objectType == typeof(bool))
                {
                    return false;
                }
                return null;
            }

            // JSON 0 reads as false in ReadFlag and becomes true here.
            return !result.Value;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(bool) || objectType == typeof(bool?);
        }
    }
}
