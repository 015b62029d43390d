/*
 * Lists the potential customers that can be assigned to the signed-in user and saves those
 * assignments. A Refresher loads the list through the session manager under PotentialCustomersKey,
 * and UpdateValue places it in PotentialCustomers for binding. Save sends that list back,
 * refreshes this page, broadcasts RefreshUserCustomer so the master-detail view model reloads its
 * customers, and then runs the main page's home command.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using Acr.UserDialogs;

using PelnoTra.Models;
using PelnoTra.CustomViews;
using PelnoTra.Helpers;

namespace PelnoTra.ViewModels
{
    public class ManageCustomersPageViewModel : RefreshContentPageViewModel
    {
        string _newCustomerText;
        /// <summary>
        /// With the plural genus "Clients" the title is "Manage clients"; with no current user it
        /// is "Manage ".
        /// </summary>
        public string Title { get { return "Manage " + App.SessionManager.CurrentUser?.CustomerGenusPlural?.ToLower(); } }
        public string NewCustomerText { get { return _newCustomerText; } set { SetProperty(ref _newCustomerText, value); } }

        PotentialCustomer _selectedItem;
        public PotentialCustomer SelectedItem { get { return _selectedItem; } set { SetProperty(ref _selectedItem, value); } }

        List<PotentialCustomer> _potentialCustomers;
        public List<PotentialCustomer> PotentialCustomers
        {
            get { return _potentialCustomers; }
            set
            {
                SetProperty(ref _potentialCustomers, value);
            }
        }

        public Command RefreshCommand { get; private set; }
        public Command SaveCommand { get; private set; }
        public Command ItemSelectedCommand { get; private set; }

        readonly string PotentialCustomersKey = "PotentialCustomers";
        public ManageCustomersPageViewModel(INavigation navigationService) : base(navigationService)
        {
            SetupRefresh();
            // Refreshing is allowed only while IsActive, like saving; ItemSelectedCommand has no
            // CanExecute predicate.
            RefreshCommand = new Command(async () => await RefreshAsync(false, false, false, true, true), () => IsActive);
            SaveCommand = new Command(Save, () => IsActive);
            ItemSelectedCommand = new Command(ItemSelected);
        }

        protected override void UpdateCanExecute()
        {
            base.UpdateCanExecute();
            RefreshCommand.ChangeCanExecute();
            SaveCommand.ChangeCanExecute();
            ItemSelectedCommand.ChangeCanExecute();
        }
        private void ItemSelected()
        {
            // Clearing SelectedItem after each tap means the list keeps no row selected.
            SelectedItem = null;
        }
        /// <summary>
        /// The whole PotentialCustomers list is sent as it stands, including whatever state the
        /// bound rows hold.
        /// </summary>
        private async void Save()
        {
            UniversalModel response = null;
            using (new IsActionHandler(this, enableControls: true))
            {
                response = await App.SessionManager.AssignCustomersAsync(PotentialCustomers);
                // On success the order is: reload this list, broadcast so the master-detail view
                // model refreshes its user customers, then go home; on error an alert is shown and
                // the page stays open.
                if (response.Error == null)
                {
                    await RefreshAsync();
                    MessagingCenter.Send(this as BasePageViewModel, "RefreshUserCustomer");
                    (((Application.Current.MainPage).BindingContext) as MainMasterDetailPageViewModel).homeNavCmd.Execute(null);
                }
                else Dialogs.ErrorAlert(response.Error);
            }
        }
        /// <summary>
        /// NO_OBJECTS returns true without consulting the refresher; every other error is passed to
        /// FullRefresh.ActionOnError.
        /// </summary>
        protected bool ActionOnError(Error error)
        {
            if (error.ID == ErrorType.NO_OBJECTS)
            {
                return true;
            }

            return FullRefresh.ActionOnError(error);
        }
        void SetupRefresh()
        {
            // Clear empties the list by setting it to null; ErrorAction routes load errors through
            // ActionOnError.
            FullRefresh = new Refresher(this)
            {
                Clear = () => PotentialCustomers = null,
                Update = UpdateValue,
                Get = GetValue,
                GetAsync = GetValueAsync,
                ErrorAction = ActionOnError,
            };
        }

        protected async Task<BaseAPIModelDict> GetValueAsync()
        {
            var potentialCustomersModel = await App.SessionManager.GetAllPotentialCustomersAsync();
            return new BaseAPIModelDict()
            {
                { PotentialCustomersKey, potentialCustomersModel },
            };
        }
        protected BaseAPIModelDict GetValue()
        {
            var potentialCustomersModel = App.SessionManager.GetAllPotentialCustomers();
            return new BaseAPIModelDict()
            {
                { PotentialCustomersKey, potentialCustomersModel },
            };
        }
        //Called after a refreshes value is changed
        protected bool UpdateValue(BaseAPIModelDict newModel)
        {
            newModel.TryGetValue(PotentialCustomersKey, out BaseAPIModel potentialCustomers);
            var univ = potentialCustomers as UniversalModel;
            // Returns false when the entry is missing or is not a UniversalModel, leaving the
            // current list unchanged; otherwise it replaces the list, even with null.
            if (univ == null)
                return false;
            PotentialCustomers = univ.AllPotentialCustomers;
            return true;
        }
    }
}
