/*
 * Wraps a root page in a navigation stack, adding no behavior.
 */
using Xamarin.Forms;

namespace PelnoTra.Views
{
    public class MainNavigationPage : NavigationPage
    {
        public MainNavigationPage(Page root) : base(root)
        {

        }
    }
}
