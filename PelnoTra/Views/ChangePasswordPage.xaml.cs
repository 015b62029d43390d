/*
 * Password change page that moves focus from the current-password entry to the new one, then to
 * the repeat entry, as each is completed.
 */
using System;
using Xamarin.Forms;
using PelnoTra.CustomViews;
using PelnoTra.ViewModels;

namespace PelnoTra.Views
{
    public partial class ChangePasswordPage : QuipContentPage
    {
        public ChangePasswordPage()
        {
            InitializeComponent();
        }

        void Handle_currentPasswordEntryCompleted(object sender, System.EventArgs e)
        {
            newPasswordEntry.Focus();
        }

        void Handle_newPasswordEntryCompleted(object sender, System.EventArgs e)
        {
            repeatNewPasswordEntry.Focus();
        }

        void Handle_repeatNewPasswordEntryCompleted(object sender, System.EventArgs e)
        {
            // Completing the last entry submits only when a command is bound and reports that it
            // can execute.
            if (changePasswordConfirmButton.Command != null && changePasswordConfirmButton.Command.CanExecute(null))
            {
                changePasswordConfirmButton.Command.Execute(null);
            }

        }
    }
}
