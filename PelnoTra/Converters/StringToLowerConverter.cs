using System;
using System.Globalization;
using Xamarin.Forms;

namespace PelnoTra.Converters
{
    /// <summary>
    /// One-way: the bound value's text in lower case, or null for a null value.
    /// </summary>
    public class StringToLowerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString().ToLower();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
