using Android.Content;
using PelnoTra.Droid;
using PelnoTra.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(ApplicationLinks))]
namespace PelnoTra.Droid
{
    /// <summary>
    /// Camera and photo permissions are changed on the app's own settings page; location services
    /// have a settings page of their own.
    /// </summary>
    public class ApplicationLinks : IApplicationLinks
    {
        public void OpenAppSettings()
        {
            var intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
            intent.SetData(Android.Net.Uri.FromParts("package", "com.BriveDex.PelnoTra", null));
            Start(intent);
        }

        public void LocationServicesSettings()
        {
            Start(new Intent(Android.Provider.Settings.ActionLocationSourceSettings));
        }

        public void CameraSettings()
        {
            OpenAppSettings();
        }

        public void PhotosSettings()
        {
            OpenAppSettings();
        }

        void Start(Intent intent)
        {
            intent.AddFlags(ActivityFlags.NewTask);
            Forms.Context.StartActivity(intent);
        }
    }
}
