/*
 * Android renderer that drives the native time picker text field from an ExtendedTimePicker's
 * placeholder, alignment, nullable time, colours and enabled state. When a new element is
 * attached, it clears the base renderer's text and then applies every setting once. On each later
 * property change it always reapplies the placeholder and text colour, and updates the other
 * settings only when the changed property name matches. Every setter does nothing while the native
 * Control is null.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Views;
using Android.Widget;
using PelnoTra.Controls;
using PelnoTra.Controls.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


[assembly: ExportRenderer(typeof(ExtendedTimePicker), typeof(ExtendedTimePickerRenderer))]

namespace PelnoTra.Controls.Droid
{
    /// <summary>
    /// Extended time picker renderer.
    /// </summary>
    public class ExtendedTimePickerRenderer : CustomTimePickerRenderer
    {
        /// <summary>
        /// The context.
        /// </summary>
        public ExtendedTimePickerRenderer(Android.Content.Context context) : base(context)
        {
        }
        /// <summary>
        /// Raises the element changed event.
        /// </summary>
        /// <param name="e">E.</param>
        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // Blanks whatever text the base renderer wrote, so a picker with no NullableTime
                // shows only its hint; SetNullableText below writes the time back when one is set.
                Control.Text = string.Empty;
            }

            var view = Element as ExtendedTimePicker;
            if (view != null)
            {
                SetPlaceholder(view);
                SetTextAlignment(view);
                SetNullableText(view);
                SetPlaceholderTextColor(view);
                SetTextColor(view);
                SetIsEnabled(view);
            }
        }
        /// <summary>
        /// Raises the element property changed event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            var view = Element as ExtendedTimePicker;
            if (view != null)
            {
                // The hint is reapplied on every property change, whatever the property name is.
                SetPlaceholder(view);
                
                // Changes to both Time and NullableTime go to SetNullableText, which reads only
                // NullableTime, so a Time change alone shows whatever NullableTime holds.
                if (e.PropertyName == ExtendedTimePicker.XAlignProperty.PropertyName)
                    SetTextAlignment(view);
                else if (e.PropertyName == ExtendedTimePicker.TimeProperty.PropertyName)
                    SetNullableText(view);
                else if (e.PropertyName == ExtendedTimePicker.NullableTimeProperty.PropertyName)
                    SetNullableText(view);
                else if (e.PropertyName == ExtendedTimePicker.PlaceholderTextColorProperty.PropertyName)
                    SetPlaceholderTextColor(view);

                // The text colour is also reapplied on every property change, not only colour
                // changes.
                SetTextColor(view);
                
                // The enabled state is reread only when the "Renderer" property changes, not on
                // every IsEnabled change.
                if (e.PropertyName == "Renderer")
                    SetIsEnabled(view);
            }
        }
        /// <summary>
        /// Sets the text alignment.
        /// </summary>
        /// <param name="view">View.</param>
        void SetTextAlignment(ExtendedTimePicker view)
        {
            if (Control != null)
            {
                // Center uses CenterHorizontal, which leaves vertical gravity unset. Start and End
                // replace the whole Gravity value.
                switch (view.XAlign)
                {
                    case TextAlignment.Center:
                        Control.Gravity = GravityFlags.CenterHorizontal;
                        break;

                    case TextAlignment.End:
                        Control.Gravity = GravityFlags.End;
                        break;

                    case TextAlignment.Start:
                        Control.Gravity = GravityFlags.Start;
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the nullable text.
        /// </summary>
        /// <param name="view">View.</param>
        void SetNullableText(ExtendedTimePicker view)
        {
            if (Control != null)
            {
                // A null time gives empty text, so the hint set by SetPlaceholder shows instead.
                if (view.NullableTime == null)
                    Control.Text = string.Empty;
                else
                    Control.Text = DateTime.MinValue.Add(view.NullableTime.Value).ToShortTimeString();
            }
        }
        /// <summary>
        /// Sets the placeholder.
        /// </summary>
        /// <param name="view">View.</param>
        void SetPlaceholder(ExtendedTimePicker view)
        {
            if (Control != null)
            {
                Control.Hint = view.GetPlaceholderText();
            }
        }
        /// <summary>
        /// Sets the placeholder text color.
        /// </summary>
        /// <param name="view">View.</param>
        void SetPlaceholderTextColor(ExtendedTimePicker view)
        {
            if (Control != null)
            {
                // A Default placeholder colour leaves the control's existing hint colour
                // unchanged, so no colour is forced onto it.
                if (view.PlaceholderTextColor != Xamarin.Forms.Color.Default)
                {
                    Control.SetHintTextColor(view.PlaceholderTextColor.ToAndroid());
                }
            }
        }

        void SetTextColor(ExtendedTimePicker view)
        {
            if (Control != null)
            {
                Control.SetTextColor(view.TextColor.ToAndroid());
            }
        }

        void SetIsEnabled(ExtendedTimePicker view)
        {
            if (Control != null)
            {
                Control.Enabled = view.IsEnabled;
            }
        }
    }
}
