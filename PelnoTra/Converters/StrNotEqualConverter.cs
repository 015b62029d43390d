using System;
using System.Globalization;
using Xamarin.Forms;

namespace PelnoTra.Converters
{
    /// <summary>
    /// One-way: true when the bound text is not empty and differs from the converter parameter's
    /// text. Used to show a minor name only when it adds something to the major name.
    /// </summary>
    public class StrNotEqualConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var str = value as string;
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            return str != StrEqualConverter.ParameterText(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
