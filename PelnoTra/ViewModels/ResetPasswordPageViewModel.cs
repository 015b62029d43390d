/*
 * Backs the password-reset page, which is shown modally. The reset command sends the entered
 * username to the session manager. On success it confirms that the email was sent and closes the
 * modal; on failure it shows the error and leaves the page open. Cancel closes the modal. Both
 * commands are enabled only while IsActive is true.
 */
using System;
using System.Threading.Tasks;
using PelnoTra.CustomViews;
using PelnoTra.Helpers;
using PelnoTra.Models;
using Xamarin.Forms;

namespace PelnoTra.ViewModels
{
    public class ResetPasswordPageViewModel : QuipContentPageViewModel
    {
        string _title = "Login";
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        string _usernameText;
        public string UsernameText
        {
            get { return _usernameText; }
            set { SetProperty(ref _usernameText, value); }
        }

        public Command ResetPasswordCommand { get; private set; }
        public Command CancelCommand { get; private set; }

        public ResetPasswordPageViewModel(INavigation navigationService) : base(navigationService)
        {
            Navigation = navigationService;

            // The command bodies are async lambdas that wait on the Task-returning methods,
            // because Command takes an Action.
            ResetPasswordCommand = new Command(async () => await ResetPassword(), () => { return IsActive; });
            CancelCommand = new Command(async () => await Cancel(), () => { return IsActive; });
        }

        protected override void UpdateCanExecute()
        {
            base.UpdateCanExecute();

            ResetPasswordCommand.ChangeCanExecute();
            CancelCommand.ChangeCanExecute();
        }

        /// <summary>
        /// The loading indicator stays up while SessionManager.ResetPassword runs. The result's
        /// Error field alone decides the outcome: null counts as success. The modal is popped only
        /// on success, after the confirmation dialog has been awaited. The method returns true on
        /// both paths.
        /// </summary>
        async Task<bool> ResetPassword()
        {
            using (new IsActionHandler(this))
            {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Loading");

                var result = await App.SessionManager.ResetPassword(UsernameText);

                if (result.Error == null)
                {
                    await Dialogs.Success(new InfoModel() {
                        Description = "Password reset email has been sent to the address provided"
                    });

                    await Navigation.PopModalAsync();
                }
                else
                {
					await Dialogs.ErrorAlert(result.Error);
                }

                // Runs after both the success path and the error path, once their dialogs have
                // been awaited.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }

			return true;
        }

        /// <summary>
        /// Pops the modal inside the IsActionHandler scope and returns true.
        /// </summary>
        async Task<bool> Cancel()
        {
            using (new IsActionHandler(this))
            {
				await Navigation.PopModalAsync();
			}

			return true;
        }

    }
}
