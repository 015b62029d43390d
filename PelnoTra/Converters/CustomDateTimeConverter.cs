/*
 * Reads and writes JSON date-times as year-month-day plus 24-hour time to the second, using the
 * shared static pattern.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelnoTra.Converters
{
    public class CustomDateTimeConverter : IsoDateTimeConverter
    {
        public CustomDateTimeConverter()
        {
            base.DateTimeFormat = StandardDateTimeFormat;
        }

        public static string StandardDateTimeFormat = "yyyy-MM-dd HH:mm:ss";
    }
}
