/*
 * Backs the account-creation page, which is shown modally. Five bound text fields feed a create
 * command, and a cancel command closes the modal. Both commands share the IsActive can-execute
 * predicate, and UpdateCanExecute refreshes them together. Create passes the fields to the session
 * manager. On success it shows an activation notice and pops the modal. On error it shows the
 * message and leaves the page open with its input.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Timers;
using Acr.UserDialogs;
using PelnoTra.CustomViews;
using PelnoTra.Helpers;
using PelnoTra.Models;
using Xamarin.Forms;

namespace PelnoTra.ViewModels
{
    public class CreateAccountPageViewModel : QuipContentPageViewModel
    {
        private string _title = "Create Account";

		/// <summary>
		/// Unlike the change-password fields, these start as null, so a field the user never
		/// touches reaches the session manager as null rather than an empty string.
		/// </summary>
		private string _firstnameText;
		private string _lastnameText;
		private string _usernameText;
		private string _passwordText;
		private string _repeatPasswordText;

        public string Title
        {
            get
            {
                return this._title;
            }
            set
            {
                SetProperty(ref this._title, value);
            }
		}

		public string FirstnameText
		{
			get
			{
				return this._firstnameText;
			}
			set
			{
				SetProperty(ref this._firstnameText, value);
			}
		}

		public string LastnameText
		{
			get
			{
				return this._lastnameText;
			}
			set
			{
				SetProperty(ref this._lastnameText, value);
			}
		}

		public string UsernameText
		{
			get
			{
				return this._usernameText;
			}
			set
			{
				SetProperty(ref this._usernameText, value);
			}
		}

		public string PasswordText
		{
			get
			{
				return this._passwordText;
			}
			set
			{
				SetProperty(ref this._passwordText, value);
			}
		}

		public string RepeatPasswordText
		{
			get
			{
				return this._repeatPasswordText;
			}
			set
			{
				SetProperty(ref this._repeatPasswordText, value);
			}
		}

		public Command CreateAccountCommand { get; }
		public Command CancelCommand { get; }

		public CreateAccountPageViewModel(INavigation navigationService) : base(navigationService)
        {
			// Both commands use the same predicate, so while IsActive is false neither create nor
			// cancel can run.
			CreateAccountCommand = new Command(CreateAccount, () => IsActive);
			CancelCommand = new Command(Cancel, () => IsActive);
        }

        protected override void UpdateCanExecute()
        {
            base.UpdateCanExecute();
            // Each command must be told separately; refreshing only one would leave the other's
            // button showing a stale enabled state.
            CreateAccountCommand.ChangeCanExecute();
            CancelCommand.ChangeCanExecute();
        }

        private async void CreateAccount()
        {
			// The using block disposes the handler whether the awaited calls complete or throw.
			using (new IsActionHandler(this))
			{
				UserDialogs.Instance.ShowLoading("Loading", MaskType.None);


				var result = await App.SessionManager.CreateAccount(FirstnameText, LastnameText, UsernameText, PasswordText, RepeatPasswordText);

				UserDialogs.Instance.HideLoading();

				if (result.Error == null)
				{
					// This is awaited before the modal is popped, so the pop runs only after the
					// dialog's task finishes.
					await Dialogs.Success(new InfoModel() { Description = "User account has been created successfully. Check your email for a link to activate your account and complete the process." });

					await Navigation.PopModalAsync();
				}
				else
				{
					await Dialogs.ErrorAlert(result.Error);
				}
			}
		}

		private async void Cancel()
		{
			using (new IsActionHandler(this))
			{
				// Closes the modal without sending anything to the session manager or clearing the
				// fields.
				await Navigation.PopModalAsync();
			}
		}
	}
}
