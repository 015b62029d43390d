/*
 * XAML markup extension that looks up Text as a key in the embedded string resources and returns
 * the localized string. It falls back to the key itself when no entry exists, and to an empty
 * string when Text is null. The culture comes from the platform ILocalize service on iOS and
 * Android; elsewhere it stays null, so ResourceManager uses the current UI culture.
 */
using System;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelnoTra { 
    // You exclude the 'Extension' suffix when using in Xaml markup
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension {
        readonly System.Globalization.CultureInfo ci = null;
        const string ResourceId = "PelnoTra.AppResources";
    
        public TranslateExtension () {
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android) {
                if (DependencyService.Get<ILocalize> () != null) {
                    ci = DependencyService.Get<ILocalize> ().GetCurrentCultureInfo ();
                }
            }
        }
    
        public string Text { get; set; }
    
        public object ProvideValue (IServiceProvider serviceProvider) {
            if (Text == null)
                return "";

            // A new ResourceManager is created on every lookup; ResourceId must match the base
            // name of the embedded resources in this assembly.
            ResourceManager resmgr = new ResourceManager (ResourceId, typeof (TranslateExtension).GetTypeInfo ().Assembly);
    
            string translation = resmgr.GetString (Text, ci);
            if (translation == null) {
                translation = Text;
            }
            return translation;
        }
    }
}
