/*
 * A list cell offering two text values and a command that runs when the cell is tapped. Its layout
 * comes from the paired XAML through InitializeComponent, and the three bindable properties give
 * that markup and the cell's users values to bind to.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelnoTra.CustomViews
{
    public partial class SplitTextCell : ViewCell
    {
        #region Properties

        /// <summary>
        /// Null by default, in which case a tap does nothing beyond the base handling.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command),
                                                             typeof(ICommand),
                                                             typeof(SplitTextCell),
                                                             defaultValue: null);
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }


        public static readonly BindableProperty SecondaryTextProperty = BindableProperty.Create(nameof(SecondaryText),
                                                             typeof(string),
                                                             typeof(SplitTextCell),
                                                             defaultValue: null);
        public string SecondaryText
        {
            get => (string)GetValue(SecondaryTextProperty);
            set => SetValue(SecondaryTextProperty, value);
        }

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text),
                                                             typeof(string),
                                                             typeof(SplitTextCell),
                                                             defaultValue: null);
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        #endregion

        /// <summary>
        /// InitializeComponent loads the cell's XAML markup and has to run before the cell is
        /// displayed.
        /// </summary>
        public SplitTextCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the base tap handling first, then executes Command with the cell itself as the
        /// parameter, so the handler can read Text, SecondaryText and BindingContext from it; the
        /// null-conditional call skips a missing command.
        /// </summary>
        protected override void OnTapped()
        {
            base.OnTapped();
            Command?.Execute(this);
        }
    }
}
