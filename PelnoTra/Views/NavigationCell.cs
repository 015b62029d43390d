using System.Windows.Input;
using Xamarin.Forms;

namespace PelnoTra.Views
{
    /// <summary>
    /// One row of the master menu. CommandParameter holds the command that the row runs when it
    /// is tapped.
    /// </summary>
    public class NavigationCell : TextCell
    {
        public static new readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(ICommand), typeof(NavigationCell), null);

        public new ICommand CommandParameter
        {
            get { return (ICommand)GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
    }
}
