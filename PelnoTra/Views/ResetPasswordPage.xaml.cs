/*
 * Runs the confirm button's command when the username entry is completed, as if the button were
 * pressed.
 */
using System;

using PelnoTra.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelnoTra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPasswordPage : ContentPage
    {
        public ResetPasswordPage() : base()
        {
            InitializeComponent();
        }

        void Handle_usernameEntryCompleted(object sender, System.EventArgs e)
        {
            // Skips execution when no command is bound or CanExecute reports it disabled.
            if (resetPasswordConfirmButton.Command != null && resetPasswordConfirmButton.Command.CanExecute(null))
            {
                resetPasswordConfirmButton.Command.Execute(null);
            }
        }
    }
}
