// Stand-in for Xamarin.Forms.Platform.Android: shows a Xamarin.Forms Button as an Android button.
using System.ComponentModel;
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Widget.Button CreateNativeControl()
        {
            return new global::Android.Widget.Button(Context);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                if (Control == null)
                    SetNativeControl(CreateNativeControl());

                UpdateText();
                UpdateTextColor();
            }
        }

        /// <summary>
        /// Only Text and TextColor are followed; Xamarin.Forms' renderer also follows font, padding
        /// and image changes.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == Button.TextProperty.PropertyName)
                UpdateText();
            else if (e.PropertyName == Button.TextColorProperty.PropertyName)
                UpdateTextColor();
        }

        void UpdateText()
        {
            Control.ShowText(Element.Text);
        }

        void UpdateTextColor()
        {
            if (Element.TextColor != Color.Default)
                Control.SetTextColor(Element.TextColor.ToAndroid());
        }
    }
}
