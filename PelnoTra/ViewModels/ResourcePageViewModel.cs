/*
 * Backs the resource detail page on top of EditablePageViewModel. The ReadOnlyModel, EditedModel
 * and EditableModel properties are retyped as ResourceModel; each getter casts the base value with
 * as, so a base value of any other type reads as null. ShowAllFileRecordsSection is recomputed
 * whenever EditableModel is replaced or the current model raises PropertyChanged. The constructor
 * sets the page title and the submit and save dialog texts, then sets up a Refresher with this
 * class's getters and updater.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PelnoTra.Converters;
using PelnoTra.Helpers;
using PelnoTra.Models;
using Xamarin.Forms;

namespace PelnoTra.ViewModels
{
    public class ResourcePageViewModel : EditablePageViewModel
    {
        public new ResourceModel ReadOnlyModel
        {
            get { return base.ReadOnlyModel as ResourceModel; }
            set { base.ReadOnlyModel = value; }
        }

        public new ResourceModel EditedModel
        {
            get { return base.EditedModel as ResourceModel; }
            set { base.EditedModel = value; }
        }

        public new ResourceModel EditableModel
        {
            get { return base.EditableModel as ResourceModel; }
            set { base.EditableModel = value; }
        }

        /// <summary>
        /// The file section is visible when the model already has at least one file record. It is
        /// also visible when editing is enabled, even with no files. With no model it is always
        /// hidden.
        /// </summary>
        public new bool ShowAllFileRecordsSection
        {
            get { 
                if (EditableModel != null)
                {
                    if (EditableModel.AllFileRecords != null && EditableModel.AllFileRecords.Any())
                    {
                        return true;
                    }
                    else if (EditEnabled)
                    {
                        return true;
                    }
                }

                return false;
            }
        }


        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // A change of the model re-evaluates visibility and also moves the subscription from
            // the last model to the new one's own changes, so adding or removing files updates the
            // section.
            if (propertyName == nameof(EditableModel))
            {
                OnPropertyChanged(nameof(ShowAllFileRecordsSection));

                if (subscribedModel != null)
                    subscribedModel.PropertyChanged -= subscribedModelChanged;
                subscribedModel = EditableModel;
                subscribedModelChanged = (sender, e) =>
                {
                    OnPropertyChanged(nameof(ShowAllFileRecordsSection));
                };
                if (subscribedModel != null)
                    subscribedModel.PropertyChanged += subscribedModelChanged;
            }
        }

        /// <summary>
        /// These fields hold the model currently subscribed to and the handler attached to it, so
        /// the handler can be detached before a new model is subscribed.
        /// </summary>
        EditableModel subscribedModel;
        System.ComponentModel.PropertyChangedEventHandler subscribedModelChanged;

        string ValueKey = "Value";
		public ResourcePageViewModel(INavigation navigationService) : base(navigationService)
		{
            Title = "Resource details";

            SubmitConfirmTitle = "Submit resource?";
            SubmitConfirmMessage = "Press OK to submit this resource";
            // The {0} in the success messages appears to be a format placeholder for a reference
            // value supplied by the base class.
            SubmitSuccessMessage = "Resource submission was successful.\n(Ref: {0})";
            SubmitOfflineMessage = "Resource has been submitted offline and will be sent when data service is restored";

            SaveConfirmTitle = "Save resource?";
            SaveConfirmMessage = "Press OK to save this resource";
            SaveSuccessMessage = "Resource save was successful.\n(Ref: {0})";
            SaveOfflineMessage = "Resource has been saved offline and will be sent when data service is restored";

            Navigation = navigationService;

            SetupRefresh();
        }

        /// <summary>
        /// Connects the Refresher to the synchronous and asynchronous getters and to UpdateValue,
        /// which decides whether a fetched dictionary is accepted.
        /// </summary>
        void SetupRefresh()
        {
            FullRefresh = new Refresher(this)
            {
                Update = UpdateValue,
                Get = GetValue,
                GetAsync = GetValueAsync,
            };
        }

        protected async Task<BaseAPIModelDict> GetValueAsync()
        {
            return new BaseAPIModelDict();
        }

        protected BaseAPIModelDict GetValue()
        {
            return new BaseAPIModelDict();
        }

        /// <summary>
        /// Accepts the dictionary only when its "Value" entry is a UniversalModel. A missing key
        /// leaves currBaseModel null, so the is test fails and the method returns false. For
        /// example, the empty dictionaries returned by GetValue and GetValueAsync produce false.
        /// </summary>
        protected bool UpdateValue(BaseAPIModelDict newModel)
        {
            newModel.TryGetValue(ValueKey, out BaseAPIModel currBaseModel);
            if (!(currBaseModel is UniversalModel))
            {
                return false;
            }

            return true;
        }
    }
}
