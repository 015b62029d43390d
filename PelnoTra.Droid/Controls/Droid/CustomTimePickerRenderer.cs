using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace PelnoTra.Controls.Droid {
    /// <summary>
    /// Base of the app's time picker renderers; it shows the time picker as the platform's EditText.
    /// </summary>
    public class CustomTimePickerRenderer : TimePickerRenderer {
        public CustomTimePickerRenderer(Context context)
            : base(context) {
        }
    }
}
