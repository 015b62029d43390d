using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace PelnoTra.Controls
{
    /// <summary>
    /// Time picker that can hold no time through NullableTime and shows DefaultTime, or a blank,
    /// in place of an empty value; the time counterpart of ExtendedDatePicker.
    /// </summary>
    public class ExtendedTimePicker : TimePicker
    {
        public static readonly BindableProperty NullableTimeProperty = BindableProperty.Create(
            propertyName: "NullableTime",
            returnType: typeof(TimeSpan?),
            declaringType: typeof(ExtendedTimePicker),
            defaultValue: default(TimeSpan?),
            defaultBindingMode: BindingMode.TwoWay);

        public TimeSpan? NullableTime
        {
            get { return (TimeSpan?)GetValue(NullableTimeProperty); }
            set { SetValue(NullableTimeProperty, value); }
        }

        public static readonly BindableProperty DefaultTimeProperty = BindableProperty.Create(
            propertyName: "DefaultTime",
            returnType: typeof(TimeSpan?),
            declaringType: typeof(ExtendedTimePicker),
            defaultValue: default(TimeSpan?),
            defaultBindingMode: BindingMode.TwoWay);

        public TimeSpan? DefaultTime
        {
            get { return (TimeSpan?)GetValue(DefaultTimeProperty); }
            set { SetValue(DefaultTimeProperty, value); }
        }

        public static readonly BindableProperty XAlignProperty = BindableProperty.Create(
            propertyName: "XAlign",
            returnType: typeof(TextAlignment),
            declaringType: typeof(ExtendedTimePicker),
            defaultValue: TextAlignment.Start,
            defaultBindingMode: BindingMode.OneWay);

        public TextAlignment XAlign
        {
            get { return (TextAlignment)GetValue(XAlignProperty); }
            set { SetValue(XAlignProperty, value); }
        }

        public static readonly BindableProperty PlaceholderTextColorProperty = BindableProperty.Create(
            propertyName: "PlaceholderTextColor",
            returnType: typeof(Color),
            declaringType: typeof(ExtendedTimePicker),
            defaultValue: Color.Default,
            defaultBindingMode: BindingMode.OneWay);

        public Color PlaceholderTextColor
        {
            get { return (Color)GetValue(PlaceholderTextColorProperty); }
            set { SetValue(PlaceholderTextColorProperty, value); }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            UpdateNullableTime();
            UpdatePlaceholder();
        }

        public string GetPlaceholderText()
        {
            if (DefaultTime != null)
            {
                return DateTime.MinValue.Add(DefaultTime.Value).ToShortTimeString();
            }
            else
            {
                // A single space rather than an empty string.
                return " ";
            }
        }

        protected override void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == DefaultTimeProperty.PropertyName)
            {
                UpdatePlaceholder();
            }

            // On focus with no time, the picker opens on DefaultTime or now, and that choice
            // becomes the value.
            if (propertyName == "IsFocused" && IsFocused)
            {
                if (NullableTime == null)
                {
                    if (DefaultTime != null)
                    {
                        NullableTime = DefaultTime.Value;
                    }
                    else
                    {
                        NullableTime = DateTime.Now.TimeOfDay;
                    }

                    OnPropertyChanged(TimeProperty.PropertyName);
                }
            }

            if (propertyName == TimeProperty.PropertyName)
            {
                // Every Time change is mirrored into NullableTime, so picking a time fills the
                // nullable value.
                NullableTime = Time;
            }

            if (propertyName == NullableTimeProperty.PropertyName)
            {
                UpdateNullableTime();
            }
        }

        /// <summary>
        /// A null NullableTime leaves Time untouched, because TimePicker.Time cannot be null.
        /// </summary>
        private void UpdateNullableTime()
        {
            if (NullableTime != null)
            {
                Time = NullableTime.Value;
            }
        }

        /// <summary>
        /// Runs only when there is no time. It sets Time to the default or now, then restores
        /// null, because the Time change handler above writes Time into NullableTime.
        /// </summary>
        private void UpdatePlaceholder()
        {
            if (NullableTime == null)
            {
                var savedNullableTime = NullableTime;
                if (DefaultTime != null)
                {
                    Time = DefaultTime.Value;
                }
                else
                {
                    Time = DateTime.Now.TimeOfDay;
                }
                NullableTime = savedNullableTime;
            }
        }
    }
}
