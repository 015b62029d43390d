// Stand-in for Xamarin.Forms.Platform.Android: the activity that shows a Xamarin.Forms application,
// here on the text screen.
using Android.App;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Application application)
        {
            Screen.Load(application);
        }
    }
}
