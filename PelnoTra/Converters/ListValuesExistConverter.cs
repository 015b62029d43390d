/*
 * Binding converter that yields true when any item in a sequence of IValueExists reports a value.
 * An empty sequence, null or any other type gives false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PelnoTra.Interfaces;

using Xamarin.Forms;

namespace PelnoTra.Converters
{
    public class ListValuesExistConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var list = value as IEnumerable<IValueExists>;

            if(list != null)
            {
                foreach(var item in list)
                {
                    // A null item counts as existing and ends the scan with true.
                    if(item == null)
                    {
                        return true;
                    }

                    if(item.HasValue == true)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
