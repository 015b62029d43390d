/*
 * Backs an equipment create or edit page. It offers typed views over the base class's models, a
 * title that follows which buttons are shown, and make and class pickers whose chosen IDs are
 * written straight into the editable model. When a change is raised for EditableModel, the
 * override re-raises the pick lists and the chosen IDs, so bound pickers reload from the new
 * model. The constructor sets the confirm and result texts, then hands three refresh delegates to
 * a Refresher.
 */
using System;
using System.Collections.Generic;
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
    public class EquipmentPageViewModel : EditablePageViewModel
    {
        #region "Model Views"

        /// <summary>
        /// Re-typed view of the base model. The as cast yields null when the base holds anything
        /// other than an Equipment, so callers must allow for null.
        /// </summary>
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
        /// Uses the customer's TaskGenus when it has text, else "Equipment". Submit mode is checked
        /// before save mode, so with both buttons shown a genus of "Truck" gives "Create truck".
        /// </summary>
        public string Title 
        {
            get
            {
                var title = UserCustomer?.TaskGenus;
                if(string.IsNullOrWhiteSpace(title)) title = "Equipment";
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

        public EquipmentPageViewModel(INavigation navigationService)
             : base(navigationService)
        {
            SubmitConfirmTitle = "Submit equipment?";
            SubmitConfirmMessage = "Press OK to submit this equipment";
            // The {0} after "Ref:" is a format slot for a reference value.
            SubmitSuccessMessage = "Equipment submission was successful.\n(Ref: {0})";
            SubmitOfflineMessage = "Equipment has been submitted offline and will be sent when data service is restored";

            SaveConfirmTitle = "Save equipment?";
            SaveConfirmMessage = "Press OK to save this equiment";
            SaveSuccessMessage = "Equipment save was successful.\n(Ref: {0})";
            SaveOfflineMessage = "Equipment has been saved offline and will be sent when data service is restored";


            SetupRefresh();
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

        /// <summary>
        /// Reads and writes the make ID on the editable model. With no model the getter gives null,
        /// and the setter drops the value but still raises the change.
        /// </summary>
        public long? MakeID
        {
            get
            {
                return EditableModel?.EquipmentMakeID;
            }
            set
            {
                var em = EditableModel;
                if(em != null) em.EquipmentMakeID = value;
                OnPropertyChanged(nameof(MakeID));
            }
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Compared against a literal name. The nested calls re-enter this override with other
            // property names, so they do not loop.
            if(propertyName == "EditableModel") 
            {
                OnPropertyChanged(nameof(MakeNotches));
                OnPropertyChanged(nameof(ClassNotches));
                OnPropertyChanged(nameof(MakeID));
                OnPropertyChanged(nameof(ClassID));
            }
        }
        /// <summary>
        /// Built on each read from the model's full make list, passing the current make's ID and
        /// major name. It is null when there is no editable model.
        /// </summary>
        public List<NotchValue> MakeNotches => EditableModel?.AllEquipmentMakes.GetListWithDefault(EditableModel?.EquipmentMake?.ID, EditableModel?.EquipmentMake?.MajorName);

        public long? ClassID 
        {
            get
            {
                return EditableModel?.EquipmentClassID;
            }
            set
            {
                var em = EditableModel;
                if(em != null) em.EquipmentClassID = value;
                OnPropertyChanged(nameof(ClassID));
            }
        }
        public List<NotchValue> ClassNotches => EditableModel?.AllEquipmentClasses.GetListWithDefault(EditableModel?.EquipmentClass?.ID, EditableModel?.EquipmentClass?.MajorName);

        protected async Task<Models.BaseAPIModelDict> GetValueAsync()
        {
            return new BaseAPIModelDict();
        }

        protected Models.BaseAPIModelDict GetValue()
        {
            return new Models.BaseAPIModelDict();
        }

        /// <summary>
        /// Succeeds only when the entry under ValueKey is a UniversalModel. A missing key leaves
        /// model null and returns false, and nothing from the entry is copied into the view model.
        /// </summary>
        protected bool UpdateValue(BaseAPIModelDict newModel)
        {
            BaseAPIModel model;
            newModel.TryGetValue(ValueKey, out model);
            if (!(model is UniversalModel)) return false;
            return true;
        }
    }

}
