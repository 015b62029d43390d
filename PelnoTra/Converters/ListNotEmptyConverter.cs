using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace PelnoTra.Converters
{
    // Used to determine if a list is not empty and can be used in a swtich
    // style for a datatemplate
    public class ListNotEmptyConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Only IList and IDictionary are counted. Other enumerables, and null, fall through to
            // true.
            IList list = value as IList;
            if (list != null)
            {
                return list.Count > 0;
            }

            IDictionary dictionary = value as IDictionary;
            if (dictionary != null)
            {
                return dictionary.Count > 0;
            }

            // Return true on default because this will mean the
            // default will catch when not empty, which is what normal
            // objects need
            return true;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
