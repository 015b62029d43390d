/*
 * Backs a create or edit page for an EquipmentTag, with typed views of the base models and a title
 * built from the fixed word "Tag". The constructor sets the confirm and result texts, stores the
 * navigation service, and registers refresh delegates. Their update step only checks that the
 * entry under AllEquipmentKey is a UniversalModel.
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
    public class EquipmentTagPageViewModel : EditablePageViewModel
    {
        #region "Model Views"

        /// <summary>
        /// The as cast yields null when the base model is not an EquipmentTag.
        /// </summary>
        new public Models.EquipmentTag ReadOnlyModel
        {
            get => base.ReadOnlyModel as Models.EquipmentTag;
            set => base.ReadOnlyModel = value;
        }
        new public Models.EquipmentTag EditedModel
        {
            get => base.EditedModel as Models.EquipmentTag;
            set => base.EditedModel = value;
        }
        
        new public Models.EquipmentTag EditableModel
        {
            get => base.EditableModel as Models.EquipmentTag;
            set => base.EditableModel = value;
        }

        /// <summary>
        /// Submit mode wins over save mode: the result is "Create tag", then "Edit tag", else plain
        /// "Tag".
        /// </summary>
        public string Title 
        {
            get
            {
                var title = "Tag";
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

        private string AllEquipmentKey = "ServiceLogType";

        #endregion

        public EquipmentTagPageViewModel(INavigation navigationService)
             : base(navigationService)
        {
            SubmitConfirmTitle = "Submit tag?";
            SubmitConfirmMessage = "Press OK to submit this tag";
            SubmitSuccessMessage = "Tag submission was successful.\n(Ref: {0})";
            SubmitOfflineMessage = "Tag has been submitted offline and will be sent when data service is restored";

            SaveConfirmTitle = "Save tag?";
            SaveConfirmMessage = "Press OK to save this tag";
            SaveSuccessMessage = "Tag save was successful.\n(Ref: {0})";
            SaveOfflineMessage = "Tag has been saved offline and will be sent when data service is restored";

            // Assigned here as well as being passed to the base constructor.
            Navigation = navigationService;
            SetupRefresh();
        }

        private void SetupRefresh()
        {
            // The Refresher receives this view model plus three delegates: an update step, a
            // synchronous getter and an asynchronous getter.
            FullRefresh = new Refresher(this)
            {
                Update = UpdateValue,
                Get = GetValue,
                GetAsync = GetValueAsync
            };
        }
        protected async Task<Models.BaseAPIModelDict> GetValueAsync()
        {
            return new BaseAPIModelDict();
        }

        protected Models.BaseAPIModelDict GetValue()
        {
            return new Models.BaseAPIModelDict();
        }

        /// <summary>
        /// A missing key leaves model null, which fails the type test and returns false. A
        /// UniversalModel passes without being read further.
        /// </summary>
        protected bool UpdateValue(BaseAPIModelDict newModel)
        {
            BaseAPIModel model;
            newModel.TryGetValue(AllEquipmentKey, out model);
            if (!(model is UniversalModel)) return false;
            return true;
        }
    }

}
