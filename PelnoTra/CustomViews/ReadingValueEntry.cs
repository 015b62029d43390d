/*
 * Lays out a prompt label, a DecimalEntry and a suffix label in one horizontal row, and links the
 * entry's Value to this view's Value. Changes to this view's properties arrive in
 * OnPropertyChanged and are passed to the matching child: the prompt and suffix set label text and
 * visibility, Value goes into the entry, and IsEnabled reaches the entry only. The entry's own
 * Value changes come back through its PropertyChanged handler.
 */
using System.Runtime.CompilerServices;
using PelnoTra.Controls;
using Xamarin.Forms;

namespace PelnoTra.CustomViews
{
    /// <summary>
    /// One reading row: the prompt, a decimal entry and the unit after it ("Odometer [ 12.5 ] km").
    /// Value is two-way and follows the entry in both directions.
    /// </summary>
    public class ReadingValueEntry : ContentView
    {
        public static readonly BindableProperty PromptProperty = BindableProperty.Create(nameof(Prompt), typeof(string), typeof(ReadingValueEntry), null, BindingMode.OneWay);
        public string Prompt
        {
            get => (string)GetValue(PromptProperty);
            set => SetValue(PromptProperty, value);
        }

        /// <summary>
        /// Two-way by default, so edits in the entry reach the bound source. Null stands for an
        /// empty entry.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double?), typeof(ReadingValueEntry), null, BindingMode.TwoWay);
        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public static readonly BindableProperty SuffixProperty = BindableProperty.Create(nameof(Suffix), typeof(string), typeof(ReadingValueEntry), null, BindingMode.OneWay);
        public string Suffix
        {
            get => (string)GetValue(SuffixProperty);
            set => SetValue(SuffixProperty, value);
        }

        private readonly Label promptLabel;
        private readonly DecimalEntry valueEntry;
        private readonly Label suffixLabel;

        public ReadingValueEntry()
        {
            promptLabel = new Label { VerticalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.WordWrap };
            // The entry takes all the width the two labels leave.
            valueEntry = new DecimalEntry { HorizontalOptions = LayoutOptions.FillAndExpand };
            suffixLabel = new Label { VerticalTextAlignment = TextAlignment.Center };

            // Value raises no change for an equal value, so the round trip through SetValue ends
            // there.
            valueEntry.PropertyChanged += (sender, e) =>
            {
                // Only Value changes of the entry are passed on; other entry properties such as
                // Text are ignored here.
                if (e.PropertyName == nameof(DecimalEntry.Value))
                    Value = valueEntry.Value;
            };

            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { promptLabel, valueEntry, suffixLabel }
            };

            // Value is not set here: its default null raises no change, and the entry keeps its
            // own starting value.
            SetPrompt();
            SetSuffix();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(Prompt))
                SetPrompt();
            if (propertyName == nameof(Value))
                SetValue();
            if (propertyName == nameof(Suffix))
                SetSuffix();
            // Only the entry is disabled; the labels keep their look.
            if (propertyName == nameof(IsEnabled))
                valueEntry.IsEnabled = IsEnabled;
        }

        void SetPrompt()
        {
            promptLabel.Text = Prompt;
            // An empty prompt is hidden, so the entry then starts at the row's left edge.
            promptLabel.IsVisible = !string.IsNullOrEmpty(Prompt);
        }

        void SetValue()
        {
            // This parameterless method is not the BindableObject.SetValue(property, value) call
            // used by the Value setter; it only writes into the entry.
            valueEntry.Value = Value;
        }

        void SetSuffix()
        {
            suffixLabel.Text = Suffix;
            // An empty unit is hidden, so the entry can reach the right edge.
            suffixLabel.IsVisible = !string.IsNullOrEmpty(Suffix);
        }
    }
}
