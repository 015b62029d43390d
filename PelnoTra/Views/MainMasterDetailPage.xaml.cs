/*
 * Hosts the app's side menu and detail area. It binds a list of navigation view models from its
 * binding context and rebuilds the menu cells each time that list changes; tapping a cell runs
 * that cell's bound command. SetDetail puts a navigation page into the application's main page,
 * closes the menu, then refreshes the new top page's view model. While IsActive is false the menu
 * cannot stay open. PageLoaded and PageViewModelLoaded report whether a page or view model is this
 * page, its detail, or on the detail's navigation stack.
 */
namespace PelnoTra.Views
{
	using System;
	using System.Collections.ObjectModel;
	using System.Threading.Tasks;
	using Acr.UserDialogs;
	using global::Plugin.Media;
	using PelnoTra.Helpers;
	using PelnoTra.Interfaces;
	using PelnoTra.Models;
	using PelnoTra.ViewModels;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	public partial class MainMasterDetailPage : MasterDetailPage
	{
		public static readonly BindableProperty NavigationOptionsProperty = BindableProperty.Create(
		 propertyName: nameof(NavigationOptions),
		 returnType: typeof(ObservableCollection<NavigationCellViewModel>),
		 declaringType: typeof(MainMasterDetailPage),
		 defaultValue: default(ObservableCollection<NavigationCellViewModel>));

		public ObservableCollection<NavigationCellViewModel> NavigationOptions
		{
			get { return (ObservableCollection<NavigationCellViewModel>)GetValue(MainMasterDetailPage.NavigationOptionsProperty); }
			set { SetValue(MainMasterDetailPage.NavigationOptionsProperty, value); }
		}

		public static readonly BindableProperty IsActiveProperty = BindableProperty.Create(
			propertyName: nameof(IsActive),
			returnType: typeof(bool),
			declaringType: typeof(MainMasterDetailPage),
			defaultValue: true,
			defaultBindingMode: BindingMode.TwoWay);

		public bool IsActive
		{
			get { return (bool)GetValue(MainMasterDetailPage.IsActiveProperty); }
			set { SetValue(MainMasterDetailPage.IsActiveProperty, value); }
		}

		/// <summary>
		/// Checks this page's own context first, then the detail's, then every page on the detail's
		/// stack if the detail is a NavigationPage; null gives false.
		/// </summary>
		public bool PageViewModelLoaded(BasePageViewModel pageViewModelToCheck)
		{
			if (null == pageViewModelToCheck)
			{
				return false;
			}

			if (BindingContext == pageViewModelToCheck)
			{
				return true;
			}

			if (pageViewModelToCheck == this.Detail?.BindingContext)
			{
				return true;
			}

			var navigationPage = this.Detail as NavigationPage;
			if (null != navigationPage)
			{
				foreach (var checkPage in navigationPage.Navigation.NavigationStack)
				{
					if (checkPage.BindingContext == pageViewModelToCheck)
					{
						return true;
					}
				}
			}

			return false;
		}

		public bool PageLoaded(Page pageToCheck)
		{
			if (null == pageToCheck)
			{
				return false;
			}

			if (this == pageToCheck)
			{
				return true;
			}

			if (pageToCheck == this.Detail)
			{
				return true;
			}

			var navigationPage = this.Detail as NavigationPage;
			if (null != navigationPage)
			{
				foreach (var checkPage in navigationPage.Navigation.NavigationStack)
				{
					if (checkPage == pageToCheck)
					{
						return true;
					}
				}
			}

			return false;
		}

		public MainMasterDetailPage()
		{
			this.InitializeComponent();

			// The grid only copies the image height after loading ends, so sizes seen while the
			// image is still loading are not applied.
			this.logoImage.SizeChanged += (sender, e) =>
			{
				if (!logoImage.IsLoading)
				{
					logoGrid.HeightRequest = logoImage.Height;
				}
			};

			this.logoImage.PropertyChanged += (sender, e) =>
			{
				// A finished load can leave the size unchanged, so the grid is laid out again here
				// explicitly.
				if (e.PropertyName == "IsLoading" && !this.logoImage.IsLoading)
				{
					this.logoGrid.ForceLayout();
				}
			};

			// Each new NavigationOptions value from the binding context reaches OnPropertyChanged,
			// which rebuilds the menu cells.
			this.SetBinding(NavigationOptionsProperty, "NavigationOptions");
		}

		public async Task<bool> SetDetail(Page page)
		{
			var navPage = page as NavigationPage;
			// Any other kind of page is ignored, but the method still returns true.
			if (null != navPage)
			{
				await Util.BeginInvokeOnMainThreadAsync(() =>
				{
					((MasterDetailPage)Application.Current.MainPage).Detail = page;
					((MasterDetailPage)Application.Current.MainPage).IsPresented = false;
				});

				// Runs after the swap, so the refresh targets the page now shown.
				var refreshService = navPage.CurrentPage.BindingContext as IRefreshService;
				if (refreshService != null)
				{
					await refreshService.RefreshDelayAsync(SetIsActive: true);
				}
			}

			return true;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			MessagingCenter.Send<NavigationPage>(new NavigationPage(), "NavigationPageCreated");
		}

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			if (propertyName == "IsPresented")
			{
				// Setting false raises IsPresented again, but the check then fails, so it does not
				// loop.
				if (!this.IsActive && this.IsPresented)
					this.IsPresented = false;
			}
			else if (propertyName == "NavigationOptions" && BindingContext != null)
			{
				// Clearing first keeps repeated list assignments from stacking duplicate cells.
				this.navigationCells.Clear();

				foreach (var navigationCellViewModel in this.NavigationOptions)
				{
					var navigationCell = new NavigationCell { BindingContext = navigationCellViewModel };
					navigationCell.Tapped += (sender, e) =>
					{
						var cell = sender as NavigationCell;
						// CommandParameter holds the view model's NavigateCommand through the
						// binding set below, and it runs only if CanExecute allows it.
						if (cell != null && cell.CommandParameter.CanExecute(null))
						{
							cell.CommandParameter.Execute(null);
						}
					};

					navigationCell.SetBinding(NavigationCell.CommandParameterProperty, "NavigateCommand");
					navigationCell.SetBinding(NavigationCell.TextProperty, "Text");

					this.navigationCells.Add(navigationCell);
				}
			}
		}
	}
}
