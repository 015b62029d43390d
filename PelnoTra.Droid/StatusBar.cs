/*
 * Sets the Android status bar to a Forms colour by casting the Forms context to the activity and
 * converting the colour with ToAndroid.
 */
using Android.App;
using PelnoTra.DependencyServices;
using PelnoTra.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(StatusBar))]
namespace PelnoTra.Droid
{
    public class StatusBar : IStatusBar
    {
        public void ChangeStatusBarColor(Color color)
        {
            var activity = (Activity)Forms.Context;
            activity.Window.SetStatusBarColor(color.ToAndroid());
        }
    }
}
