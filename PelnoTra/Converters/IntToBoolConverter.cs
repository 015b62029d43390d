/*
 * Maps integers to booleans and back, where zero is false and any other value is true, and true
 * and false go back to 1 and 0. The binding converter turns a missing integer into an optional
 * default. The static helper uses -1 to mean no value in both directions.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PelnoTra.Converters
{
    // Converts an integer to a boolean
    public class IntToBoolConverter : IValueConverter
    {
        private bool? default_value;

        /// <summary>
        /// When this is null, a missing integer converts to null; when it is true or false, that
        /// value is returned instead.
        /// </summary>
        public IntToBoolConverter(bool? default_value = null)
        {
            this.default_value = default_value;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int? int_val = (int?)value;

            if (!int_val.HasValue)
            {
                if (default_value.HasValue)
                {
                    return default_value;
                }

                return null;
            }

            // Any nonzero integer is true: 5 gives true and 0 gives false.
            return System.Convert.ToBoolean(int_val);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool? bool_val = (bool?)value;

            if (bool_val.HasValue)
            {
                return (bool_val.Value == true) ? 1 : 0;
            }

            return null;
        }
    }

    // Converts an integer to a boolean and can convert a
    // boolean back to an integer
    public static class IntToBool
    {
        public static bool? Convert(int? value)
        {
            if (!value.HasValue)
            {
                return null;
            }

            // -1 marks an unset value, matching what ConvertBack returns for null, so an unset
            // value converts back to null.
            if(value.HasValue && value.Value == -1)
            {
                return null;
            }

            return System.Convert.ToBoolean(value.Value);
        }

        public static int? ConvertBack(bool? value)
        {
            if (value.HasValue)
            {
                return (value.Value == true) ? 1 : 0;
            }

            return -1;
        }
    }
}
