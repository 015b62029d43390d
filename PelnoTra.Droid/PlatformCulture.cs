namespace PelnoTra.Droid
{
    /// <summary>
    /// A platform locale name such as "en_ES" or "en-ES"; its language code is the part before the
    /// separator ("en").
    /// </summary>
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString)
        {
            LanguageCode = platformCultureString.Replace("_", "-").Split('-')[0];
        }

        public string LanguageCode { get; private set; }
    }
}
