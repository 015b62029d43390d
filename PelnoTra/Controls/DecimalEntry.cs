/*
 * Keeps a nullable double Value, two-way bindable, in step with the text of a numeric Entry. While
 * the field is focused, each keystroke goes through EditText, which parses the new text and then
 * either updates Value or puts back the previous text. A change to Value comes back through
 * OnPropertyChanged to SetIfDiffText, which rewrites the text only when it no longer parses to
 * that number. SetText formats Value through FormatHelper on the main thread: without grouping
 * while focused, and with DisplayCommas otherwise. DefaultValue is shown as the placeholder while
 * the control is enabled, and it becomes the Value when the user focuses an empty field.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using Xamarin.Forms;
using PelnoTra.Helpers;

namespace PelnoTra.Controls
{
    public partial class DecimalEntry : Entry
    {
        /// <summary>
        /// Two-way by default, so numbers the user types flow back to the bound source.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            propertyName: "Value",
            returnType: typeof(double?),
            declaringType: typeof(DecimalEntry),
            defaultValue: default(double?),
            defaultBindingMode: BindingMode.TwoWay);

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly BindableProperty DefaultValueProperty = BindableProperty.Create(
            propertyName: "DefaultValue",
            returnType: typeof(double?),
            declaringType: typeof(DecimalEntry),
            defaultValue: default(double?),
            defaultBindingMode: BindingMode.OneWay);

        public double? DefaultValue
        {
            get { return (double?)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        public static readonly BindableProperty DefaultValueColorProperty = BindableProperty.Create(
            propertyName: "DefaultValueColor",
            returnType: typeof(Color),
            declaringType: typeof(DecimalEntry),
            defaultValue: default(Color),
            defaultBindingMode: BindingMode.OneWay);

        public Color DefaultValueColor
        {
            get { return (Color)GetValue(DefaultValueColorProperty); }
            set { SetValue(DefaultValueColorProperty, value); }
        }

        public static readonly BindableProperty MaxDecimalPlacesProperty = BindableProperty.Create(
            propertyName: "MaxDecimalPlaces",
            returnType: typeof(int?),
            declaringType: typeof(DecimalEntry),
            defaultValue: default(double?),
            defaultBindingMode: BindingMode.OneWay);

        public int? MaxDecimalPlaces
        {
            get { return (int?)GetValue(MaxDecimalPlacesProperty); }
            set { SetValue(MaxDecimalPlacesProperty, value); }
        }


        public static readonly BindableProperty DisplayCommasProperty = BindableProperty.Create(
            propertyName: "DisplayCommas",
            returnType: typeof(bool),
            declaringType: typeof(DecimalEntry),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay);

        public bool DisplayCommas
        {
            get { return (bool)GetValue(DisplayCommasProperty); }
            set { SetValue(DisplayCommasProperty, value); }
        }

        public DecimalEntry()
        {
            Keyboard = Keyboard.Numeric;
            TextChanged += EditText;
            SetText();
            SetDefaultValue();
            SetDefaultValueColorProperty();
        }

        protected override void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Reformats on focus and on blur: focusing removes grouping so the user edits a plain
            // number, and blurring applies DisplayCommas again.
            if (propertyName == "IsFocused")
            {
                SetText();
            }
            if (propertyName == nameof(DisplayCommas))
            {
                // While focused the plain editing text is left alone, and only the placeholder
                // picks up the new grouping.
                if (!IsFocused)
                {
                    SetText();
                }
                SetDefaultValue();
            }
            if (propertyName == nameof(Value))
            {
                // SetIfDiffText keeps text that is still being typed: typing "3." sets Value to 3,
                // and "3." still parses to 3, so it is not reformatted to "3" under the user's
                // cursor.
                SetIfDiffText();
                OnValueChanged();
            }

            if (propertyName == nameof(DefaultValue))
            {
                SetDefaultValue();
            }

            // A disabled control shows no placeholder, so the default is re-evaluated whenever the
            // enabled state changes.
            if (propertyName == nameof(IsEnabled))
            {
                SetDefaultValue();
            }

            if (propertyName == nameof(DefaultValueColor))
            {
                SetDefaultValueColorProperty();
            }

            // Setting Value here re-enters this method through the Value branch, which then writes
            // the default into the text.
            if (propertyName == "IsFocused" && IsFocused)
            {
                if (!Value.HasValue)
                {
                    if (DefaultValue.HasValue)
                    {
                        Value = DefaultValue;
                    }
                }
            }
        }

        /// <summary>
        /// A new binding context can bring new Value, DefaultValue and colour values, so the text,
        /// placeholder and placeholder colour are all re-applied.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            SetText();
            SetDefaultValue();
            SetDefaultValueColorProperty();
        }

        /// <summary>
        ///  Use This to parse: works like regular double.TryParse() but accepts beginning '.' and ending '.'
        /// </summary>
        public static bool ExtendedDoubleTryParse(string text, out double? doubleVal)
        {
            // Empty or null text is a valid entry that stands for no value.
            if (string.IsNullOrEmpty(text))
            {
                doubleVal = null;
                return true;
            }

            // The pattern allows an optional leading negative sign, digits, an optional decimal
            // separator and more digits, all from the current culture. So "-", ".", "5." and ".5"
            // pass, while "1.2.3" or "1e5" fail.
            Match match = Regex.Match(text,
                "^" + Regex.Escape(CultureInfo.CurrentCulture.NumberFormat.NegativeSign)
                    + "?"
                    + "[0-9]*"
                    + Regex.Escape(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
                    + "?"
                    + "[0-9]*$");
            if (!match.Success)
            {
                doubleVal = null;
                return false;
            }

            double d;
            // Text like "." or "-" matches the pattern but does not parse, so it is reported as
            // valid with a null value, and that partial input stays in the field while typing.
            if (!double.TryParse(text, out d))
            {
                doubleVal = null;
                return true;
            }
            else
            {
                doubleVal = d;
                return true;
            }
        }

        private void SetIfDiffText()
        {
            // For text that does not parse, the field is rewritten only when Value holds a number;
            // a null Value leaves the text as it is.
            if (!ExtendedDoubleTryParse(Text, out var val))
            {
                if (Value != null)
                    SetText();
                return;
            }

            // Equals compares the boxed numbers, so text "3.0" against a Value of 3 counts as
            // equal and the text is kept.
            if (!Equals(val, Value))
            {
                SetText();
            }
        }

        private void SetDefaultValue()
        {
            if (IsEnabled)
            {
                Placeholder = FormatHelper.FormatDouble(DefaultValue, MaxDecimalPlaces, DisplayCommas);
            }
            else
            {
                Placeholder = null;
            }
        }

        private void SetDefaultValueColorProperty()
        {
            PlaceholderColor = DefaultValueColor;
        }

        public virtual void EditText(object sender, TextChangedEventArgs args)
        {
            // Changes made while unfocused are ignored, and these include the formatted writes
            // from SetText, so those writes do not loop back into Value.
            if (!IsFocused)
                return;

            Entry entry = sender as Entry;
            string text = args.NewTextValue;

            if (string.IsNullOrEmpty(text))
            {
                Value = null;
                return;
            }
            // only allow one decimal point
            bool isValid = ExtendedDoubleTryParse(Text, out var val);

            int valuesAfterDecimalCount = 0;
            string symbol = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            // Counts every character after the first separator. For example, with MaxDecimalPlaces
            // 2 the text "1.234" gives 3, which is more than 2, so the edit is rejected.
            var decimalPoint = text.IndexOf(symbol, StringComparison.Ordinal);
            if (decimalPoint > -1)
            {
                valuesAfterDecimalCount = text.Substring(decimalPoint + 1).Length;
            }
            bool exceedMaxDecimals = MaxDecimalPlaces != null &&
                                     valuesAfterDecimalCount > MaxDecimalPlaces.GetValueOrDefault();

            if (isValid && !exceedMaxDecimals)
            {
                Value = val;
            }
            else
            {
                // Restoring the old text raises TextChanged again, and the old text is then
                // checked once more on that call.
                if (entry.Text != args.OldTextValue)
                {
                    entry.Text = args.OldTextValue;
                }
            }
        }

        private void SetText()
        {
            // The queued action reads IsFocused and Value when it runs, not when SetText is
            // called, so it formats the latest state.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (IsFocused)
                {
                    // removes commas and excess decimal points
                    Text = FormatHelper.FormatDouble(Value, MaxDecimalPlaces, false);
                }
                else
                {
                    Text = FormatHelper.FormatDouble(Value, MaxDecimalPlaces, DisplayCommas);
                }
            });
        }
    }
}
