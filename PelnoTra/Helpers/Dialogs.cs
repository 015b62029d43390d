/*
 * Static wrappers around the Acr.UserDialogs alert and confirm dialogs. Each one waits until the
 * user dismisses the dialog; alerts then report true and confirms report the user's choice.
 */
using System.Threading.Tasks;
using PelnoTra.Models;
using Acr.UserDialogs;

namespace PelnoTra.Helpers
{
    public class Dialogs
    {
        public static async Task<bool> ErrorAlert(Error errorToDisplay)
        {
            // A null error still shows a dialog, with a generic unknown error in its place.
            if (errorToDisplay == null)
            {
                errorToDisplay = ErrorHelper.GenerateError(ErrorType.UNKNOWN,
                    "If this issue continues to occur, contact support");
            }
            string title;
            // NO_ERROR shows only the description as the title, while every other ID is prefixed
            // as "Error <numeric id>: ".
            if (errorToDisplay.ID == ErrorType.NO_ERROR)
            {
                title = errorToDisplay.Description;
            }
            else
            {
                title = "Error " + ((int) errorToDisplay.ID).ToString() + ": " + errorToDisplay.Description;
            }

            await UserDialogs.Instance.AlertAsync(errorToDisplay.Message, title);
            return true;
        }
        public static async Task<bool> InfoAlert(InfoModel infoToDisplay)
        {
            // The title carries the info ID and the body carries its description.
            await UserDialogs.Instance.AlertAsync(infoToDisplay.Description, "Info: " + infoToDisplay.ID.ToString());
            return true;
        }
        public static async Task<bool> SimpleAlert(string titleToDisplay, string messageToDisplay = "")
        {
            await UserDialogs.Instance.AlertAsync(messageToDisplay, titleToDisplay);
            return true;
        }
        public static async Task<bool> Success(InfoModel infoToDisplay)
        {
            await UserDialogs.Instance.AlertAsync(infoToDisplay.Description, "Success");
            return true;
        }

        public static async Task<bool> Confirm(InfoModel infoToDisplay)
        {
            return await UserDialogs.Instance.ConfirmAsync(infoToDisplay.Description, "Info: " + infoToDisplay.ID.ToString());
        }

        public static async Task<bool> ConfirmDelete(string infoToDisplay)
        {
            // Shows an empty message, the given text as the title and "Delete" as the accept
            // button label.
            return await UserDialogs.Instance.ConfirmAsync("", infoToDisplay, "Delete");
        }
    }
}
