// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init installs a headless platform for Xamarin.Forms.
using Android.Content;
using Android.OS;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            IsInitialized = true;
        }
    }
}
