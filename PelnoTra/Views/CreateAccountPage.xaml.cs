/*
 * Code-behind that chains the account form's entries so that completing each one moves focus to
 * the next. Completing the last entry runs the confirm button's command, as a tap would.
 */
using System;
using Xamarin.Forms.Xaml;
using PelnoTra.ViewModels;

namespace PelnoTra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateAccountPage
    {
        public CreateAccountPage()
        {
            InitializeComponent();
        }

        private void Handle_firstnameEntryCompleted(object sender, System.EventArgs e)
        {
            lastNameEntry.Focus();
        }

        private void Handle_lastNameEntryCompleted(object sender, System.EventArgs e)
        {
            usernameEntry.Focus();
        }

        private void Handle_usernameEntryCompleted(object sender, System.EventArgs e)
        {
            passwordEntry.Focus();
        }

        private void Handle_passwordEntryCompleted(object sender, System.EventArgs e)
        {
            repeatPasswordEntry.Focus();
        }

        private void Handle_repeatPasswordEntryCompleted(object sender, System.EventArgs e)
        {
            // The button may have no command bound, so pressing Enter then does nothing instead of
            // throwing.
            if(createAccountConfirmButton.Command != null)
            {
                // Checking CanExecute stops the Enter key from running the command while the
                // button itself would be disabled.
                if (createAccountConfirmButton.Command.CanExecute(null))

                {
                    createAccountConfirmButton.Command.Execute(null);
                }
            }
        }
    }
}
