/*
 * Converts nullable TimeSpan values to and from JSON strings of hours, minutes and seconds, and
 * passes null through as JSON null both ways.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelnoTra.Converters
{
    public class CustomTimeConverter : JsonConverter
    {
        /// <summary>
        /// hh is only the hours component, so days are not written: a span of 1.02:03:04 is written
        /// as 02:03:04.
        /// </summary>
        private string TimeSpanFormat = @"hh\:mm\:ss";

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            TimeSpan? time = (TimeSpan?)value;
            if (time.HasValue == true)
                writer.WriteValue(time.Value.ToString(TimeSpanFormat));
            else
                writer.WriteValue((TimeSpan?)null);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            if (reader.Value == null)
                return null;

            // TimeSpan.Parse reads the token's text, so a malformed string throws rather than
            // returning null.
            return TimeSpan.Parse(reader.Value.ToString());
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TimeSpan?);
        }
    }
}
