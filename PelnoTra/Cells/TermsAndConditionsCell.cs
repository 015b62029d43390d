using Xamarin.Forms;
using PelnoTra.Controls;
using System.Runtime.CompilerServices;

namespace PelnoTra.Cells
{
    /// <summary>
    /// Terms text with an "I agree" toggle; the two-way Value is whether the user agreed.
    /// </summary>
    public class TermsAndConditionsCell : BaseLabelCell
    {
        /// <summary>
        /// Starts false, so a fresh cell shows the button unticked until a binding supplies true.
        /// </summary>
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(
                propertyName:           nameof(Value),
                returnType:             typeof(bool),
                declaringType:          typeof(TermsAndConditionsCell),
                defaultBindingMode:     BindingMode.TwoWay,
                defaultValue:           false);

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(
                propertyName:           nameof(Text),
                returnType:             typeof(string),
                declaringType:          typeof(TermsAndConditionsCell),
                defaultBindingMode:     BindingMode.OneWay);

        readonly Label _textLabel;
        readonly StatefulButton _agreeButton;
        readonly StackLayout _layout;

        public bool Value
        {
            get => (bool)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Each read puts _layout into contentFrame before returning base.Content, so the frame
        /// holds the layout whenever the content is fetched.
        /// </summary>
        public override View Content
        {
            get
            {
                contentFrame.Content = _layout;

                return base.Content;
            }
        }

        public TermsAndConditionsCell()
        {
            _textLabel = new Label {
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = 14
            };

            _agreeButton = new StatefulButton {
                Text = "I agree",
                SecondaryColor = Color.White,
                HorizontalOptions = LayoutOptions.Start
            };
            // Looked up as a dynamic resource, so the colour follows later changes to the
            // PositiveGreen entry.
            _agreeButton.SetDynamicResource(StatefulButton.PrimaryColorProperty, "PositiveGreen");
            _agreeButton.TrueImage = Device.RuntimePlatform == Device.iOS
                ? "ic_check.png"
                : "ic_check_black_24dp.png";

            _agreeButton.PropertyChanged += (sender, e) => {
                // Value raises no change for an equal value, so the round trip stops here.
                if(e.PropertyName == nameof(StatefulButton.State) && Value != _agreeButton.State)
                {
                    // Only a real difference reaches here. When SetValue sets State to match
                    // Value, the guard fails, so SetLastEdited is not called for changes that come
                    // from the binding.
                    Value = _agreeButton.State;
                    SetLastEdited();
                }
            };

            _layout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                Children = { _textLabel, _agreeButton }
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            SetValue();
            SetText();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Matched by literal names, so these strings must change if the properties are
            // renamed.
            if(propertyName == "Value")
                SetValue();

            if(propertyName == "Text")
                SetText();
        }

        /// <summary>
        /// Parameterless helper beside BindableObject.SetValue(property, value), which the property
        /// setters above use.
        /// </summary>
        void SetValue()
        {
            _agreeButton.State = Value;
        }

        void SetText()
        {
            _textLabel.Text = Text;
        }

        /// <summary>
        /// Keeps the toggle's enabled state in step with the cell's.
        /// </summary>
        protected override void UpdateIsEnabled()
        {
            base.UpdateIsEnabled();
            _agreeButton.IsEnabled = IsEnabled;
        }
    }
}
