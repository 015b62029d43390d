/*
 * The constructor builds three StatefulButtons through CreateButton, each tied to an answer code.
 * A tap flips one button's State, and the button's handler turns that into a new Value. SetValue
 * then rewrites all three States from Value, under the updatingButtons guard, so that only the
 * matching button stays lit. Bound changes to Value, DefaultValue, ShowNA and the texts arrive
 * through OnPropertyChanged and go to SetValue, SetShowNA or SetTexts. SetDefaultValue runs after
 * every state refresh and every enabled change. The Content override puts the button row into
 * BaseLabelCell's contentFrame, and BaseCell places that content in its grid.
 */
using Xamarin.Forms;
using PelnoTra.Controls;
using System.Runtime.CompilerServices;

namespace PelnoTra.Cells
{
    /// <summary>
    /// Two-answer question: the affirmative button writes 1 and the negative one 0 into the
    /// two-way Value, and a third N/A button, shown when ShowNA is set, writes -1. Tapping the
    /// chosen answer again clears Value to null (unanswered). The answer named by DefaultValue is
    /// outlined while nothing is chosen.
    /// </summary>
    public class BaseBinaryQuestionCell : BaseLabelCell
    {
        /// <summary>
        /// Null means unanswered. The buttons write and light only 1, 0 and -1, so any other value
        /// leaves all three buttons off.
        /// </summary>
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(
                propertyName:           nameof(Value),
                returnType:             typeof(int?),
                declaringType:          typeof(BaseBinaryQuestionCell),
                defaultBindingMode:     BindingMode.TwoWay);

        /// <summary>
        /// This value is only shown as an outline and is never written into Value.
        /// </summary>
        public static readonly BindableProperty DefaultValueProperty =
            BindableProperty.Create(
                propertyName:           nameof(DefaultValue),
                returnType:             typeof(int?),
                declaringType:          typeof(BaseBinaryQuestionCell),
                defaultBindingMode:     BindingMode.OneWay);

        /// <summary>
        /// Hiding the N/A button does not clear a Value of -1; that button's State stays true while
        /// it is hidden.
        /// </summary>
        public static readonly BindableProperty ShowNAProperty =
            BindableProperty.Create(
                propertyName:           nameof(ShowNA),
                returnType:             typeof(bool),
                declaringType:          typeof(BaseBinaryQuestionCell),
                defaultBindingMode:     BindingMode.OneWay,
                defaultValue:           false);

        /// <summary>
        /// Derived constructors replace these defaults. A binding that sets the text later still
        /// goes through SetTexts.
        /// </summary>
        public static readonly BindableProperty TrueTextProperty =
            BindableProperty.Create(
                propertyName:           nameof(TrueText),
                returnType:             typeof(string),
                declaringType:          typeof(BaseBinaryQuestionCell),
                defaultBindingMode:     BindingMode.OneWay,
                defaultValue:           "Yes");

        public static readonly BindableProperty FalseTextProperty =
            BindableProperty.Create(
                propertyName:           nameof(FalseText),
                returnType:             typeof(string),
                declaringType:          typeof(BaseBinaryQuestionCell),
                defaultBindingMode:     BindingMode.OneWay,
                defaultValue:           "No");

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

        public bool ShowNA
        {
            get => (bool)GetValue(ShowNAProperty);
            set => SetValue(ShowNAProperty, value);
        }

        public string TrueText
        {
            get => (string)GetValue(TrueTextProperty);
            set => SetValue(TrueTextProperty, value);
        }

        public string FalseText
        {
            get => (string)GetValue(FalseTextProperty);
            set => SetValue(FalseTextProperty, value);
        }

        /// <summary>
        /// Affirmative is PositiveGreen and negative NegativeRed unless a derived cell swaps them.
        /// </summary>
        protected StatefulButton _affirmativeButton;
        protected StatefulButton _negativeButton;
        readonly StatefulButton _naButton;
        readonly StackLayout _buttonLayout;

        /// <summary>
        /// This flag is set while SetValue writes the three States, so the button handlers ignore
        /// those writes. Without it, turning the old button off would run its handler and could
        /// clear the Value just chosen.
        /// </summary>
        bool updatingButtons;

        /// <summary>
        /// Every read puts the button row into contentFrame and returns BaseLabelCell's Content,
        /// which BaseCell places in row 0 of its grid.
        /// </summary>
        public override View Content
        {
            get
            {
                contentFrame.Content = _buttonLayout;

                return base.Content;
            }
        }

