/*
 * Shows an "Attachments" header with an Add button above a list of FileRecord rows, and lets the
 * user add, open, download and remove attachments. The list's ItemsSource is the FileRecords
 * bindable collection. It is re-applied whenever that property is replaced or the collection
 * raises CollectionChanged, so records added from the Add action sheet and removed by a row's
 * delete button refresh the rows. EditEnabled sets the Add button's visibility and, through a
 * per-row binding, each row's delete button. New files are created with the ids of
 * CreatingUserCustomer, so it must be set before Add is used.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;

using Xamarin.Essentials;

using Xamarin.Forms;

using Acr.UserDialogs;
using PelnoTra.CustomViews;
using PelnoTra.Helpers;
using PelnoTra.Layouts;
using PelnoTra.Models;

namespace PelnoTra.Controls
{
    public class FileRecordSelector : ContentView
    {
        private readonly Label label;
        private readonly Button addButton;
        /// <summary>
        /// Row container whose ItemTemplate builds one FileRecordView per FileRecord in
        /// FileRecords.
        /// </summary>
        private readonly StackListLayout fileRecordList;

        public static readonly BindableProperty CreatingUserCustomerProperty = BindableProperty.Create(
            "CreatingUserCustomer",
            typeof(UserCustomer),
            typeof(FileRecordSelector),
            null,
            BindingMode.OneWay);
        public UserCustomer CreatingUserCustomer
        {
            get { return (UserCustomer)GetValue(CreatingUserCustomerProperty); }
            set { SetValue(CreatingUserCustomerProperty, value); }
        }

        public static readonly BindableProperty ActionHandlerProperty = BindableProperty.Create(
           "ActionHandler",
           typeof(Object),
           typeof(FileRecordSelector),
           null,
           BindingMode.OneWay);
        public Object ActionHandler
        {
            get { return GetValue(ActionHandlerProperty); }
            set { SetValue(ActionHandlerProperty, value); }
        }

        public static readonly BindableProperty EditEnabledProperty = BindableProperty.Create(
           "EditEnabled",
           typeof(bool),
           typeof(FileRecordSelector),
           false,
           BindingMode.OneWay);
        public bool EditEnabled
        {
            get { return (bool)GetValue(EditEnabledProperty); }
            set { SetValue(EditEnabledProperty, value); }
        }

        /// <summary>
        /// Add appends to this collection and delete removes from it, so it must be non-null before
        /// either is used, and the owner sees the changes in its own collection.
        /// </summary>
        public static readonly BindableProperty FileRecordsProperty = BindableProperty.Create(
           "FileRecords",
           typeof(ObservableCollection<FileRecord>),
           typeof(FileRecordSelector),
           null,
           BindingMode.OneWay);
        public ObservableCollection<FileRecord> FileRecords
        {
            get { return (ObservableCollection<FileRecord>)GetValue(FileRecordsProperty); }
            set { SetValue(FileRecordsProperty, value); }
        }

        /// <summary>
        /// The currently subscribed collection and the exact delegate attached to it are kept,
        /// because -= only detaches a handler when given that same delegate instance.
        /// </summary>
        ObservableCollection<FileRecord> subscribedFileRecords;
        System.Collections.Specialized.NotifyCollectionChangedEventHandler fileRecordsChanged;

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // The handler moves from the collection assigned before to the new one, so a
            // collection that is later replaced no longer refreshes this control.
            if (propertyName == nameof(FileRecords))
            {
                // Rebinding the list before subscribing means a newly assigned collection shows at
                // once, without waiting for a change event.
                UpdateFileRecords();
                if (subscribedFileRecords != null)
                    subscribedFileRecords.CollectionChanged -= fileRecordsChanged;
                subscribedFileRecords = FileRecords;
                if (FileRecords != null)
                {
                    FileRecords.CollectionChanged += fileRecordsChanged = (sender, e) =>
                    {
                        UpdateFileRecords();
                    };
                }
            }

            // Only the Add button is updated here; the rows' delete buttons follow EditEnabled
            // through the binding set in the item template.
            if (propertyName == nameof(EditEnabled))
            {
                UpdateEditEnabled();
            }
        }

        private void UpdateFileRecords()
        {
            fileRecordList.ItemsSource = FileRecords;
        }

        private void UpdateEditEnabled()
        {
            addButton.IsVisible = EditEnabled;
        }

        public FileRecordSelector()
        {
            label = new Label
            {
                Text = "Attachments",
                VerticalOptions = LayoutOptions.Center
            };

            addButton = new Button
            {
                Text = "Add",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                Command = new Command(AddAttachment)
            };

            // Each platform gets its own icon file for the Add button.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                addButton.Image = "ic_add.png";
            }
            else
            {
                addButton.Image = "ic_add_black_24dp.png";
            }


            var TopHorizontalStackLayout = new StackLayout
            {
                Orientation = Xamarin.Forms.StackOrientation.Horizontal,
                Children = { label, addButton }
            };

            fileRecordList = new StackListLayout
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    var view = new FileRecordView();
                    view.SetBinding(FileRecordView.TextProperty, "Filename");
                    view.SetBinding(FileRecordView.DetailTextProperty, "FileSize");
                    view.SetBinding(FileRecordView.DownloadProgressProperty, "FileDownloadProgress");
                    view.SetBinding(FileRecordView.DownloadDetailTextProperty, "FileDownloadState");
                    // A long press only downloads, through DownloadFileRecord, while a tap opens
                    // the file through ViewFileRecord with this control passed as the action
                    // handler.
                    view.LongClicked = new Command<FileRecord>(DownloadFileRecord);
                    view.Clicked = new Command<FileRecord>(arg =>
                    {
                        ViewFileRecord(arg, this);
                    });
                    view.DeleteClicked = new Command<FileRecord>(DeleteFileRecord);
                    // The binding source is this control, not the row's FileRecord binding
                    // context, so delete buttons appear and hide together with the Add button.
                    view.SetBinding(FileRecordView.ShowDeleteButtonProperty, new Binding(EditEnabledProperty.PropertyName, BindingMode.Default, null, null, null, this));
                    return view;
                })
            };

            var container = new StackLayout
            {
                Children = { TopHorizontalStackLayout, fileRecordList }
            };

            // At construction FileRecords is still null and EditEnabled is false, so the list
            // starts empty and the Add button hidden until values are bound.
            UpdateFileRecords();
            UpdateEditEnabled();
            Content = container;
        }

        /// <summary>
        /// Picks a source in order: a local file opens directly; offline, the cached copy opens or
        /// an alert is shown; an in-progress download is left alone; a non-cachable record is
        /// downloaded and then opened; otherwise the cached copy opens, or the download starts if
        /// the copy is missing. Without storage permission nothing happens.
        /// </summary>
        public static async void ViewFileRecord(FileRecord fileRecord, object actionHandler)
        {
            if (await PermissionRequests.StoragePermission(false))
            {
                if (fileRecord.IsLocal)
                { // If it's local, just open the file. (if permissions allow)
                    using (new IsActionHandler(actionHandler, true, false))
                    {
                        Files.OpenFile(fileRecord.FullURL);
                    }
                    return;
                }

                string cacheFilePath = fileRecord.CachePath;

                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    // Check if file exists in cache and open it.
                    if (File.Exists(cacheFilePath))
                    {
                        Files.OpenFile(cacheFilePath);
                    }
                    else
                    {
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Return online and try again", "File not downloaded", "OK");
                    }
                    return;
                }

                // A status in [0, 1) means a download is under way, so a second request is
                // skipped: 0.4 returns here, while null, 1 or a negative value carries on.
                double? downloadStatus = App.SessionManager.DownloadFileStatus(fileRecord);
                if (downloadStatus != null && downloadStatus >= 0 && downloadStatus < 1)
                {
                    return;
                }

                if (!fileRecord.IsCachable)
                {
                    using (new IsActionHandler(actionHandler, true, true))
                    {
                        // After downloading with true, the file is looked for at CachePath; if it
                        // is not there, the user gets a download-failure alert instead.
                        await App.SessionManager.DownloadFile(fileRecord, true);
                        if (File.Exists(cacheFilePath))
                        {
                            Files.OpenFile(cacheFilePath);
                        }
                        else
                        {
                            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("An unknown error occured while downloading the file", "Download failure", "OK");
                        }
                    }
                    return;
                }

                // Check if fileExists
                if (!File.Exists(cacheFilePath))
                {
                    // The file is only fetched here and is not opened in this call; another tap
                    // opens it once it is in the cache.
                    await App.SessionManager.DownloadFile(fileRecord, false);
                }
                else
                {
                    using (new IsActionHandler(actionHandler, true, false))
                    {
                        Files.OpenFile(cacheFilePath);
                    }
                }
            }
        }

        /// <summary>
        /// Used for long press: with storage permission it downloads the record without the cache,
        /// connectivity or progress checks that ViewFileRecord makes.
        /// </summary>
        public static async void DownloadFileRecord(FileRecord fileRecord)
        {
            if (await PermissionRequests.StoragePermission(false))
            {
                await App.SessionManager.DownloadFile(fileRecord, true);
            }
        }

        /// <summary>
        /// Records flagged IsDynamic are refused with an alert. Others are removed from
        /// FileRecords, and its CollectionChanged handler refreshes the list.
        /// </summary>
        private void DeleteFileRecord(FileRecord fileRecord)
        {
            using (new IsActionHandler(this, true, false))
            {
                if (fileRecord.IsDynamic)
                {
                    Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Cannot delete dynamically attached file record", "Cannot delete file record", "OK");
                    return;
                }
                FileRecords.Remove(fileRecord);
            }
        }

        /// <summary>
        /// The action sheet's buttons are the dictionary keys, and the chosen label is mapped back
        /// to its command. Dismissing the sheet gives null, which returns just like Cancel.
        /// </summary>
        private async void AddAttachment()
        {
            using (new IsActionHandler(this, true, false))
            {
                var addFileOptions = new System.Collections.Generic.Dictionary<string, Command>();
                addFileOptions.Add("Take photo", new Command(TakePhoto));
                addFileOptions.Add("Add photo", new Command(AddPhoto));
                addFileOptions.Add("Add file", new Command(AddFile));

                string cancelText = "Cancel";
                var stringResult = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("Add attachment", cancelText, null, System.Linq.Enumerable.ToArray(addFileOptions.Keys));

                if (stringResult == null || stringResult == cancelText)
                {
                    return;
                }

                addFileOptions.TryGetValue(stringResult, out Command addFileCommand);

                if (addFileCommand != null && addFileCommand.CanExecute(null))
                {
                    addFileCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// A null record means nothing was added. A record that carries Error is not appended;
        /// instead the file-size-limit alert is posted to the main thread after a 500 ms delay.
        /// </summary>
        private async void AddFile()
        {
            FileRecord fileRecord = await Files.AddFile(CreatingUserCustomer.userID, CreatingUserCustomer.CustomerID, CreatingUserCustomer.ID);
            if (fileRecord != null)
            {
                if (fileRecord.Error == null)
                {
                    FileRecords.Add(fileRecord);
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await Task.Delay(500);
                        await Dialogs.ErrorAlert(ErrorHelper.GenerateError(ErrorType.FILE_SIZE_LIMIT, null));
                    });
                }
            }
        }

        private async void AddPhoto()
        {
            // Unlike AddFile, there is no Error check: any non-null record is appended.
            FileRecord fileRecord = await Files.AddPhoto(CreatingUserCustomer.userID, CreatingUserCustomer.CustomerID, CreatingUserCustomer.ID);
            if (fileRecord != null)
            {
                FileRecords.Add(fileRecord);
            }
        }

        private async void TakePhoto()
        {
            // Like AddPhoto, any non-null record returned is appended without an Error check.
            FileRecord fileRecord = await Files.TakePhoto(CreatingUserCustomer.userID, CreatingUserCustomer.CustomerID, CreatingUserCustomer.ID);
            if (fileRecord != null)
            {
                FileRecords.Add(fileRecord);
            }
        }
    }
}
