// Stand-in for the phone: starts the activity that PelnoTra.Droid marks MainLauncher and runs the text screen
// on standard input and output until quit or the end of input.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Device
{
    public static class Program
    {
        public static void Main()
        {
            var launcher = Assembly.Load("PelnoTra.Droid").GetTypes()
                .First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var activity = (Activity)Activator.CreateInstance(launcher);
            typeof(Activity).GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(activity, new object[] { (Bundle)null });
            Screen.Run();
        }
    }
}
