/*
 * Code-behind for a page built on EditablePage whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PelnoTra.Models;

namespace PelnoTra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskPage : EditablePage
    {
        public TaskPage()
        {
            // Builds the element tree declared in the page's XAML.
            InitializeComponent();
        }
    }
}
