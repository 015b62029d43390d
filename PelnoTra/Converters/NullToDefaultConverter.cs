using System;
using System.Globalization;

using Xamarin.Forms;

namespace PelnoTra.Converters
{
    /// <summary>
    /// Passes a value through, and replaces null by the converter parameter when one is given,
    /// otherwise by the default of the target type (false for bool, "" for string).
    /// </summary>
    public class NullToDefaultConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                return value;
            }

            if (parameter != null)
            {
                return parameter;
            }

            if (targetType == typeof(string))
            {
                return "";
            }

            if (targetType != null && targetType.IsValueType)
            {
                return Activator.CreateInstance(targetType);
            }

            return null;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
