/*
 * Code-behind for a settings page whose compiled XAML layout is built when the page is
 * constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PelnoTra.ViewModels;
using PelnoTra.CustomViews;
using Xamarin.Essentials;

namespace PelnoTra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : QuipContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
        }
    }
}
