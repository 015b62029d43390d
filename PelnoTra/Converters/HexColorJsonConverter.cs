/*
 * Converts Xamarin.Forms colors to and from JSON hex strings in #AARRGGBB order.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace PelnoTra.Converters
{
    class HexColorJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Color? c = value as Color?;
            // A null color returns before writing, so no token is written.
            if (!c.HasValue)
            {
                return;
            }

            Color color = c.Value;

            // Each channel is a 0 to 1 fraction scaled to 0 to 255 and rounded: 0.5 gives 127.5,
            // which Math.Round takes to the even 128, written as 80.
            var alpha = Convert.ToInt32(Math.Round(color.A * 255));
            var red = Convert.ToInt32(Math.Round(color.R * 255));
            var green = Convert.ToInt32(Math.Round(color.G * 255));
            var blue = Convert.ToInt32(Math.Round(color.B * 255));

            writer.WriteValue(string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", alpha, red, green, blue));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            string hex = (string)reader.Value;

            // Null, empty or whitespace text reads as null and never reaches Color.FromHex.
            if (string.IsNullOrWhiteSpace(hex))
            {
                return null;
            }

            return Color.FromHex(hex);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Color);
        }
    }
}
