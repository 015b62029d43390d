// Stand-in for Xamarin.Essentials.AppInfo: the version of the app's assembly (PelnoTra), light theme.
using System;
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    public enum AppTheme
    {
        Light
    }

    public static class AppInfo
    {
        public static string VersionString => AppVersion.ToString();

        public static string BuildString => AppVersion.Build.ToString();

        /// <summary>
        /// Always Light here, whereas the library reports the system theme as Unspecified, Light or
        /// Dark.
        /// </summary>
        public static AppTheme RequestedTheme => AppTheme.Light;

        static Version AppVersion
        {
            get
            {
                var app = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "PelnoTra")
                    ?? Assembly.GetEntryAssembly()
                    ?? Assembly.GetCallingAssembly();
                return app.GetName().Version;
            }
        }
    }
}
