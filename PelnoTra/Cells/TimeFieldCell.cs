/*
 * Places an ExtendedTimePicker in the base cell's frame and ties the cell's nullable Value to the
 * picker's NullableTime. The PropertyChanged handler writes a picker change to NullableTime into
 * Value. A Value change goes back to the picker through OnPropertyChanged and SetValue.
 * DefaultValue becomes the picker's DefaultTime only while the cell is enabled.
 */
using Xamarin.Forms;
using PelnoTra.Controls;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PelnoTra.Cells
{
    /// <summary>
    /// Nullable time row whose two-way Value stays in step with the picker's NullableTime in both
    /// directions.
    /// </summary>
    public class TimeFieldCell : BaseLabelCell
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(
                propertyName:           nameof(Value),
                returnType:             typeof(TimeSpan?),
                declaringType:          typeof(TimeFieldCell),
                defaultBindingMode:     BindingMode.TwoWay);

        public static readonly BindableProperty DefaultValueProperty =
            BindableProperty.Create(
                propertyName:           nameof(DefaultValue),
                returnType:             typeof(TimeSpan?),
                declaringType:          typeof(TimeFieldCell),
                defaultBindingMode:     BindingMode.OneWay);

        readonly ExtendedTimePicker timePicker;

        public TimeSpan? Value
        {
            get => (TimeSpan?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public TimeSpan? DefaultValue
        {
            get => (TimeSpan?)GetValue(DefaultValueProperty);
            set => SetValue(DefaultValueProperty, value);
        }

        /// <summary>
        /// Each read sets the picker as contentFrame's content before returning base.Content.
        /// </summary>
        public override View Content
        {
            get
            {
                contentFrame.Content = timePicker;

                return base.Content;
            }
        }

        public TimeFieldCell()
        {
            timePicker = new ExtendedTimePicker {
                PlaceholderTextColor = Color.Gray.MultiplyAlpha(0.35)
            };

            timePicker.PropertyChanged += (sender, e) => {
                // Only NullableTime is forwarded; every other picker property name is ignored
                // here.
                if(e.PropertyName == nameof(timePicker.NullableTime))
                    Value = timePicker.NullableTime;
            };

            // The last-edited time is recorded when the picker loses focus, not on every time
            // change.
            timePicker.Unfocused += (sender, e) => {
                SetLastEdited();
            };
        }

        /// <summary>
        /// Pushes the current Value and DefaultValue into the picker once the base has applied the
        /// new context.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            SetValue();
            SetDefaultValue();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if(propertyName == "Value")
                SetValue();

            if(propertyName == "DefaultValue")
                SetDefaultValue();

            // A change of IsEnabled has to recompute DefaultTime, because SetDefaultValue reads
            // IsEnabled.
            if(propertyName == "IsEnabled")
                SetDefaultValue();
        }

        void SetValue()
        {
            // Assigned without comparison. Setting NullableTime to the value it already holds
            // raises no property change, so the picker does not echo it back into Value.
            timePicker.NullableTime = Value;
        }

        /// <summary>
        /// A disabled cell shows no default time; it returns once the cell is enabled again.
        /// </summary>
        void SetDefaultValue()
        {
            timePicker.DefaultTime = IsEnabled
                ? DefaultValue
                : null;
        }

        /// <summary>
        /// Passes the cell's IsEnabled to the picker after the base cell's own handling.
        /// </summary>
        protected override void UpdateIsEnabled()
        {
            base.UpdateIsEnabled();
            timePicker.IsEnabled = IsEnabled;
        }
    }
}
