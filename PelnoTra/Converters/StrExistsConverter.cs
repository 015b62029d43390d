/*
 * Tells bindings whether text is present. A plain string counts when it is non-empty, a
 * FormattedString counts when any span has non-empty text, and anything else gives false.
 * FormattedStringExists is public and static, so it can also be called directly.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PelnoTra.Converters
{
    public class StrExistsConverter :IValueConverter
    {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            var str = value as string;
            if(str != null)
            {
                // Whitespace-only text counts as present: a single space gives true.
                return !string.IsNullOrEmpty(str);
            }

            var formattedStr = value as FormattedString;
            if(formattedStr != null)
            {
                return FormattedStringExists(formattedStr);
            }

			return false;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

        public static bool FormattedStringExists(FormattedString formattedStrValue)
        {
            if (formattedStrValue == null)
            {
                return false;
            }

            // Stops at the first span with text; no spans, or only empty ones, gives false.
            foreach(var item in formattedStrValue.Spans)
            {
                if(!string.IsNullOrEmpty(item.Text))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
