/*
 * Shows a TimeSpan in bindings as a short phrase that names only its largest non-zero unit, and
 * parses text back to a TimeSpan. Convert gives an empty string for null and passes other values
 * to TimeSpanToString. ConvertBack throws when the text cannot be parsed.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PelnoTra.Converters
{
    public class TimeSpanToStringConverter : IValueConverter
    {
        public string TimeSpanToString(TimeSpan span)
        {
            // TimeSpan.MinValue is reported as zero rather than as a large negative day count.
            if (span == TimeSpan.MinValue)
                return "0 seconds";

            // Unit words are singular only for exactly 1, giving 1 day but 2 days.
            string days = string.Format("{0:0} day{1}", span.Days, (span.Days == 1) ? string.Empty : "s");
            string hours = string.Format("{0:0} hour{1}", span.Hours, (span.Hours == 1) ? string.Empty : "s");
            string minutes = string.Format("{0:0} minute{1}", span.Minutes, (span.Minutes == 1) ? string.Empty : "s");
            string seconds = string.Format("{0:0} second{1}", span.Seconds, (span.Seconds == 1) ? string.Empty : "s");

            string timeString = string.Empty;

            // Only the largest non-zero unit is kept: 1 day 5 hours gives "1 day", and 90 seconds
            // gives "1 minute".
            if (span.Days != 0)
            {
                timeString = days;
            }
            else if (span.Hours != 0)
            {
                timeString = hours;
            }
            else if (span.Minutes != 0)
            {
                timeString = minutes;
            }
            else if (span.Seconds != 0)
            {
                timeString = seconds;
            }

            // A zero span, or one shorter than a second, leaves every unit at zero and falls back
            // to "0 seconds".
            if (string.IsNullOrEmpty(timeString))
                timeString = "0 seconds";

            return timeString;
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return "";
            return TimeSpanToString((TimeSpan)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan result;
            // A non-string value becomes null, which TryParse rejects, so it also throws.
            if (TimeSpan.TryParse(value as string, out result))
                return result;

            throw new Exception("Unable to convert string to date time");
        }
    }
}
