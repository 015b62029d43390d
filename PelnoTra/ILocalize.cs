using System.Globalization;

namespace PelnoTra
{
    /// <summary>
    /// The platform's language setting, implemented by each platform and found through
    /// DependencyService.
    /// </summary>
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}
