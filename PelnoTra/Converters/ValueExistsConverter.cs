using System;
using System.Globalization;

using Xamarin.Forms;

namespace PelnoTra.Converters
{
    /// <summary>
    /// One-way converter for bindings: yields true when the bound value is not null, otherwise
    /// false. The inverse of ValueIsNullConverter.
    /// </summary>
    public class ValueExistsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
