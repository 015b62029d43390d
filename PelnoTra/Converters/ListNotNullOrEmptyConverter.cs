/*
 * Binding converter that yields true only for a sequence holding at least one item; null and any
 * other value give false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace PelnoTra.Converters
{
    public class ListNotNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Covariance lets lists of reference types match here, but a List<int> does not and so
            // yields false.
            var items = value as IEnumerable<object>;

            if(items != null)
            {
                return items.Count() > 0;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
