/*
 * Hosts an ExtendedEntry in the base cell's frame. It passes the entry Value as text, DefaultValue
 * as grey default text shown while enabled, and MaxLength as a character limit. Typing travels
 * from TextChanged into Value. A bound Value returns through OnPropertyChanged and SetValue, which
 * writes only when the text differs. SetLastEdited is called when the entry loses focus.
 */
using Xamarin.Forms;
using PelnoTra.Controls;
using System.Runtime.CompilerServices;

namespace PelnoTra.Cells
{
    /// <summary>
    /// Single-line text row whose two-way Value mirrors the ExtendedEntry's Text in both
    /// directions; MaxLength caps the entry.
    /// </summary>
    public class TextFieldCell : BaseLabelCell
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(
                propertyName:           nameof(Value),
                returnType:             typeof(string),
                declaringType:          typeof(TextFieldCell),
                defaultBindingMode:     BindingMode.TwoWay);

        public static readonly BindableProperty DefaultValueProperty =
            BindableProperty.Create(
                propertyName:           nameof(DefaultValue),
                returnType:             typeof(string),
                declaringType:          typeof(TextFieldCell),
                defaultBindingMode:     BindingMode.OneWay);

        /// <summary>
        /// Null (or a value below 1) leaves the entry without a limit.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty =
            BindableProperty.Create(
                propertyName:           nameof(MaxLength),
                returnType:             typeof(int?),
                declaringType:          typeof(TextFieldCell),
                defaultBindingMode:     BindingMode.OneWay);

        readonly ExtendedEntry _entry;

        public string Value
        {
            get => (string)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public string DefaultValue
        {
            get => (string)GetValue(DefaultValueProperty);
            set => SetValue(DefaultValueProperty, value);
        }

        public int? MaxLength
        {
            get => (int?)GetValue(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }

        /// <summary>
        /// Every read installs the entry in contentFrame and then returns base.Content.
        /// </summary>
        public override View Content
        {
            get
            {
                contentFrame.Content = _entry;

                return base.Content;
            }
        }

        public TextFieldCell()
        {
            _entry = new ExtendedEntry {
                DefaultValueColor = Color.Gray.MultiplyAlpha(0.35)
            };

            _entry.TextChanged += (sender, e) => {
                // Value raises no change for an equal value, so the round trip stops here.
                Value = e.NewTextValue;
            };
            _entry.Unfocused += (sender, e) => {
                SetLastEdited();
            };
        }

        /// <summary>
        /// After the base applies the new context, the entry receives the current text, default
        /// text and limit.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            SetValue();
            SetDefaultValue();
            SetMaxLength();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if(propertyName == "Value")
                SetValue();

            // The default text depends on IsEnabled, so a change to either one recomputes it.
            if(propertyName == "DefaultValue" || propertyName == "IsEnabled")
                SetDefaultValue();

            if(propertyName == "MaxLength")
                SetMaxLength();
        }

        void SetValue()
        {
            // Skipping equal text keeps the entry from being rewritten with what it already holds.
            // Typed text arrives as Value, comes back here and matches, so no second assignment or
            // TextChanged follows.
            if(_entry.Text != Value)
                _entry.Text = Value;
        }

        /// <summary>
        /// A disabled cell shows no default text.
        /// </summary>
        void SetDefaultValue()
        {
            _entry.DefaultValue = IsEnabled
                ? DefaultValue
                : null;
        }

        void SetMaxLength()
        {
            // Anything not positive maps to int.MaxValue: MaxLength 10 gives 10, while null, 0 or
            // -5 give int.MaxValue.
            _entry.MaxLength = MaxLength.HasValue && MaxLength.Value > 0
                ? MaxLength.Value
                : int.MaxValue;
        }

        /// <summary>
        /// Mirrors the cell's IsEnabled onto the entry after the base cell's own handling, so a
        /// disabled row also stops input in the entry.
        /// </summary>
        protected override void UpdateIsEnabled()
        {
            base.UpdateIsEnabled();
            _entry.IsEnabled = IsEnabled;
        }
    }
}
