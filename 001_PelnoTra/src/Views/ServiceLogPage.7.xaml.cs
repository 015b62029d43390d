using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using XamEffects;
using Newtonsoft.Json;

using Plugin.DeviceInfo;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using PelnoTra.Models;
using PelnoTra.Services;
using PelnoTra.Static;
using PelnoTra.VMs;
using FFImageLoading.Forms;
using Plugin.Media;
using Xamarin.Auth;
using ZXing.Net.Mobile.Forms;
using Plugin.FilePicker.Abstractions;
using Plugin.FilePicker;
using PelnoTra.Controls;
using Plugin.DeviceOrientation.Abstractions;
using Plugin.DeviceOrientation;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace PelnoTra.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ServiceLogPage : EditablePage
	{
        private TaskCompletionSource<bool> PageTCS;
        private NavigationPage _navPage;
        private Microsoft.AppCenter.Analytics.EventProperties AnalyticsProps;

        private readonly ServiceLogPageVM vm;
        private Services.IUserDialogs userDlgService;
        private ISettings settings;
        private Services.ISignaturePadService signPadService;

        
        /// <summary>
        /// Ties the log entry to its work item and site through one view model, which becomes the
        /// page's binding context.
        /// </summary>
        public ServiceLogPage(ILogItem logItem, Models.IWorkItem workItem, Models.ISite site)
        {
            InitializeComponent();
            // vm is readonly, so a constructor is the only place it can be set; bindings resolve
            // against this instance for the page's lifetime.
            BindingContext = vm = new ServiceLogPageVM(logItem, workItem, site);
        }
        public ServiceLogPage()
        {
            InitializeComponent();
            // On this path vm is never assigned, so the binding context stays at the field's
            // default.
            BindingContext = vm; // Work around https://github.com/xamarin/Xamarin.Forms/issues/2909

        }
    }
}
