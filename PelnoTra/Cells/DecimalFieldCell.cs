/*
 * Puts a DecimalEntry into the labelled cell layout and mirrors four bindable properties onto it:
 * the nullable Value and DefaultValue, an optional MaxDecimalPlaces and the DisplayCommas flag.
 * Each is pushed to the entry when it changes, and all four are pushed again when the binding
 * context changes. The entry's own Value changes are written back to the cell's Value, and the
 * two-way default mode of ValueProperty carries them to the bound source. Losing focus calls
 * SetLastEdited, and the entry's enabled state follows the cell's.
 */
using Xamarin.Forms;
using PelnoTra.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PelnoTra.Cells
{
    public class DecimalFieldCell : BaseLabelCell
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(
                propertyName:           nameof(Value),
                returnType:             typeof(double?),
                declaringType:          typeof(DecimalFieldCell),
                defaultBindingMode:     BindingMode.TwoWay);

        public static readonly BindableProperty DefaultValueProperty =
            BindableProperty.Create(
                propertyName:           nameof(DefaultValue),
                returnType:             typeof(double?),
                declaringType:          typeof(DecimalFieldCell),
                defaultBindingMode:     BindingMode.OneWay);

        /// <summary>
        /// Nullable, so null is a valid setting and is passed through to the entry unchanged.
        /// </summary>
        public static readonly BindableProperty MaxDecimalPlacesProperty =
            BindableProperty.Create(
                propertyName:           nameof(MaxDecimalPlaces),
                returnType:             typeof(int?),
                declaringType:          typeof(DecimalFieldCell),
                defaultBindingMode:     BindingMode.OneWay);

        /// <summary>
        /// Defaults to false, matching the value the entry is created with, so both agree before
        /// anything is bound.
        /// </summary>
        public static readonly BindableProperty DisplayCommasProperty =
            BindableProperty.Create(
                propertyName:           nameof(DisplayCommas),
                returnType:             typeof(bool),
                declaringType:          typeof(DecimalFieldCell),
                defaultBindingMode:     BindingMode.OneWay,
                defaultValue:           false);

        readonly DecimalEntry _entry;

        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double? DefaultValue
        {
            get => (double?)GetValue(DefaultValueProperty);
            set => SetValue(DefaultValueProperty, value);
        }

        public int? MaxDecimalPlaces
        {
            get => (int?)GetValue(MaxDecimalPlacesProperty);
            set => SetValue(MaxDecimalPlacesProperty, value);
        }

        public bool DisplayCommas
        {
            get => (bool)GetValue(DisplayCommasProperty);
            set => SetValue(DisplayCommasProperty, value);
        }

        /// <summary>
        /// The entry must be in contentFrame before base.Content runs, because the frame's
        /// visibility binding is set up there.
        /// </summary>
        public override View Content
        {
            get
            {
                contentFrame.Content = _entry;

                return base.Content;
            }
        }

        public DecimalFieldCell()
        {
            // Value starts null, and the default value is drawn in gray with its alpha scaled by
            // 0.35.
            _entry = new DecimalEntry {
                Value = null,
                DisplayCommas = false,
                DefaultValueColor = Color.Gray.MultiplyAlpha(0.35)
            };

            _entry.PropertyChanged += (sender, e) => {
                // Compared by string name; only the entry's Value property is copied back to the
                // cell.
                if(e.PropertyName == "Value")
                    Value = _entry.Value;
            };
            _entry.Unfocused += (sender, e) => {
                SetLastEdited();
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Pushes every mirrored property, since a new binding context may have changed any of
            // them.
            SetValue();
            SetDefaultValue();
            SetMaxDecimalPlaces();
            SetDisplayCommas();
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

            if(propertyName == "MaxDecimalPlaces")
                SetMaxDecimalPlaces();

            if(propertyName == "DisplayCommas")
                SetDisplayCommas();
        }
        
        void SetValue()
        {
            _entry.Value = Value;
        }

        void SetDefaultValue()
        {
            _entry.DefaultValue = DefaultValue;
        }

        void SetMaxDecimalPlaces()
        {
            _entry.MaxDecimalPlaces = MaxDecimalPlaces;
        }

        void SetDisplayCommas()
        {
            _entry.DisplayCommas = DisplayCommas;
        }

        protected override void UpdateIsEnabled()
        {
            base.UpdateIsEnabled();
            // Keeps the entry's IsEnabled in step with the cell's after the base update.
            _entry.IsEnabled = IsEnabled;
        }
    }
}
