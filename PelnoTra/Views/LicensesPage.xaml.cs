/*
 * Code-behind for a XAML content page whose constructor only loads the page's markup.
 */
using PelnoTra.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace PelnoTra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicensesPage : ContentPage
    {
        public LicensesPage()
        {
            // Creates the controls declared in the XAML; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
