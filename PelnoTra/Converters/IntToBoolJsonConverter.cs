using System;
using Newtonsoft.Json;

namespace PelnoTra.Converters
{
    /// <summary>
    /// Server flags travel as 0/1. They are read into bool or bool? (any non-zero number is true)
    /// and written back as 1 or 0; null stays null.
    /// </summary>
    public class IntToBoolJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            bool? b = value as bool?;
            if (!b.HasValue)
            {
                writer.WriteNull();
                return;
            }

            writer.WriteValue(IntToBool.ConvertBack(b).Value);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            bool? result = ReadFlag(reader);

            // A missing value reads as false for a plain bool and as null for bool?.
            if (!result.HasValue && objectType == typeof(bool))
            {
                return false;
            }

            return result;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(bool) || objectType == typeof(bool?);
        }

        /// <summary>
        /// Accepts numbers, numeric strings and JSON booleans.
        /// </summary>
        public static bool? ReadFlag(JsonReader reader)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                case JsonToken.Undefined:
                    return null;
                case JsonToken.Boolean:
                    return (bool)reader.Value;
                case JsonToken.Integer:
                case JsonToken.Float:
                    return Convert.ToDouble(reader.Value) != 0;
                case JsonToken.String:
                    string str = (string)reader.Value;
                    if (string.IsNullOrWhiteSpace(str))
                    {
                        return null;
                    }
                    if (bool.TryParse(str, out bool boolValue))
                    {
                        return boolValue;
                    }
                    if (double.TryParse(str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double number))
                    {
                        return number != 0;
                    }
                    throw new JsonSerializationException("Unexpected flag value: " + str);
                default:
                    throw new JsonSerializationException("Unexpected token for a flag: " + reader.TokenType);
            }
        }
    }
}
