/*
 * Code-behind for a compiled-XAML page that only loads its layout on top of EditablePage.
 */
using PelnoTra.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelnoTra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResourcePage : EditablePage
    {
        public ResourcePage()
        {
            InitializeComponent();
        }
    }
}
