/*
 * Android renderers for Forms buttons: the base renderer turns off all-caps text on the native
 * button, and the ZeroPaddingButton renderer builds on it, clearing the native padding.
 */
using Android.Content;
using PelnoTra.Droid.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(PelnoTra.Controls.ZeroPaddingButton), typeof(ZeroPaddingRenderer))]
namespace PelnoTra.Droid.Controls {
    public class ZeroPaddingRenderer : CustomButtonRenderer {
        public ZeroPaddingRenderer(Context context) : base(context) {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e) {
            // Calling the base first keeps its all-caps change and creates the native control
            // before padding is cleared.
            base.OnElementChanged(e);
            // The null-conditional call skips this when no native control exists.
            Control?.SetPadding(0,0,0,0);
        }
    }

    public class CustomButtonRenderer : ButtonRenderer {
        public CustomButtonRenderer(Context context)
            : base(context) {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e) {
            base.OnElementChanged(e);
            Control?.SetAllCaps(false); // get rid of all capital letters in button text



    
        }
    }
}
