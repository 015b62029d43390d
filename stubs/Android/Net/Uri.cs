// Stand-in for Mono.Android: Android.Net.Uri, the address of what an Intent opens.
namespace Android.Net
{
    public class Uri
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        /// <summary>
        /// Android encodes ssp and fragment; this stub joins them unencoded.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment)
        {
            return new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));
        }

        public override string ToString()
        {
            return text;
        }
    }
}
