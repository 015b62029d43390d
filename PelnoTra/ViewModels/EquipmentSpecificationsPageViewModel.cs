/*
 * Backs a page that edits the specification list of an Equipment model. Editing and the save
 * button both follow the model's IsEditable flag, while the add, submit and delete buttons are
 * always hidden. As a result, the title reads either the plain name or "Edit ..." and never
 * "Create ...". An add command appends a new blank specification; it is enabled only while
 * IsActive, and UpdateCanExecute re-queries it. Back asks for confirmation before popping the
 * page.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Essentials;
using PelnoTra.Models;
using PelnoTra.CustomViews;
using PelnoTra.LOVs;
using PelnoTra.Helpers;


namespace PelnoTra.ViewModels
{
    public class EquipmentSpecificationsPageViewModel : EditablePageViewModel
    {
        #region "Model Views"

        new public Models.Equipment ReadOnlyModel
        {
            get => base.ReadOnlyModel as Models.Equipment;
            set => base.ReadOnlyModel = value;
        }
        new public Models.Equipment EditedModel
        {
            get => base.EditedModel as Models.Equipment;
            set => base.EditedModel = value;
        }
        
        new public Models.Equipment EditableModel
        {
            get => base.EditableModel as Models.Equipment;
            set => base.EditableModel = value;
        }

        /// <summary>
        /// Falls back to "Equipment specifications" when TaskGenus is blank. Since ShowSubmitButton
        /// is always false, an editable model gives "Edit equipment specifications".
        /// </summary>
        public string Title 
        {
            get
            {
                var title = UserCustomer?.TaskGenus;
                if(string.IsNullOrWhiteSpace(title)) title = "Equipment specifications";
                if (ShowSubmitButton)
                {
                    return $"Create {title.ToLower()}";
                }
                if (ShowSaveButton)
                {
                    return $"Edit {title.ToLower()}";
                }
                return title;
            }
        }
        #endregion
        #region "Keys"

        private string ValueKey = "Value";

        #endregion

        public Command AddSpecificationCommand { get; private set; }

        public EquipmentSpecificationsPageViewModel(INavigation navigationService)
             : base(navigationService)
        {
            SubmitConfirmTitle = "Submit equipment specifications?";
            SubmitConfirmMessage = "Press OK to submit this equipment specifications";
            SubmitSuccessMessage = "Equipment specifications submission was successful.\n(Ref: {0})";
            SubmitOfflineMessage = "Equipment specifications has been submitted offline and will be sent when data service is restored";

            SaveConfirmTitle = "Save equipment specifications?";
            SaveConfirmMessage = "Press OK to save this equiment specifications";
            SaveSuccessMessage = "Equipment specifications save was successful.\n(Ref: {0})";
            SaveOfflineMessage = "Equipment specifications has been saved offline and will be sent when data service is restored";


            SetupRefresh();

            // The can-execute check reads IsActive, so the button's enabled state only updates
            // when UpdateCanExecute calls ChangeCanExecute.
            AddSpecificationCommand = new Command(async () => await AddSpecification(), () => IsActive);
        }

        private void SetupRefresh()
        {
            FullRefresh = new Refresher(this)
            {
                Update = UpdateValue,
                Get = GetValue,
                GetAsync = GetValueAsync
            };
        }
        protected override void UpdateCanExecute()
        {
            base.UpdateCanExecute();
            AddSpecificationCommand.ChangeCanExecute();
        }
        /// <summary>
        /// Appends a specification flagged so its type can be edited. With no editable model
        /// nothing is added, yet true is still returned. The handler scope is disposed even if Add
        /// throws.
        /// </summary>
        private async Task<bool> AddSpecification()
        {
            using(new IsActionHandler(this, true))
            {
                EditableModel?.AllEquipmentSpecifications.Add(new EquipmentSpecification{EditSpecificationType = true});
            }
            return true;

        }

        /// <summary>
        /// A null model disables editing; otherwise the model's IsEditable flag decides, matching
        /// ShowSaveButton below.
        /// </summary>
        public override bool EditEnabled
        {
            get
            {
                if(EditableModel == null) return false;
                return EditableModel.IsEditable;
            }
        }
        public override bool ShowSaveButton
        {
            get
            {
                if(EditableModel == null) return false;
                return EditableModel.IsEditable;
            }
        }
        public override bool ShowAddButton => false;
        public override bool ShowSubmitButton => false;
        public override bool ShowDeleteButton => false;

        protected async Task<Models.BaseAPIModelDict> GetValueAsync()
        {
            return new BaseAPIModelDict();
        }

        protected Models.BaseAPIModelDict GetValue()
        {
            return new Models.BaseAPIModelDict();
        }

        /// <summary>
        /// Returns true only when the value key maps to a UniversalModel; the entry is not read any
        /// further.
        /// </summary>
        protected bool UpdateValue(BaseAPIModelDict newModel)
        {
            BaseAPIModel model;
            newModel.TryGetValue(ValueKey, out model);
            if (!(model is UniversalModel)) return false;
            return true;
        }

        /// <summary>
        /// Asks before leaving. On Cancel nothing happens and the page stays; on Discard the pop is
        /// queued onto the main thread through Xamarin.Essentials.
        /// </summary>
        protected override async void Back()
        {
            using(new IsActionHandler(this, true))
            {
                // Arguments are message, title, OK text and cancel text, in that order. True means
                // Discard was pressed.
                var confirmResult = await UserDialogs.Instance.ConfirmAsync("Unsaved changes will be lost", "Discard changes?", "Discard", "Cancel");
                if(confirmResult)
                {
                    MainThread.BeginInvokeOnMainThread(async () => await Navigation.PopAsync());
                }
            }
        }
    }

}
