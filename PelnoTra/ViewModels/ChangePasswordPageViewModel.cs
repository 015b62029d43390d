/*
 * Backs the change-password page, where three bound entry texts feed one confirm command that
 * passes them to the session manager and reports the outcome with dialogs. The command is enabled
 * only while IsActive is true. On success the fields are cleared and the app moves to the home
 * page through the main master-detail view model. On failure the returned error is shown, and the
 * entries keep their text so the user can retry.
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
    public class ChangePasswordPageViewModel : QuipContentPageViewModel
    {
        private string _title = "Change password";

        private string _currentPasswordEntryText = "";
        private string _newPasswordEntryText = "";
        private string _repeatNewPasswordEntry = "";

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

		public string CurrentPasswordEntryText
		{
			get
			{
				return this._currentPasswordEntryText;
			}
			set
			{
				SetProperty(ref this._currentPasswordEntryText, value);
			}
		}

		public string NewPasswordEntryText
		{
			get
			{
				return this._newPasswordEntryText;
			}
			set
			{
				SetProperty(ref this._newPasswordEntryText, value);
			}
		}

		public string RepeatNewPasswordEntry
		{
			get
			{
				return this._repeatNewPasswordEntry;
			}
			set
			{
				SetProperty(ref this._repeatNewPasswordEntry, value);
			}
		}

		public Command ChangePasswordConfirmCommand { get; }

		public ChangePasswordPageViewModel(INavigation navigationService) : base(navigationService)
        {
			Navigation = navigationService;
			// The can-execute predicate reads IsActive again each time the command is queried, so
			// the confirm button's enabled state follows that flag.
			ChangePasswordConfirmCommand = new Command(ChangePasswordConfirm, () => IsActive);
        }

        protected override void UpdateCanExecute()
        {
            base.UpdateCanExecute();

			// Without this call the command would keep its last can-execute answer after IsActive
			// changes.
			ChangePasswordConfirmCommand.ChangeCanExecute();
		}

        private async void ChangePasswordConfirm()
        {
			using (new IsActionHandler(this))
			{
				UserDialogs.Instance.ShowLoading("Loading", MaskType.None);

				// No checks happen here: the three texts are passed as typed, and a null Error in
				// the result is treated as success.
				var result = await App.SessionManager.ChangePassword(CurrentPasswordEntryText, NewPasswordEntryText, RepeatNewPasswordEntry);

				UserDialogs.Instance.HideLoading();

				if (result.Error == null)
				{
					await Dialogs.Success(new InfoModel() { Description = "Password changed successfully" });

					// Assigning through the properties raises change notifications, so the bound
					// entries are emptied on screen as well.
					CurrentPasswordEntryText = "";
					NewPasswordEntryText = "";
					RepeatNewPasswordEntry = "";

					MainMasterDetailPageViewModel mainModel = (Application.Current.MainPage).BindingContext as MainMasterDetailPageViewModel;

					// Runs the main page's home navigation command with no parameter to leave this
					// page.
					mainModel.homeNavCmd.Execute(null);
				}
				else
				{
					await Dialogs.ErrorAlert(result.Error);
				}
			}
		}
	}
}
