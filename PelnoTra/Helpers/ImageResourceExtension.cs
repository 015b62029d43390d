/*
 * XAML markup extension that turns an embedded resource ID into an ImageSource. ContentProperty
 * lets the ID be given positionally, and a null Source yields null.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelnoTra.Helpers
{
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                return null;
            }

            return ImageSource.FromResource(Source);
        }
    }
}
