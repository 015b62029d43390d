/*
 * Binding converter that yields true when the bound value is null and false otherwise.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace PelnoTra.Converters
{
    public class ValueIsNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion back is unsupported, so any two-way binding that writes back through it
            // throws.
            throw new NotSupportedException();
        }
    }
}
