// Stand-in for Mono.Android: Java.Util.Locale; the device's locale is the culture this machine runs with.
using System.Globalization;

namespace Java.Util
{
    public class Locale
    {
        readonly string language;
        readonly string country;

        /// <summary>
        /// Java lowercases the language and uppercases the country; this stub keeps both as given.
        /// </summary>
        public Locale(string language, string country)
        {
            this.language = language;
            this.country = country;
        }

        public static Locale Default
        {
            get
            {
                var culture = CultureInfo.CurrentCulture;
                var parts = culture.Name.Split('-');
                return new Locale(parts[0], parts.Length > 1 ? parts[parts.Length - 1] : string.Empty);
            }
        }

        public override string ToString()
        {
            return country.Length == 0 ? language : language + "_" + country;
        }
    }
}
