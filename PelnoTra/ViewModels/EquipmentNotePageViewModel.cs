/*
 * Edit page view-model for equipment notes, built on EditablePageViewModel. It re-exposes the base
 * models as EquipmentNote, builds its title from the customer's task genus and the visible
 * buttons, and sets note-specific dialog texts. Its refresher returns empty dictionaries and
 * accepts an update only when the "Value" entry is a UniversalModel.
 */
using PelnoTra.Helpers;
using PelnoTra.Managers;
using PelnoTra.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PelnoTra.ViewModels
{
    public class EquipmentNotePageViewModel : EditablePageViewModel
    {
        /// <summary>
        /// The getters use "as", so they return null when the stored model is not an EquipmentNote.
        /// </summary>
        public new EquipmentNote ReadOnlyModel { get { return base.ReadOnlyModel as EquipmentNote; } set => base.ReadOnlyModel = value; }
        public new EquipmentNote EditedModel { get { return base.EditedModel as EquipmentNote; } set => base.EditedModel = value; }
        public new EquipmentNote EditableModel { get { return base.EditableModel as EquipmentNote; } set => base.EditableModel = value; }

        private new String ValueKey = "Value";

        /// <summary>
        /// Falls back to "Equipment note" when the genus is blank. The result reads "Create …" for
        /// a new item being edited, "Edit …" for an existing item being edited, and just the genus
        /// while viewing.
        /// </summary>
        new public string Title
        {
            get
            {
                string genus = UserCustomer?.TaskGenus;
                if (string.IsNullOrWhiteSpace(genus))
                    genus = "Equipment note";
                if (this.ShowSubmitButton)
                    return $"Create {genus.ToLower()}";
                else if (this.ShowSaveButton)
                    return $"Edit {genus.ToLower()}";
                else
                    return genus;
            }
        }

        /// <summary>
        /// Replaces the base dialog texts with note-specific ones, then connects the refresher.
        /// </summary>
        public EquipmentNotePageViewModel(INavigation navigationService) : base(navigationService)
        {
            this.SubmitConfirmTitle = "Submit note?";
            this.SubmitConfirmMessage = "Press OK to submit this note";
            this.SubmitSuccessMessage = "Note submission was successful.\n(Ref: {0})";
            this.SubmitOfflineMessage = "Note has been submitted offline and will be sent when data service is restored";
            this.SaveConfirmTitle = "Save note?";
            this.SaveConfirmMessage = "Press OK to save this note";
            this.SaveSuccessMessage = "Note save was successful.\n(Ref: {0})";
            this.SaveOfflineMessage = "Note has been saved offline and will be sent when data service is restored";
            Navigation = navigationService;

            SetupRefresh();
        }

        private void SetupRefresh()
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
        /// Returns true only when the "Value" entry exists and is a UniversalModel. It changes no
        /// state.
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
