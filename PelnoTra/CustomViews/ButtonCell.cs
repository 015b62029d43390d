/*
 * Builds a fixed row of views once in the constructor and keeps it in step with the bindable
 * properties. Every property change calls Update, which copies Text, DetailText, ButtonText and
 * IsRunning onto the child views, so no property needs its own handler. A click runs Command with
 * a null parameter. The button and the spinner share the right end of the row, and IsRunning
 * decides which one is visible.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace PelnoTra.CustomViews
{
    /// <summary>
    /// Row with Text and DetailText on the left and, on the right, a button that runs Command, or
    /// a spinner instead of the button while IsRunning.
    /// </summary>
    public class ButtonCell : ViewCell
    {
        /// <summary>
        /// The click handler calls both CanExecute and Execute with null, so commands used here
        /// must accept a null parameter.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ButtonCell), null);
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>
        /// While true, the button is hidden and the spinner shows and spins in its place.
        /// </summary>
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(ButtonCell), false);
        public bool IsRunning
        {
            get => (bool)GetValue(IsRunningProperty);
            set => SetValue(IsRunningProperty, value);
        }

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ButtonCell), null);
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public static readonly BindableProperty DetailTextProperty = BindableProperty.Create(nameof(DetailText), typeof(string), typeof(ButtonCell), null);
        public string DetailText
        {
            get => (string)GetValue(DetailTextProperty);
            set => SetValue(DetailTextProperty, value);
        }

        /// <summary>
        /// Copied to the inner button's Text on each Update.
        /// </summary>
        public static readonly BindableProperty ButtonTextProperty = BindableProperty.Create(nameof(ButtonText), typeof(string), typeof(ButtonCell), null);
        public string ButtonText
        {
            get => (string)GetValue(ButtonTextProperty);
            set => SetValue(ButtonTextProperty, value);
        }

        /// <summary>
        /// The four child views are created in the constructor and only their properties change
        /// afterwards.
        /// </summary>
        private readonly Label textLabel;
        private readonly Label detailLabel;
        private readonly Button button;
        private readonly ActivityIndicator indicator;

        public ButtonCell()
        {
            textLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
            detailLabel = new Label { FontSize = 12, TextColor = Color.Gray, LineBreakMode = LineBreakMode.WordWrap };
            button = new Button { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
            // CanExecute is checked at each click, so a command that refuses, or a null Command,
            // makes the click do nothing.
            button.Clicked += (sender, e) =>
            {
                if (Command != null && Command.CanExecute(null))
                    Command.Execute(null);
            };
            // Starts hidden; Update sets its visibility from IsRunning.
            indicator = new ActivityIndicator { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, IsVisible = false };

            // The inner stack expands to take the spare width, which pushes the button and the
            // spinner to the right edge.
            View = new StackLayout
            {
                Padding = new Thickness(16, 12, 12, 12),
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new StackLayout
                    {
                        Spacing = 2,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Children = { textLabel, detailLabel }
                    },
                    button,
                    indicator
                }
            };

            // Defaults raise no property change, so this first call sets up the initial look: the
            // spinner hidden and the detail label hidden because it is empty.
            Update();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Update runs for every property name, including ones it does not read, so it
            // refreshes the whole row each time.
            Update();
        }

        void Update()
        {
            // The labels are assigned in the constructor; until then textLabel is null and there
            // is nothing to update.
            if (textLabel == null)
                return;

            textLabel.Text = Text;
            detailLabel.Text = DetailText;
            // An empty detail line is hidden, so the main text alone is centred in the row.
            detailLabel.IsVisible = !string.IsNullOrEmpty(DetailText);
            button.Text = ButtonText;
            // The button and the spinner take opposite values, so exactly one of them is visible.
            button.IsVisible = !IsRunning;
            indicator.IsVisible = IsRunning;
            indicator.IsRunning = IsRunning;
        }
    }
}
