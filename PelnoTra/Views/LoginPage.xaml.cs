using System;
using Xamarin.Forms;

namespace PelnoTra.Views
{
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
        }

        void Handle_usernameEntryCompleted(object sender, System.EventArgs e)
        {
            // When the username enter is pressed, focus on the password input.
            passwordEntry.Focus();
        }

        void Handle_passwordEntryCompleted(object sender, System.EventArgs e)
        {
            // When the password enter is pressed, execute the login command.
            if (loginButton.Command != null && loginButton.Command.CanExecute(null))
            {
                loginButton.Command.Execute(null);
            }
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the back button never leaves the
            // sign-in screen.
            return true;
        }
    }
}
