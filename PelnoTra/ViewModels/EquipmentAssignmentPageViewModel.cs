/*
 * Edit page view-model for equipment assignments, built on EditablePageViewModel. It re-exposes
 * the base models as Equipment and builds its title from the customer's task genus and the visible
 * buttons. It also supplies picker lists for state, site, operator, parent equipment and
 * association genus, taken from the current model. Its refresher hands back empty dictionaries,
 * and it accepts an update only when the "Value" entry is a UniversalModel.
 */
using PelnoTra.CustomViews;
using PelnoTra.Helpers;
using PelnoTra.Managers;
using PelnoTra.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PelnoTra.ViewModels
{
    public class EquipmentAssignmentPageViewModel : EditablePageViewModel
    {
        /// <summary>
        /// Typed views over the base properties. The getters use "as", so they return null when the
        /// stored model is not Equipment.
        /// </summary>
        public new Equipment ReadOnlyModel { get { return base.ReadOnlyModel as Equipment; } set => base.ReadOnlyModel = value; }
        public new Equipment EditedModel { get { return base.EditedModel as Equipment; } set => base.EditedModel = value; }
        public new Equipment EditableModel { get { return base.EditableModel as Equipment; } set => base.EditableModel = value; }
        private new String ValueKey = "Value";

        /// <summary>
        /// Uses the customer's task genus, or "Equipment assignment" when that is blank, together
        /// with the button state. Example: with TaskGenus "Site Visit" on a new item being edited,
        /// ShowSubmitButton is true and the title is "Create site visit". While viewing, neither
        /// button shows, and the genus is returned as it is.
        /// </summary>
        new public string Title
        {
            get
            {
                string genus = UserCustomer?.TaskGenus;
                if (string.IsNullOrWhiteSpace(genus))
                    genus = "Equipment assignment";
                if (this.ShowSubmitButton)
                    return $"Create {genus.ToLower()}";
                else if (this.ShowSaveButton)
                    return $"Edit {genus.ToLower()}";
                else
                    return genus;
            }
        }

        /// <summary>
        /// Replaces the base dialog texts with assignment-specific ones before the refresher is set
        /// up.
        /// </summary>
        public EquipmentAssignmentPageViewModel(INavigation navigationService) : base(navigationService)
        {
            this.SubmitConfirmTitle = "Submit equipment assignment?";
            this.SubmitConfirmMessage = "Press OK to submit this equipment assignment";
            this.SubmitSuccessMessage = "Equipment assignment submission was successful.\n(Ref: {0})";
            this.SubmitOfflineMessage = "Equipment assignment has been submitted offline and will be sent when data service is restored";
            this.SaveConfirmTitle = "Save equipment assignment?";
            this.SaveConfirmMessage = "Press OK to save this equiment assignment";
            this.SaveSuccessMessage = "Equipment assignment save was successful.\n(Ref: {0})";
            this.SaveOfflineMessage = "Equipment assignment has been saved offline and will be sent when data service is restored";

            SetupRefresh();
        }

        /// <summary>
        /// Connects the page's full refresh to this view-model's get and update handlers.
        /// </summary>
        private void SetupRefresh()
        {
            FullRefresh = new Refresher(this)
            {
                Update = UpdateValue,
                Get = GetValue,
                GetAsync = GetValueAsync,
            };
        }


        /// <summary>
        /// The base raises "EditableModel" on every mode change as well, so entering or leaving
        /// edit mode rebuilds these lists from the copy that is now shown.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if ( propertyName == nameof(EditableModel))
            {
                OnPropertyChanged(nameof(StateNotches));
                OnPropertyChanged(nameof(SiteNotches));
                OnPropertyChanged(nameof(OperatorNotches));
                OnPropertyChanged(nameof(ParentEquipmentNotches));
                OnPropertyChanged(nameof(AssociationGenusNotches));
            }
        }
        /// <summary>
        /// Each list is null when there is no model. Otherwise it pairs the model's available
        /// options with the current selection's ID and name, and both are null when nothing is
        /// selected.
        /// </summary>
        public List<NotchValue> StateNotches 
        {
            get
            {
                var equipment = EditableModel;
                if (equipment == null)
                    return null;
                return NotchValue.GetListWithDefault(equipment.AllEquipmentStates, equipment.EquipmentState?.ID, equipment.EquipmentState?.MajorName);
            }
        }
        public List<NotchValue> SiteNotches
        {
            get
            {
                var equipment = EditableModel;
                if (equipment == null)
                    return null;
                return NotchValue.GetListWithDefault(equipment.AllEquipmentSites, equipment.EquipmentSite?.ID, equipment.EquipmentSite?.MajorName);
            }
        }
        public List<NotchValue> OperatorNotches
        {
            get
            {
                var equipment = EditableModel;
                if (equipment == null)
                    return null;
                return NotchValue.GetListWithDefault(equipment.AllEquipmentOperators, equipment.EquipmentOperator?.ID, equipment.EquipmentOperator?.MajorName);
            }
        }
        public List<NotchValue> ParentEquipmentNotches
        {
            get
            {
                var equipment = EditableModel;
                if (equipment == null)
                    return null;
                return NotchValue.GetListWithDefault(equipment.AllParentEquipment, equipment.ParentEquipment?.ID, equipment.ParentEquipment?.MajorName);
            }
        }
        public List<NotchValue> AssociationGenusNotches
        {
            get
            {
                var equipment = EditableModel;
                if (equipment == null)
                    return null;
                // Association genus is stored as a plain ID and name on the model rather than as
                // an object, so no null-conditional access is needed.
                return NotchValue.GetListWithDefault(equipment.AllEquipmentAssociationGenus, equipment.AssociationGenusID, equipment.AssociationGenus);
            }
        }

        /// <summary>
        /// Both getters return a new, empty dictionary.
        /// </summary>
        protected async Task<BaseAPIModelDict> GetValueAsync()
        {
            return new BaseAPIModelDict();
        }

        protected BaseAPIModelDict GetValue()
        {
            return new BaseAPIModelDict();
        }

        /// <summary>
        /// A missing "Value" key leaves model null, which gives false. A UniversalModel gives true,
        /// and no view-model state is changed either way.
        /// </summary>
        protected Boolean UpdateValue(BaseAPIModelDict newModel)
        {
            newModel.TryGetValue(ValueKey, out BaseAPIModel model);
            if (!(model is UniversalModel universalModel))
                return false;

            return true;
        }
    }
}
