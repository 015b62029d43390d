using System;
using System.Globalization;
using Xamarin.Forms;

namespace PelnoTra.Converters
{
    /// <summary>
    /// One-way: true when the bound text equals the converter parameter's text. A parameter that is
    /// a Binding is not evaluated by Xamarin.Forms and counts as no text.
    /// </summary>
    public class StrEqualConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string ?? "") == ParameterText(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public static string ParameterText(object parameter)
        {
            if (parameter == null || parameter is BindingBase)
            {
                return "";
            }

            return parameter.ToString();
        }
    }
}
