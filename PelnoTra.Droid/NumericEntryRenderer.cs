using Android.Content;
using Android.Text.Method;
using PelnoTra.Controls.Droid;
using Xamarin.Forms.Platform.Android;
using FormsEntry = Xamarin.Forms.Entry;

[assembly: Xamarin.Forms.ExportRenderer(typeof(PelnoTra.Controls.DecimalEntry), typeof(PelnoTra.Droid.NumericEntryRenderer))]
namespace PelnoTra.Droid
{
    public class NumericEntryRenderer : CustomEntryRenderer


    {
        public NumericEntryRenderer(Context context) : base(context)


        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<FormsEntry> e)
        {
            base.OnElementChanged(e);


            if (Control != null)


            {
                // The two true arguments allow a sign and a decimal point as well as digits.
                Control.KeyListener = DigitsKeyListener.GetInstance(true, true); // This takes care of filtering and also local negative sign




                // Asks the soft keyboard for a numeric layout that includes a minus key and a decimal
                // point; the input type brings its own key listener, which takes the same keys.
                Control.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagSigned | Android.Text.InputTypes.NumberFlagDecimal;
            }
        }
    }
}
