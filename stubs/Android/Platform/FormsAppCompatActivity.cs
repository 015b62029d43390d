// Stand-in for Xamarin.Forms.Platform.Android: the activity that shows a Xamarin.Forms application,
// here on the text screen.
using Android.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        protected void LoadApplication(Application application)
        {
            Screen.Load(application);
        }
    }
}
