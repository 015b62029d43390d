/*
 * Backs a login screen with bound username and password text and three commands (sign in, create
 * account, reset password), each enabled only while IsActive is true. UpdateCanExecute re-queries
 * all three so bound controls follow IsActive changes. Signing in asks App.SessionManager for a
 * user, then shows the main page, dismisses this modal page, or shows the error. The other two
 * commands push a modal page whose view model shares this Navigation.
 */
using PelnoTra.CustomViews;
using PelnoTra.Interfaces;
using PelnoTra.ViewModels;
using PelnoTra.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PelnoTra.ViewModels
{
	public class LoginPageViewModel : QuipContentPageViewModel
	{
		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				SetProperty(ref _title, value, nameof(Title));
			}
		}
		string _title = "Login";

		public string UsernameText
		{
			get
			{
				return _usernameText;
			}
			set
			{
				SetProperty(ref _usernameText, value, nameof(UsernameText));
			}
		}
		string _usernameText;

		public string PasswordText
		{
			get
			{
				return _passwordText;
			}
			set
			{
				SetProperty(ref _passwordText, value, nameof(PasswordText));
			}
		}
		string _passwordText;

		public Command LoginCommand { get; private set; }
		public Command CreateAccountCommand { get; private set; }
		public Command ResetPasswordCommand { get; private set; }

		ILoginManager _loginManager;

		/// <summary>
		/// Initializes a new instance of the <see cref="LoginPageViewModel" /> class.
		/// </summary>
		public LoginPageViewModel(INavigation navigationService, ILoginManager loginManager) : base(navigationService)
		{
			Navigation = navigationService;

			_loginManager = loginManager;

			LoginCommand = new Command(async () =>
				await Login(), () => IsActive);
			CreateAccountCommand = new Command(async () =>
				await CreateAccount(), () => IsActive);
			ResetPasswordCommand = new Command(async () =>
				await ResetPassword(), () => IsActive);
		}


		/// <summary>
		/// Updates the can execute.
		/// </summary>
		protected override void UpdateCanExecute()
		{
			base.UpdateCanExecute();

			LoginCommand.ChangeCanExecute();
			CreateAccountCommand.ChangeCanExecute();
			ResetPasswordCommand.ChangeCanExecute();
		}

		/// <summary>
		/// The sign-in work is queued on the main thread and not awaited, so this returns true at
		/// once, before GetUser finishes.
		/// </summary>
		async Task<bool> Login()
		{
			MainThread.BeginInvokeOnMainThread(async () =>
			{
				using (new CustomViews.IsActionHandler(this))
				{
					var loadingIndicator = Acr.UserDialogs.UserDialogs.Instance.Loading("Signing in...", null, null, false);
					loadingIndicator.Show();

					// Read before GetUser so the comparison below uses the user ID from before
					// this sign-in.
					long? PreviousUserID = App.SessionManager.PreviousUserID;

					var user = await App.SessionManager.GetUser(UsernameText, PasswordText);

					loadingIndicator.Hide();
					loadingIndicator.Dispose();

					if (user.Error == null)
					{
						// With previous ID null and new ID 5 they differ, so the main page is
						// shown after a refresh; with the same ID the login modal is just popped.
						if (user.ID != PreviousUserID)
						{
							await _loginManager.ShowMainPage(WaitForRefresh: true);
							return;
						}

						await Navigation.PopModalAsync(true);
					}
					else
					{
						await Helpers.Dialogs.ErrorAlert(user.Error);
					}
				}
			});

			return true;
		}

		async Task<bool> CreateAccount()
		{
			// Here the handler scope stays open until the awaited modal push completes.
			using (new CustomViews.IsActionHandler(this))
			{
				await Helpers.Util.BeginInvokeOnMainThreadAsync(async () =>
				{
					await Navigation.PushModalAsync(new CreateAccountPage
					{
						BindingContext = new CreateAccountPageViewModel(Navigation)
					});
				});
			}

			return true;
		}

		async Task<bool> ResetPassword()
		{
			using (new CustomViews.IsActionHandler(this))
			{
				await Helpers.Util.BeginInvokeOnMainThreadAsync(async () =>
				{
					await Navigation.PushModalAsync(new ResetPasswordPage
					{
						BindingContext = new ResetPasswordPageViewModel(Navigation)
					});
				});
			}

			return true;
		}
	}

}
