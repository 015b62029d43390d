/*
 * Drives a page that pairs an equipment tag, shown by its QR code in the title, with one item from
 * the customer's full equipment list. Refresh fetches that list through the session manager under
 * AllEquipmentKey, and UpdateValue stores it in AllItems. A change to SearchText or AllItems is
 * re-raised along a chain so that AllItemsFiltered and SelectedItem rebind. Search selects the
 * first filtered item or shows a no-match alert, and ClearSelectedItem empties the selection. The
 * page starts in editing mode, with the save, submit, add and delete buttons hidden and no back
 * command.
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

using System.Linq;
using System.Collections.ObjectModel;

namespace PelnoTra.ViewModels
{
    public class EquipmentTagPairingPageViewModel : EditablePageViewModel
    {
        #region "Model Views"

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
        /// Falls back to a generic title when no tag is loaded; otherwise names the tag by its
        /// QRCode.
        /// </summary>
        public string Title => EditableModel == null? "Equipment tag pairing": $"Pairing tag {EditableModel.QRCode}";

        #endregion
        #region "Keys"


        private string AllEquipmentKey = "ServiceLogType";


        #endregion


        public override bool ShowDeleteButton => false;
        public override bool ShowSaveButton => false;
        public override bool ShowSubmitButton => false;
        public override bool ShowAddButton => false;

        private Equipment _selectedItem;
        /// <summary>
        /// The item currently chosen for pairing; it is null until set and after ClearSelectedItem.
        /// </summary>
        public Equipment SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        private ObservableCollection<Equipment> _allItems;
        public ObservableCollection<Equipment> AllItems
        {
            get => _allItems;
            set => SetProperty(ref _allItems, value);
        }

        /// <summary>
        /// Recomputed on each read. A null list gives a new empty collection, and an empty search
        /// returns the AllItems instance itself. Any other text keeps items whose MajorName or
        /// MinorName contains it, ignoring case; for example, searching "PUMP" keeps "Water Pump"
        /// and "pump-2".
        /// </summary>
        public ObservableCollection<Equipment> AllItemsFiltered
        {
            get
            {
                var all = AllItems;
                if(all == null) return new ObservableCollection<Equipment>();

                var searchText = SearchText;
                
                if(string.IsNullOrEmpty(searchText)) return all;

                var search = searchText.ToLower();

                var filtered = new ObservableCollection<Equipment>();

                foreach(var equipment in all)
                {
                    var major = equipment?.MajorName?.ToLower();
                    var minor = equipment?.MinorName?.ToLower();

                    if((major != null && major.Contains(search)) || (minor != null && minor.Contains(search)))
                    {
                        filtered.Add(equipment);
                    }
                }
                return filtered;
            }   
        }

        private string _searchText;
        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        public Command SearchCommand { get; private set; }
        public Command ClearSelectedItemCommand { get; private set; }

        /// <summary>
        /// Null, so this page exposes no back command to bind.
        /// </summary>
        public override Command BackCommand => null;

        public EquipmentTagPairingPageViewModel(INavigation navigationService)
             : base(navigationService)
        {
            SubmitConfirmTitle = "Submit tag pairing?";
            SubmitConfirmMessage = "Press OK to submit this tag pairing";
            SubmitSuccessMessage = "Tag pairing submission was successful.\n(Ref: {0})";
            SubmitOfflineMessage = "Tag pairing has been submitted offline and will be sent when data service is restored";

            SaveConfirmTitle = "Save tag pairing?";
            SaveConfirmMessage = "Press OK to save this tag pairing";
            SaveSuccessMessage = "Tag pairing save was successful.\n(Ref: {0})";
            SaveOfflineMessage = "Tag pairing has been saved offline and will be sent when data service is restored";

            Navigation = navigationService;
            SetupRefresh();
            // Both commands are enabled only while IsActive, and UpdateCanExecute re-queries them.
            SearchCommand = new Command(async () => await Search(), () => IsActive);
            ClearSelectedItemCommand = new Command(ClearSelectedItem, () => IsActive);
            CurrentEditMode = EditMode.EDITING;
        }

        protected override void UpdateCanExecute()
        {
            base.UpdateCanExecute();
            SearchCommand.ChangeCanExecute();
            ClearSelectedItemCommand.ChangeCanExecute();
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
    
            // New search text re-raises AllItems, which in turn re-raises SelectedItem and
            // AllItemsFiltered. This lets the filtered list rebind without AllItems being
            // replaced.
            if(propertyName == nameof(SearchText))
            {
                OnPropertyChanged(nameof(AllItems));
            }
            if(propertyName == nameof(AllItems))
            {
                OnPropertyChanged(nameof(SelectedItem));
                OnPropertyChanged(nameof(AllItemsFiltered));
            }
        }


        /// <summary>
        /// Selects the first filtered item and returns at once, so the loop body runs at most one
        /// time. When nothing matches, an alert is shown and SelectedItem is left as it was. Both
        /// paths return true.
        /// </summary>
        private async Task<bool> Search()
        {
            using(new IsActionHandler(this, true))
            {
                foreach(var i in AllItemsFiltered)
                {
                    SelectedItem = i;
                    return true;
                }
                await UserDialogs.Instance.AlertAsync("No entry was found matching the search criteria", "No match found");
                return true;
            }
        }

        public void ClearSelectedItem()
        {
            SelectedItem = null;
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
        /// Adds the equipment list only when a customer with an ID is set. Otherwise the dictionary
        /// comes back empty, which UpdateValue rejects.
        /// </summary>
        protected async Task<Models.BaseAPIModelDict> GetValueAsync()
        {
            var valueDict = new BaseAPIModelDict();

            if(UserCustomer != null)
            {
                if(UserCustomer.ID.HasValue)
                {
                    var newList = await App.SessionManager.GetAllEquipmentListAsync(UserCustomer.ID.Value);
                    valueDict.Add(AllEquipmentKey, newList);
                }
            }
            return valueDict;
        }

        /// <summary>
        /// Synchronous counterpart of GetValueAsync, calling GetAllEquipmentList instead of its
        /// async form.
        /// </summary>
        protected Models.BaseAPIModelDict GetValue()
        {
            var valueDict = new Models.BaseAPIModelDict();
            if(UserCustomer != null)
            {
                if(UserCustomer.ID.HasValue)
                {
                    var newList = App.SessionManager.GetAllEquipmentList(UserCustomer.ID.Value);
                    valueDict.Add(AllEquipmentKey, newList);
                }
            }
            return valueDict;
        }

        /// <summary>
        /// Fails when the key is missing or its entry is not a UniversalModel. On success, the
        /// entry's AllEquipment collection becomes AllItems through the property setter.
        /// </summary>
        protected bool UpdateValue(BaseAPIModelDict newModel)
        {
            BaseAPIModel model;
            newModel.TryGetValue(AllEquipmentKey, out model);
            var newList = model as UniversalModel;
            if(newList == null) return false;
            AllItems = newList.AllEquipment;
            return true;
        }
    }

}
