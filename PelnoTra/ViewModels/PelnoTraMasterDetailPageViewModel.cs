/*
 * Builds the side-menu content for the app's master-detail shell. GetHome provides the start page,
 * wrapped in a NavigationPage. NavigationRefresh fills the menu with six entries when a user is
 * signed in and leaves it empty otherwise.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;
using PelnoTra.Views;

namespace PelnoTra.ViewModels
{
    public class PelnoTraMasterDetailPageViewModel : MainMasterDetailPageViewModel
    {
        /// <summary>
        /// The list page's view model gets the NavigationPage's Navigation, so pages it pushes go
        /// onto that page's stack.
        /// </summary>
        public override Page GetHome()
        {
            var listPage = new MainListPage();
            var navPage = new NavigationPage(listPage);
            listPage.BindingContext = new MainListPageViewModel(navPage.Navigation);
            return navPage;
        }

        public PelnoTraMasterDetailPageViewModel(INavigation navigationService) : base(navigationService)
        {
        }

		/// <summary>
		/// Builds a new collection and assigns it in one step, so a bound menu is replaced rather
		/// than edited in place.
		/// </summary>
		public override void NavigationRefresh()
		{
			base.NavigationRefresh();

            var newOptions = new ObservableCollection<Models.NavigationCellViewModel>();

            // With no signed-in user, newOptions stays empty and the menu is cleared.
            if (App.SessionManager.CurrentUser != null)
            {
                newOptions.Add(new Models.NavigationCellViewModel()
                {
                    Text = "Home",
                    NavigateCommand = homeNavCmd
                });

                // The label uses the user's CustomerGenusPlural in lower case. If that value is
                // null, the label is "Manage " followed by nothing.
                newOptions.Add(new Models.NavigationCellViewModel()
                {
                    Text = $"Manage {App.SessionManager.CurrentUser?.CustomerGenusPlural?.ToLower()}",
                    NavigateCommand = manageNavCmd
                });

                newOptions.Add(new Models.NavigationCellViewModel()
                {
                    Text = "Change password",
                    NavigateCommand = changePasswordNavCmd
                });

                newOptions.Add(new Models.NavigationCellViewModel()
                {
                    Text = "Outbox",
                    NavigateCommand = outboxNavCmd
                });

                newOptions.Add(new Models.NavigationCellViewModel()
                {
                    Text = "Contact us",
                    NavigateCommand = contactUsCmd
                });

                newOptions.Add(new Models.NavigationCellViewModel()
                {
                    Text = "Settings",
                    NavigateCommand = settingsNavCmd
                });
            }

            NavigationOptions = newOptions;
        }
    }
}
