using PelnoTra.Base;
using PelnoTra.Models;
using PelnoTra.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelnoTra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceLogPage : EditablePage
    {
    }
}
