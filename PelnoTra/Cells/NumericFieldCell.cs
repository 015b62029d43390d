/*
 * Puts a DecimalEntry limited to zero decimal places in the base cell's frame and keeps its value
 * in step with the nullable int Value. Entry changes flow up through the entry's PropertyChanged
 * handler, which range-checks and rounds before writing Value. Changes to the cell's bindable
 * properties, and each new binding context, flow down through the Set helpers, which copy Value,
 * DefaultValue, MaxLength and DisplayCommas onto the entry. The equality check in SetValue ends
 * each round trip, and leaving the entry stamps the last edit.
 */
using System;
using Xamarin.Forms;
using PelnoTra.Controls;
using System.Runtime.CompilerServices;

namespace PelnoTra.Cells
{
    /// <summary>
    /// Whole-number row: a DecimalEntry held to no decimal places, whose Value is mirrored into the
    /// two-way int Value in both directions.
    /// </summary>
    public class NumericFieldCell : BaseLabelCell
    {
        /// <summary>
        /// Two-way, with no default given, so it starts null; the entry's handler writes it, and
        /// each change is pushed back to the entry through SetValue.
        /// </summary>
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(
                propertyName:           nameof(Value),
                returnType:             typeof(int?),
                declaringType:          typeof(NumericFieldCell),
                defaultBindingMode:     BindingMode.TwoWay);

        /// <summary>
        /// Handed to the entry's DefaultValue on each binding-context change and whenever
        /// DefaultValue or IsEnabled changes; the constructor gives the entry a faded gray for
        /// showing it.
        /// </summary>
        public static readonly BindableProperty DefaultValueProperty =
            BindableProperty.Create(
                propertyName:           nameof(DefaultValue),
                returnType:             typeof(int?),
                declaringType:          typeof(NumericFieldCell),
                defaultBindingMode:     BindingMode.OneWay);

        /// <summary>
        /// Null (or a value below 1) leaves the entry without a limit.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty =
            BindableProperty.Create(
                propertyName:           nameof(MaxLength),
                returnType:             typeof(int?),
                declaringType:          typeof(NumericFieldCell),
                defaultBindingMode:     BindingMode.OneWay);

        /// <summary>
        /// Off unless set; SetDisplayCommas copies it to the entry, replacing the false the
        /// constructor gives the entry.
        /// </summary>
        public static readonly BindableProperty DisplayCommasProperty =
            BindableProperty.Create(
                propertyName:           nameof(DisplayCommas),
                returnType:             typeof(bool),
                declaringType:          typeof(NumericFieldCell),
                defaultBindingMode:     BindingMode.OneWay,
                defaultValue:           false);

        readonly DecimalEntry _entry;

        public int? Value
        {
            get => (int?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public int? DefaultValue
        {
            get => (int?)GetValue(DefaultValueProperty);
            set => SetValue(DefaultValueProperty, value);
        }

        public int? MaxLength
        {
            get => (int?)GetValue(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }

        public bool DisplayCommas
        {
            get => (bool)GetValue(DisplayCommasProperty);
            set => SetValue(DisplayCommasProperty, value);
        }

        public override View Content
        {
            get
            {
                // Each read of Content places the entry in the base cell's frame before returning
                // the base content.
                contentFrame.Content = _entry;

                return base.Content;
            }
        }

        public NumericFieldCell()
        {
            _entry = new DecimalEntry {
                Value = null,
                MaxDecimalPlaces = 0,
                DisplayCommas = false,
                DefaultValueColor = Color.Gray.MultiplyAlpha(0.35)
            };

            _entry.PropertyChanged += (sender, e) => {
                // A number too large for an int is not taken.
                if(e.PropertyName == "Value")
                {
                    // Null clears Value. A non-null entry value is rounded to an int only if its
                    // magnitude is at most int.MaxValue: 12 becomes 12, while 3000000000 leaves
                    // Value as it was.
                    if(_entry.Value == null)
                        Value = null;
                    else if(Math.Abs(_entry.Value.Value) <= int.MaxValue)
                        Value = (int)Math.Round(_entry.Value.Value);
                }
            };
            _entry.Unfocused += (sender, e) => {
                // Runs on every loss of focus, whether or not the value changed.
                SetLastEdited();
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A new context can carry new values for all four properties, so each one is copied to
            // the entry again.
            SetValue();
            SetDefaultValue();
            SetMaxLength();
            SetDisplayCommas();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if(propertyName == "Value")
                SetValue();

            if(propertyName == "DefaultValue" || propertyName == "IsEnabled")
                SetDefaultValue();

            if(propertyName == "MaxLength")
                SetMaxLength();

            if(propertyName == "DisplayCommas")
                SetDisplayCommas();
        }

        void SetValue()
        {
            // Writing only on a difference ends the loop: an entry edit to 12 sets Value to 12,
            // OnPropertyChanged calls back here, and the equal values leave the entry untouched.
            if(_entry.Value != Value)
                _entry.Value = Value;
        }

        void SetDefaultValue()
        {
            _entry.DefaultValue = DefaultValue;
        }

        void SetMaxLength()
        {
            // The entry is given int.MaxValue when there is no limit; for example MaxLength 8
            // passes 8, while 0 or -3 pass int.MaxValue.
            _entry.MaxLength = MaxLength.HasValue && MaxLength.Value > 0
                ? MaxLength.Value
                : int.MaxValue;
        }

        void SetDisplayCommas()
        {
            _entry.DisplayCommas = DisplayCommas;
        }

        protected override void UpdateIsEnabled()
        {
            base.UpdateIsEnabled();
            // Runs after the base update so the entry follows the cell's current IsEnabled.
            _entry.IsEnabled = IsEnabled;
        }
    }
}
