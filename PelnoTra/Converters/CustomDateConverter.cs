/*
 * Reads and writes JSON dates as year-month-day text with no time part.
 */
using Newtonsoft.Json.Converters;

namespace PelnoTra.Converters
{
    public class CustomDateConverter : IsoDateTimeConverter
    {
        public CustomDateConverter()
        {
            base.DateTimeFormat = "yyyy-MM-dd";
        }
    }
}
