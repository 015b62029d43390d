using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using PelnoTra.Helpers;
using PelnoTra.Models;

namespace PelnoTra.ViewModels
{
	public class MainListPageViewModel : DynamicListPageViewModel
	{
		public Command NavigateToSettingsPageCommand { get; private set; }
		/// <summary>
		/// Initializes a new instance of the <see cref="MainListPageViewModel" /> class.
		/// </summary>
		public MainListPageViewModel(INavigation navigationService) : base(navigationService)
		{
		}

		/// <summary>
		/// With no signed-in user the root state is cleared, so a previous user's home location is
		/// never kept.
		/// </summary>
		void ResetNavigationState()
		{
			if (App.SessionManager.CurrentUser != null)
			{
				RootState = new NavigationStateModel
				{
					URL = App.SessionManager.HomeFull
				};
			}
			else
			{
				RootState = null;
			}
		}

		/// <summary>
		/// The root state is rebuilt before the base refresh, so the base always works from the
		/// current user's home location.
		/// </summary>
		public override NavigationStateModel RefreshNavigationState()
		{
			ResetNavigationState();

			return base.RefreshNavigationState();
		}

		/// <summary>
		/// Refreshes the navigation state asynchronous.
		/// </summary>
		/// <returns>The navigation state asynchronous.</returns>
		public override async Task<NavigationStateModel> RefreshNavigationStateAsync()
		{
			ResetNavigationState();

			return await base.RefreshNavigationStateAsync();
		}
	}
}
