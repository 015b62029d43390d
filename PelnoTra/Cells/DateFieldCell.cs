/*
 * Puts an ExtendedDatePicker into the labelled cell layout and keeps it in step with the nullable
 * Value and DefaultValue properties. A Value change is pushed into the picker's NullableDate, and
 * a NullableDate change on the picker is written back to Value, whose two-way default mode carries
 * it to the bound source. The picker's default date is cleared while the cell is disabled, so it
 * is recomputed on IsEnabled changes too. Losing focus calls SetLastEdited.
 */
using Xamarin.Forms;
using PelnoTra.Controls;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PelnoTra.Cells
{
    public class DateFieldCell : BaseLabelCell
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(
                propertyName:           nameof(Value),
                returnType:             typeof(DateTime?),
                declaringType:          typeof(DateFieldCell),
                defaultBindingMode:     BindingMode.TwoWay);

        public static readonly BindableProperty DefaultValueProperty =
            BindableProperty.Create(
                propertyName:           nameof(DefaultValue),
                returnType:             typeof(DateTime?),
                declaringType:          typeof(DateFieldCell),
                defaultBindingMode:     BindingMode.OneWay);

        readonly ExtendedDatePicker datePicker;

        public DateTime? Value
        {
            get => (DateTime?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public DateTime? DefaultValue
        {
            get => (DateTime?)GetValue(DefaultValueProperty);
            set => SetValue(DefaultValueProperty, value);
        }

        /// <summary>
        /// Must run before base.Content, so the content frame already holds the picker when its
        /// visibility binding is set.
        /// </summary>
        public override View Content
        {
            get
            {
                contentFrame.Content = datePicker;

                return base.Content;
            }
        }

        public DateFieldCell()
        {
            datePicker = new ExtendedDatePicker {
                PlaceholderTextColor = Color.Gray.MultiplyAlpha(0.35)
            };

            datePicker.PropertyChanged += (sender, e) => {
                // Only NullableDate changes flow back to Value; other picker property changes are
                // ignored.
                if(e.PropertyName == nameof(datePicker.NullableDate))
                    Value = datePicker.NullableDate;
            };

            datePicker.Unfocused += (sender, e) => {
                SetLastEdited();
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Resyncs the picker with whatever Value and DefaultValue hold after the binding
            // context is swapped.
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

            if(propertyName == "IsEnabled")
                SetDefaultValue();
        }

        void SetValue()
        {
            datePicker.NullableDate = Value;
        }

        void SetDefaultValue()
        {
            // A disabled cell passes null, so no default date is offered; re-enabling restores
            // DefaultValue.
            datePicker.DefaultDate = IsEnabled
                ? DefaultValue
                : null;
        }

        protected override void UpdateIsEnabled()
        {
            base.UpdateIsEnabled();
            datePicker.IsEnabled = IsEnabled;
        }
    }
}
