/*
 * Extension method that maps each of the three AppStateChange values to its member name as a
 * string, returning null for any other value.
 */
namespace PelnoTra.Enums
{
    public static class AppStateChangeHelper
    {
        public static string GetString(this AppStateChange appStateChange)
        {
            switch (appStateChange)
            {
                case AppStateChange.OnStart:  return "OnStart";
                case AppStateChange.OnSleep:   return "OnSleep";
                case AppStateChange.OnResume: return "OnResume";
                default: return null;
            }
        }
    }
}
