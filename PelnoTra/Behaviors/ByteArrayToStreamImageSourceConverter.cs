/*
 * Turns a bound byte array into an image source that reads it through a memory stream. Null stays
 * null, and converting back is not supported.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace PelnoTra.Behaviors
{
    public class ByteArrayToStreamImageSourceConverter : IValueConverter
    {
        //Convert from a byte array to a stream image source
        public ImageSource Convert(byte[] valueBytes)
        { 
            if(valueBytes != null)
            {
                // The factory builds a new MemoryStream over the same array whenever the image
                // source asks for a stream, so each load starts at the beginning.
                return ImageSource.FromStream(() => new System.IO.MemoryStream(valueBytes));
            }
            return null;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
                return Convert((byte[])value);
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
