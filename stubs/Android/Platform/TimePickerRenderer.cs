// Stand-in for Xamarin.Forms.Platform.Android: shows a Xamarin.Forms TimePicker as an EditText holding the time.
using System;
using System.ComponentModel;
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public class TimePickerRenderer : ViewRenderer<TimePicker, EditText>
    {
        public TimePickerRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Tapping the field opens no time dialog in this stub, unlike Xamarin.Forms.
        /// </summary>
        protected override EditText CreateNativeControl()
        {
            return new EditText(Context);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                if (Control == null)
                    SetNativeControl(CreateNativeControl());

                UpdateTime();
                UpdateTextColor();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == TimePicker.TimeProperty.PropertyName || e.PropertyName == TimePicker.FormatProperty.PropertyName)
                UpdateTime();
            else if (e.PropertyName == TimePicker.TextColorProperty.PropertyName)
                UpdateTextColor();
        }

        void UpdateTime()
        {
            Control.ShowText(DateTime.Today.Add(Element.Time).ToString(Element.Format));
        }

        void UpdateTextColor()
        {
            // Setting Color.Default again leaves the last colour in place here.
            if (Element.TextColor != Color.Default)
                Control.SetTextColor(Element.TextColor.ToAndroid());
        }
    }
}
