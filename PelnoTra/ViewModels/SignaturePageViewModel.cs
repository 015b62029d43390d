/*
 * Backs a signature capture page where SignatureImageStream and RefreshCommand are assigned from
 * outside this class. Confirm executes RefreshCommand, then SaveSignatureToFile awaits the stream,
 * crops it through IImageService and writes a PNG under the app data Photos folder. After saving,
 * Confirm stores a PhotoRecord whose Source is the relative path, raises SignatureChanged so a
 * listener can read photoRecord, and pops the page. Cancel only pops the page.
 */
using PelnoTra.CustomViews;
using PelnoTra.Enums;
using PelnoTra.Helpers;
using PelnoTra.Interfaces;
using PelnoTra.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PelnoTra.ViewModels
{
    public class SignaturePageViewModel : QuipContentPageViewModel
    {
        public FormResponseData ResponseData;

        string _title = "Signature";

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public PhotoRecord photoRecord;

        Task<System.IO.Stream> _signatureImageStream;
        public Task<System.IO.Stream> SignatureImageStream
        {
            get { return _signatureImageStream; }
            set { SetProperty(ref _signatureImageStream, value); }
        }


        /// <summary>
        /// The field has no default value, so Confirm depends on it being set before it runs.
        /// </summary>
        Command _refreshCommand;

        public Command CancelCommand { get; private set; }
        public Command ConfirmCommand { get; private set; }
        public Command RefreshCommand
        {
            get { return _refreshCommand; }
            set { SetProperty(ref _refreshCommand, value); }
        }

        public SignaturePageViewModel(INavigation navigationService) : base(navigationService)
        {
            // Assigns Navigation again here, after the base constructor has already received the
            // same service.
            Navigation = navigationService;

            CancelCommand = new Command(Cancel, () => IsActive);
            ConfirmCommand = new Command(Confirm, () => IsActive);
        }

        protected override void UpdateCanExecute()
        {
            base.UpdateCanExecute();

            CancelCommand.ChangeCanExecute();
            ConfirmCommand.ChangeCanExecute();
        }

        async void Cancel()
        {
            using (new IsActionHandler(this, true))
            {
                await Navigation.PopAsync();
            }
        }

        public event EventHandler SignatureChanged;

        protected async void Confirm()
        {
            using (new IsActionHandler(this, true))
            {
                // RefreshCommand is executed without a null check, so an unassigned command throws
                // here before anything is saved.
                RefreshCommand.Execute(true);

                string fileExport = await SaveSignatureToFile();

                // When saving returns null, Source is null and the event still fires.
                photoRecord = new PhotoRecord() { Source = fileExport };

                SignatureChanged?.Invoke(this, EventArgs.Empty);

                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Returns a path relative to AppDataDirectory, for example
        /// Photos/signature_&lt;guid&gt;.png, so consumers must combine it with that directory. The
        /// result is null when no task is set, when the task yields a null stream, or when
        /// CropWhiteSpace returns null.
        /// </summary>
        async Task<string> SaveSignatureToFile()
        {
            if (SignatureImageStream != null)
            {
                var signatureStream = await SignatureImageStream;
                if (signatureStream != null)
                {
                    // A new GUID on each save keeps the file names distinct.
                    string rawImageFileName = String.Format("signature_{0}.png", Guid.NewGuid());
                    string rawImageFolderPath = FileSystem.AppDataDirectory;
                    string rawImageSubPath = "Photos";
                    // CreateDirectory does nothing when the folder already exists, so it is safe
                    // to call on every save.
                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(rawImageFolderPath, rawImageSubPath));
                    using (var stream = System.IO.File.Open(System.IO.Path.Combine(rawImageFolderPath, rawImageSubPath, rawImageFileName), System.IO.FileMode.OpenOrCreate))
                    {
                        byte[] bytesSigImage;
                        using (var memoryStream = new System.IO.MemoryStream())
                        {
                            // The image is buffered fully into a byte array because CropWhiteSpace
                            // takes and returns bytes rather than a stream.
                            signatureStream.CopyTo(memoryStream);
                            bytesSigImage = memoryStream.ToArray();
                        }
                        signatureStream.Dispose();
                        byte[] bytes = DependencyService.Get<IImageService>().CropWhiteSpace(bytesSigImage);
                        if (bytes == null) { return null; }
                        stream.Write(bytes, 0, bytes.Length);
                    }
                    return System.IO.Path.Combine(rawImageSubPath, rawImageFileName);
                }
            }
            return null;
        }
    }
}
