/*
 * Hosts an ExtendedEditor in the base cell's frame and keeps it in step with the cell. Value is
 * the editor's text, DefaultValue is the grey default text, LineCount is the height in lines, and
 * the cell's enabled state is passed on too. Typing flows from the editor's TextChanged into
 * Value. A Value set from a binding flows back through OnPropertyChanged and SetValue, which skips
 * the write when the text already matches. SetLastEdited runs when the editor loses focus rather
 * than on each keystroke.
 */
using Xamarin.Forms;
using PelnoTra.Controls;
using System.Runtime.CompilerServices;

namespace PelnoTra.Cells
{
    /// <summary>
    /// Multi-line text row whose two-way Value mirrors the ExtendedEditor's Text in both
    /// directions.
    /// </summary>
    public class TextAreaCell : BaseLabelCell
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(
                propertyName:           nameof(Value),
                returnType:             typeof(string),
                declaringType:          typeof(TextAreaCell),
                defaultBindingMode:     BindingMode.TwoWay);

        public static readonly BindableProperty DefaultValueProperty =
            BindableProperty.Create(
                propertyName:           nameof(DefaultValue),
                returnType:             typeof(string),
                declaringType:          typeof(TextAreaCell),
                defaultBindingMode:     BindingMode.OneWay);

        public static readonly BindableProperty LineCountProperty =
            BindableProperty.Create(
                propertyName:           nameof(LineCount),
                returnType:             typeof(int?),
                declaringType:          typeof(TextAreaCell),
                defaultBindingMode:     BindingMode.OneWay);

        readonly ExtendedEditor _editor;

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

        public int? LineCount
        {
            get => (int?)GetValue(LineCountProperty);
            set => SetValue(LineCountProperty, value);
        }

        /// <summary>
        /// Each read places the editor in contentFrame before returning base.Content.
        /// </summary>
        public override View Content
        {
            get
            {
                contentFrame.Content = _editor;

                return base.Content;
            }
        }

        public TextAreaCell()
        {
            _editor = new ExtendedEditor {
                DefaultValueColor = Color.Gray.MultiplyAlpha(0.35)
            };

            _editor.TextChanged += (sender, e) => {
                // Value raises no change for an equal value, so the round trip stops here.
                Value = e.NewTextValue;
            };
            _editor.Unfocused += (sender, e) => {
                SetLastEdited();
            };
        }

        /// <summary>
        /// Pushes all three current values into the editor after the base has applied the new
        /// binding context.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            SetValue();
            SetDefaultValue();
            SetLineCount();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if(propertyName == "Value")
                SetValue();

            // IsEnabled is watched here because the default text depends on it, while
            // UpdateIsEnabled only covers the editor's own enabled flag.
            if(propertyName == "DefaultValue" || propertyName == "IsEnabled")
                SetDefaultValue();

            if(propertyName == "LineCount")
                SetLineCount();
        }

        void SetValue()
        {
            // Comparing first avoids rewriting the editor with its own text. Trace: typing "ab"
            // fires TextChanged with "ab", and Value becomes "ab". OnPropertyChanged then calls
            // this method, and since the editor already reads "ab", nothing is assigned.
            if(_editor.Text != Value)
                _editor.Text = Value;
        }

        /// <summary>
        /// A disabled cell shows no default text.
        /// </summary>
        void SetDefaultValue()
        {
            _editor.DefaultValue = IsEnabled
                ? DefaultValue
                : null;
        }

        /// <summary>
        /// A null count keeps the editor's own default of 4 lines.
        /// </summary>
        void SetLineCount()
        {
            // A value such as 6 is copied over. ClearValue, rather than assigning null, lets the
            // editor fall back to its own property default.
            if(LineCount.HasValue)
                _editor.LineCount = LineCount;
            else
                _editor.ClearValue(ExtendedEditor.LineCountProperty);
        }

        /// <summary>
        /// Keeps the editor's enabled state in step with the cell's.
        /// </summary>
        protected override void UpdateIsEnabled()
        {
            base.UpdateIsEnabled();
            _editor.IsEnabled = IsEnabled;
        }
    }
}
