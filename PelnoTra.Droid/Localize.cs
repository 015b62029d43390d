using PelnoTra.Droid;
using System;
using Xamarin.Forms;
using System.Globalization;
using System.Threading;

[assembly: Dependency(typeof(Localize))]
namespace PelnoTra.Droid
{
    /// <summary>
    /// Registered through the assembly Dependency attribute above, so shared code can obtain it as
    /// ILocalize from the DependencyService.
    /// </summary>
    public class Localize : ILocalize
    {
        /// <summary>
        /// Sets both cultures on the calling thread only: CurrentCulture drives number and date
        /// formatting, CurrentUICulture drives resource lookup.
        /// </summary>
        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            Console.WriteLine("CurrentCulture set: " + ci.Name);
        }

        public CultureInfo GetCurrentCultureInfo()
        {
            string netLanguage = "en";
           
            // Java prints locales with underscores, for example "de_CH", so they are rewritten as
            // "de-CH" before .NET sees them.
            Java.Util.Locale androidLocale = Java.Util.Locale.Default;
            netLanguage = AndroidToDotnetLanguage(androidLocale.ToString().Replace("_", "-"));
            CultureInfo ci = null;
            try
            {
                ci = new System.Globalization.CultureInfo(netLanguage);
            }
            catch (CultureNotFoundException exc1)
            {
                // locale not valid .NET culture (eg. "en-ES" : English in Spain) - fallback to first characters, in this case "en"
                try
                {
                    // The second attempt uses only the language code, so "en-ES" becomes "en".
                    var fallback = ToDotnetFallbackLanguage(new PlatformCulture(netLanguage));
                    System.Console.WriteLine(netLanguage + " failed, trying " + fallback + " (" + exc1.Message + ")");
                    ci = new System.Globalization.CultureInfo(fallback);
                }
                catch (CultureNotFoundException exc2)
                {
                    // language not valid .NET culture, falling back to English
                    System.Console.WriteLine(netLanguage + " couldn't be set, using 'en' (" + exc2.Message + ")");
                    // This is the last resort, so the method returns a culture even when both
                    // earlier attempts fail.
                    ci = new System.Globalization.CultureInfo("en");
                }
            
        }
        return ci;
        }

        /// <summary>
        /// Matches whole strings exactly, after the underscore-to-hyphen rewrite. Any code not
        /// listed is returned unchanged.
        /// </summary>
        string AndroidToDotnetLanguage (string androidLanguage)
        {
            System.Console.WriteLine("Android Language:" + androidLanguage);
            var netLanguage = androidLanguage;
            switch (androidLanguage)
            {
                case "ms-BN":       // "Malaysian (Brunei)" not supported .NET culture
                case "ms-MY":       // "Malaysian (Malaysia)" not supported .NET culture
                case "ms-SG":       // "Malaysian (Singapore)" not supported .NET culture
                    netLanguage = "ms"; // closest supported
                    break;
                case "in-ID":  // "Indonesian (Indonesia)" has different code in  .NET 
                    netLanguage = "id-ID"; // correct code for .NET
                    break;
                case "gsw-CH":  // "Schwiizertüütsch (Swiss German)" not supported .NET culture
                    netLanguage = "de-CH"; // closest supported 
                    break;
            }
            System.Console.WriteLine(".NET Language/Locale:" + netLanguage);
            return netLanguage;
        }
        /// <summary>
        /// Only "gsw" is remapped. Any other language code is returned as it is.
        /// </summary>
        string ToDotnetFallbackLanguage(PlatformCulture platCulture)
        {
            System.Console.WriteLine(".NET Fallback Language:" + platCulture.LanguageCode);

            var netLanguage = platCulture.LanguageCode; // use the first part of the identifier (two chars, usually);

            switch (platCulture.LanguageCode)
            {
                case "gsw":
                    netLanguage = "de-CH"; // equivalent to German (Switzerland) for this app
                    break;
            }
            System.Console.WriteLine(".NET Fallback Language/Locale:" + netLanguage +  " (application-specific)");
            return netLanguage;
        }
    }
}
