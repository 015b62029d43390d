// Stand-in for Mono.Android: Android.App.Activity, created and started by the device program.
using Android.Content;
using Android.OS;

namespace Android.App
{
    public partial class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }
    }
}
