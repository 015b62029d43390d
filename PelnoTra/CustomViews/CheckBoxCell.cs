/*
 * A list row that pairs a wrapping label with a toggle button in a two-column grid, exposing a
 * boolean On and a string Text as bindable properties. Text goes one way into the label through
 * SetText. On is kept in step with the button's State in both directions. Both setters are applied
 * once in the constructor and again whenever the binding context changes, so a reused cell shows
 * the values of its new item.
 */
using PelnoTra.Controls;
using Xamarin.Forms;

namespace PelnoTra.CustomViews
{
    public class CheckBoxCell : ContentView
    {
        /// <summary>
        /// On defaults to TwoWay, so a binding with no explicit mode writes button toggles back to
        /// its source. The SetOn to button to On round trip ends because propertyChanged fires only
        /// when the stored value actually differs.
        /// </summary>
        public static readonly BindableProperty OnProperty = BindableProperty.Create("On", typeof(bool), typeof(CheckBoxCell), false, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((CheckBoxCell)bindable).SetOn());
        public bool On
        {
            get { return (bool)GetValue(OnProperty); }
            set
            {
                SetValue(OnProperty, value);

            }
        }

        /// <summary>
        /// Text is OneWay and the label never writes back, so no loop is possible here.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(CheckBoxCell), null, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => ((CheckBoxCell)bindable).SetText());
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);                
            }
        }

        private readonly Grid layoutGrid;
        private readonly Label label;
        private readonly StatefulButton button;

        public CheckBoxCell()
        {
            label = new Label() { Margin = new Thickness(16, 8, 8, 8), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.WordWrap };
            // The fixed green is only the starting colour; the dynamic resource on the next line
            // replaces it whenever "PositiveGreen" is present in the resources.
            button = new StatefulButton() { HorizontalOptions = LayoutOptions.FillAndExpand, PrimaryColor = Color.Green, SecondaryColor = Color.White };
            button.SetDynamicResource(StatefulButton.PrimaryColorProperty, "PositiveGreen");
            // Every platform other than iOS gets the second image name.
            if (Device.RuntimePlatform == Device.iOS)
            {
                button.TrueImage = "ic_check.png";
            }
            else
            {
                button.TrueImage = "ic_check_black_24dp.png";
            }
            // The button writes to On only through this handler. On reaches the button through
            // SetOn, at construction, on a binding context change and whenever On changes.
            button.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(button.State))
                {
                    On = button.State;
                }
            };

            layoutGrid = new Grid() { HorizontalOptions = LayoutOptions.FillAndExpand, ColumnSpacing = 0 };
            layoutGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            // The label takes all width left after the fixed 100-unit button column, so long text
            // wraps instead of pushing the button out.
            layoutGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(100, GridUnitType.Absolute) });
            layoutGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            layoutGrid.Children.Add(label, 0, 0);
            layoutGrid.Children.Add(button, 1, 0);

            // Pushes the defaults (false and null) into the controls before any binding exists.
            SetOn();            
            SetText();

            Content = layoutGrid;
        }
        
        private void SetOn()
        {
            button.State = On;
        }

        private void SetText()
        {
            label.Text = Text;
        }

        /// <summary>
        /// Both values are copied again after a new context arrives, because property changes that
        /// happened before this point may not have reached the controls.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            SetOn();
            SetText();
        }
    }
}
