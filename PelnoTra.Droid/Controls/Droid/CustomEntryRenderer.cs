using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace PelnoTra.Controls.Droid {
    /// <summary>
    /// Base of the app's entry renderers; it shows the entry as the platform's EditText.
    /// </summary>
    public class CustomEntryRenderer : EntryRenderer {
        public CustomEntryRenderer(Context context)
            : base(context) {
        }
    }
}
