using System;
using System.Threading.Tasks;
using PelnoTra.Models;
using PelnoTra.Services;
using PelnoTra.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelnoTra.Views
{
    [QueryProperty(nameof(EditableModelId), nameof(EditableModelId))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceLogPage : EditablePage
    {
        // ReSharper disable once UnusedmemberInSuper.Global
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        // ReSharper disable once UnusedmemberInSuper.Global
        public string EditableModelId {
            // Shell navigation sets this from the query string, so the page opens in edit mode,
            // unlike the parameterless constructor path. The value is passed to the view model as
            // a string, not parsed as a Guid here.
            set {
                BindingContext   = new ServiceLogPageViewModel(value);
                InitializeEditor = nameof(ServiceLogPageViewModel.EditCommand);
            }
        }

        /// <summary>
        /// Closing defers to the view model, whose task result is returned to the base page's close
        /// handling.
        /// </summary>
        protected override Task<bool> OnCloseThisPageCommand()
        {
            return ((ServiceLogPageViewModel)BindingContext).EditorClosed();
        }

        public ServiceLogPage()
        {
            InitializeComponent();
            // Without an id the view model has no entry to load and editing is not started.
            var viewModel = new ServiceLogPageViewModel();
            BindingContext = viewModel;
        }


        public ServiceLogPage(Guid   editableModelId,
                              bool   editing     = false,
                              bool   newEditable = false,
                              string serviceLogType = null)
        {
            InitializeComponent();
            var viewModel = new ServiceLogPageViewModel(editableModelId, newEditable, serviceLogType);
            BindingContext = viewModel;

            // Edit mode is requested only once, at construction, because appearing events fire
            // repeatedly.
            if (editing)
            {
                // we don't want to do this in ON APPERAING... That happens a lot.
                // only want it to happen initially
                InitializeEditor = nameof(ServiceLogPageViewModel.EditCommand);
            }
        }
    }
}