        public BaseBinaryQuestionCell()
        {
            // The code passed to CreateButton is the value that button writes into Value and the
            // value SetValue compares against.
            _affirmativeButton = CreateButton(1);
            _affirmativeButton.SetDynamicResource(StatefulButton.PrimaryColorProperty, "PositiveGreen");

            _negativeButton = CreateButton(0);
            _negativeButton.SetDynamicResource(StatefulButton.PrimaryColorProperty, "NegativeRed");

            _naButton = CreateButton(-1);
            _naButton.PrimaryColor = Color.Gray;
            _naButton.Text = "N/A";
            _naButton.IsVisible = false;

            _buttonLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Children = { _affirmativeButton, _negativeButton, _naButton }
            };

            // At this point the texts are still the defaults. A derived constructor that sets
            // TrueText or FalseText afterwards reaches SetTexts through OnPropertyChanged.
            SetTexts();
        }

        StatefulButton CreateButton(int answer)
        {
            var button = new StatefulButton {
                SecondaryColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Example: Value is 1 and the user taps the negative button. Its State turns true, so
            // Value becomes 0, and SetValue turns the affirmative button off. Tapping the lit
            // negative button again turns its State false, and because Value is 0 it becomes null.
            button.PropertyChanged += (sender, e) => {
                if(e.PropertyName != nameof(StatefulButton.State) || updatingButtons)
                    return;

                // A button turning off clears Value only when Value holds that button's own
                // answer.
                if(button.State)
                    Value = answer;
                else if(Value == answer)
                    Value = null;

                // Keeps the buttons exclusive, and puts back a state Value did not take.
                SetValue();
                // Every user choice, clearing included, stamps the answer as edited.
                SetLastEdited();
            };

            return button;
        }

        /// <summary>
        /// A recycled cell gets a new context, so the states, N/A visibility and texts are all read
        /// again from it.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            SetValue();
            SetShowNA();
            SetTexts();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // This also runs for Value changes made by the button handler, so SetValue can run
            // twice for one tap. The second run writes the same states again.
            if(propertyName == "Value" || propertyName == "DefaultValue")
                SetValue();

            if(propertyName == "ShowNA")
                SetShowNA();

            if(propertyName == "TrueText" || propertyName == "FalseText")
                SetTexts();
        }

        /// <summary>
        /// Maps Value onto the buttons: the one matching 1, 0 or -1 is lit and the others are off,
        /// and null lights none.
        /// </summary>
        void SetValue()
        {
            updatingButtons = true;
            _affirmativeButton.State = Value == 1;
            _negativeButton.State = Value == 0;
            _naButton.State = Value == -1;
            updatingButtons = false;

            // The outline depends on Value being null, so it is refreshed after every change to
            // Value.
            SetDefaultValue();
        }

        /// <summary>
        /// Outlines the default answer while the question is unanswered and the cell is enabled.
        /// </summary>
        void SetDefaultValue()
        {
            // Example: Value is null, DefaultValue is 0 and the cell is enabled, so only the
            // negative button gets a grey border 1 wide. Once Value is set or the cell is
            // disabled, all three borders become transparent with width 0.
            var showDefault = IsEnabled && !Value.HasValue && DefaultValue.HasValue;
            SetBorder(_affirmativeButton, showDefault && DefaultValue == 1);
            SetBorder(_negativeButton, showDefault && DefaultValue == 0);
            SetBorder(_naButton, showDefault && DefaultValue == -1);
        }

        static void SetBorder(StatefulButton button, bool isDefault)
        {
            button.BorderColor = isDefault ? Color.Gray : Color.Transparent;
            button.BorderWidth = isDefault ? 1 : 0;
        }

        void SetShowNA()
        {
            _naButton.IsVisible = ShowNA;
        }

        /// <summary>
        /// The N/A text stays fixed and is never touched here.
        /// </summary>
        void SetTexts()
        {
            _affirmativeButton.Text = TrueText;
            _negativeButton.Text = FalseText;
        }

        /// <summary>
        /// Keeps the buttons' enabled state in step with the cell's.
        /// </summary>
        protected override void UpdateIsEnabled()
        {
            // The base update runs first so the comment, photo and menu controls follow the new
            // state. The outline is then recomputed because a disabled cell shows none.
            base.UpdateIsEnabled();
            _affirmativeButton.IsEnabled = IsEnabled;
            _negativeButton.IsEnabled = IsEnabled;
            _naButton.IsEnabled = IsEnabled;
            SetDefaultValue();
        }
    }
}
