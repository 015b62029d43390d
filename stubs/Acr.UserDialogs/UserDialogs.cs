// Stand-in for Acr.UserDialogs: alerts and confirms go through Xamarin.Forms' DisplayAlert on the
// current main page; loading messages are printed with their end.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        None,
        Black
    }

    public interface IProgressDialog : IDisposable
    {
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);
        /// <summary>
        /// Here maskType is ignored and nothing appears on screen; the title is only written to the
        /// console, whereas the real library shows a native loading dialog.
        /// </summary>
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogsImplementation();
    }

    class UserDialogsImplementation : IUserDialogs
    {
        ProgressDialog loading;

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            return Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.DisplayAlert(title, message, okText ?? "OK"));
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            return Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.DisplayAlert(title, message, okText ?? "OK", cancelText ?? "Cancel"));
        }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            loading?.Hide();
            loading = new ProgressDialog(title);
            loading.Show();
        }

        public void HideLoading()
        {
            loading?.Hide();
            loading = null;
        }

        /// <summary>
        /// Here onCancel, cancelText and maskType are ignored, so no cancel button is offered,
        /// unlike the real library's progress dialog.
        /// </summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var dialog = new ProgressDialog(title);
            if (show)
            {
                dialog.Show();
            }
            return dialog;
        }
    }

    class ProgressDialog : IProgressDialog
    {
        readonly string title;

        public ProgressDialog(string title)
        {
            this.title = title ?? "Loading";
        }

        public bool IsShowing { get; private set; }

        public void Show()
        {
            if (!IsShowing)
            {
                IsShowing = true;
                Console.WriteLine($"[{title}]");
            }
        }

        public void Hide()
        {
            if (IsShowing)
            {
                IsShowing = false;
                Console.WriteLine($"[{title} done]");
            }
        }

        public void Dispose()
        {
            Hide();
        }
    }
}
