// Stand-in for Xamarin.Forms.Platform.Android: shows a Xamarin.Forms Entry as an Android EditText.
using System.ComponentModel;
using Android.Content;
using Android.Text;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public class EntryRenderer : ViewRenderer<Entry, EditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override EditText CreateNativeControl()
        {
            return new EditText(Context);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                if (Control == null)
                    SetNativeControl(CreateNativeControl());

                UpdateText();
                UpdatePlaceholder();
                UpdateInputType();
                UpdateTextColor();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Xamarin.Forms also follows font, alignment and IsPassword; this stub does not.
            if (e.PropertyName == Entry.TextProperty.PropertyName)
                UpdateText();
            else if (e.PropertyName == Entry.PlaceholderProperty.PropertyName)
                UpdatePlaceholder();
            else if (e.PropertyName == InputView.KeyboardProperty.PropertyName)
                UpdateInputType();
            else if (e.PropertyName == Entry.TextColorProperty.PropertyName)
                UpdateTextColor();
        }

        void UpdateText()
        {
            Control.ShowText(Element.Text);
        }

        void UpdatePlaceholder()
        {
            Control.Hint = Element.Placeholder;
        }

        void UpdateInputType()
        {
            // Only Numeric gets its own input type here; Xamarin.Forms also maps Email, Telephone
            // and Url keyboards.
            if (Element.Keyboard == Keyboard.Numeric)
                Control.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal;
            else
                Control.InputType = InputTypes.ClassText;
        }

        void UpdateTextColor()
        {
            if (Element.TextColor != Color.Default)
                Control.SetTextColor(Element.TextColor.ToAndroid());
        }
    }
}
