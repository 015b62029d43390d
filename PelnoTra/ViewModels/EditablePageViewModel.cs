/*
 * Base view-model for pages that show one model and let the user view, edit, submit, save or
 * delete it. The page's model is set through EditableModel, which keeps the given object as
 * ReadOnlyModel and makes a separate JSON copy in EditedModel. CurrentEditMode decides which of
 * the two the page sees and which action buttons appear. Changes to the model or the mode are
 * passed on as chained property-change notifications, so that bound titles, buttons and the back
 * command update. Submit and Save both send the model through an OutboxManager entry. Then they
 * report success, an offline cache, or an error, and pop the page.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PelnoTra.CustomViews;
using PelnoTra.Models;
using PelnoTra.Interfaces;
using Xamarin.Forms;
using PelnoTra.Managers;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Acr.UserDialogs;
using PelnoTra.Views;
using PelnoTra.Helpers;

namespace PelnoTra.ViewModels
{
    public abstract class EditablePageViewModel : RefreshContentPageViewModel
    {
        /// <summary>
        /// Context objects for the page; they are excluded from JSON serialization of the
        /// view-model itself.
        /// </summary>
        private Models.Equipment _equipment;
        [JsonIgnore] public Models.Equipment Equipment { get { return _equipment; } set { SetProperty(ref _equipment, value); } }
        private Models.Customer _customer;
        [JsonIgnore] public Models.Customer Customer { get { return _customer; } set { SetProperty(ref _customer, value); } }
        private Models.User _user;
        [JsonIgnore] public Models.User User { get { return _user; } set { SetProperty(ref _user, value); } }
        private Models.UserCustomer _userCustomer;
        [JsonIgnore] public Models.UserCustomer UserCustomer { get { return _userCustomer; } set { SetProperty(ref _userCustomer, value); } }

        /// <summary>
        /// The model as loaded. It is never edited in place; while not editing, the page shows this
        /// object.
        /// </summary>
        private EditableModel _readOnlyModel;
        public EditableModel ReadOnlyModel { get { return _readOnlyModel; } set { SetProperty(ref _readOnlyModel, value); } }
        /// <summary>
        /// The working copy shown while editing. SetEditable rebuilds it from ReadOnlyModel.
        /// </summary>
        private EditableModel _editedModel;
        public EditableModel EditedModel { get { return _editedModel; } set { SetProperty(ref _editedModel, value); } }

        /// <summary>
        /// Makes a deep copy by serializing ReadOnlyModel and deserializing it as its runtime type,
        /// so edits to EditedModel do not reach ReadOnlyModel until saved. Only members that
        /// Json.NET serializes are carried over into the copy.
        /// </summary>
        void SetEditable()
        {
            if ( ReadOnlyModel == null )
            {
                EditedModel = null;
                return;
            }
            var serialized = JsonConvert.SerializeObject(ReadOnlyModel);
            // Deserializing with GetType() keeps the subclass type, so derived view-models can
            // cast EditedModel back to their own model type.
            EditedModel = JsonConvert.DeserializeObject(serialized, ReadOnlyModel.GetType()) as EditableModel;
        }

        /// <summary>
        /// The model the page binds to: EditedModel in EDITING mode, otherwise ReadOnlyModel.
        /// Setting it replaces ReadOnlyModel and builds a fresh edit copy, so edits made earlier
        /// are dropped.
        /// </summary>
        public EditableModel EditableModel
        {
            get
            {
                if (CurrentEditMode == EditMode.EDITING)
                    return EditedModel;
                else
                    return ReadOnlyModel;
            }
            set
            {
                ReadOnlyModel = value;
                SetEditable();
                // Raising "EditableModel" starts the cascade in OnPropertyChanged that refreshes
                // Title and every Show*Button flag.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True when at least one action button is visible; it is renotified whenever any of the
        /// five button flags is raised.
        /// </summary>
        public bool ShowActionBar
        {
            get
            {
                return ShowDeleteButton || ShowEditButton || 
                    ShowSaveButton || ShowSubmitButton || ShowAddButton;
            }
        }

        /// <summary>
        /// Delete is offered only while viewing, and only for a model that reports itself
        /// deletable.
        /// </summary>
        public virtual bool ShowDeleteButton
        {
            get
            {
                if (EditableModel == null)
                    return false;
                else
                    return (CurrentEditMode == EditMode.VIEWING) && EditableModel.IsDeletable;


            }
        }
        public virtual bool ShowEditButton
        {
            get
            {
                if (EditableModel == null)
                    return false;
                else
                    return (CurrentEditMode == EditMode.VIEWING) && EditableModel.IsEditable;

            }
        }
        /// <summary>
        /// Save is shown in any mode other than VIEWING, and only for a model that already has an
        /// ID. Submit below covers the opposite case, where the model has no ID yet.
        /// </summary>
        public virtual bool ShowSaveButton
        {
            get
            {
                if (EditableModel == null)
                    return false;
                if (CurrentEditMode == EditMode.VIEWING)
                    return false;
                else
                    return EditableModel.ID.HasValue;
            }
        }

        public virtual bool ShowSubmitButton
        {
            get
            {
                if (EditableModel == null)
                    return false;
                if (CurrentEditMode == EditMode.VIEWING)
                    return false;
                else
                    return !EditableModel.ID.HasValue;
            }
        }

        public virtual bool ShowAddButton
        {
            get
            {
                if (EditableModel == null)
                    return false;
                else
                    return false;
            }
        }

        /// <summary>
        /// Setting the mode raises change notifications for EditableModel, BackCommand and all
        /// button flags, because each of them reads this value.
        /// </summary>
        private EditMode _currentEditMode;
        public EditMode CurrentEditMode { get { return _currentEditMode; } set { SetProperty(ref _currentEditMode, value); } }

        public virtual bool EditEnabled
        {
            get
            {
                return CurrentEditMode == EditMode.EDITING;
            }
        }

        private String _title;
        public String Title { get { return _title; } set { SetProperty(ref _title, value); } }

        /// <summary>
        /// Only the setter is protected, so subclasses may assign commands. AddCommand is not
        /// created in this class, which is why UpdateCanExecute null-checks it.
        /// </summary>
        public Command AddCommand { get; protected set; }
        public Command SubmitCommand { get; protected set; }
        public Command DeleteCommand { get; protected set; }
        public Command EditCommand { get; protected set; }
        public Command SaveCommand { get; protected set; }
        public Command UpdateLocationCommand { get; protected set; }
        public Command ClearLocationCommand { get; protected set; }

        /// <summary>
        /// BackCommand is only handed out while editing. Otherwise it is null, so the page can
        /// fall back to its default back behaviour.
        /// </summary>
        private Command _backCommand;
        /// <summary>
        /// The page is notified of this property on every mode change, so it sees the command
        /// appear when editing starts and see null again afterwards.
        /// </summary>
        public virtual Command BackCommand { get { if ( CurrentEditMode != EditMode.EDITING) return null;
                else
                    return _backCommand;
            } 
            private set
            {
                _backCommand = value;
                OnPropertyChanged();
            } }

        /// <summary>
        /// Texts for the submit and save dialogs that subclasses replace in their constructors. In
        /// the success messages, {0} is filled with the ID of the object returned after syncing.
        /// </summary>
        protected string SubmitConfirmTitle = "Submit item?";
        protected string SubmitConfirmMessage = "Press OK to submit this item";
        protected string SubmitSuccessMessage = "Item submission was successful.\n(Ref: {0})";
        protected string SubmitOfflineMessage = "Item has been submitted offline and will be sent when data service is restored";
        protected string SaveConfirmTitle = "Save item?";
        protected string SaveConfirmMessage = "Press OK to save this item";
        protected string SaveSuccessMessage = "Item save was successful.\n(Ref: {0})";
        protected string SaveOfflineMessage = "Item has been saved offline and will be sent when data service is restored";

        /// <summary>
        /// When false, Save skips ValidateEditableModel and goes straight to the confirmation
        /// dialog.
        /// </summary>
        protected bool ValidateOnSave = true;

        /// <summary>
        /// Background tasks keyed by the object they work on. StartLocationFinding stores one per
        /// position-tracked model and replaces any earlier entry for that model.
        /// </summary>
        private Dictionary<Object, Task> _runningTasks = new Dictionary<object, Task>();

        // constructor
        protected EditablePageViewModel(INavigation navigationService) :
            base(navigationService)
        {
            Navigation = navigationService;

            // Every command's can-execute test reads IsActive. UpdateCanExecute re-queries them
            // when that state may have changed.
            SubmitCommand = new Command(Submit, () =>
            {
                return IsActive;
            });
            DeleteCommand = new Command(Delete, () =>
            {
                return IsActive;
            });
            EditCommand = new Command(Edit, () =>
            {
                return IsActive;
            });
            SaveCommand = new Command(Save, () =>
            {
                return IsActive;
            });

            // Assigned through the private setter so that a change notification is raised for
            // BackCommand.
            BackCommand = new Command(Back, () =>
            {
                return IsActive;
            });

            UpdateLocationCommand = new Command(UpdateLocation, () =>
            {
                return IsActive;
            });
            ClearLocationCommand = new Command(ClearLocation, () =>
            {
                return IsActive;
            });
        }

        /// <summary>
        /// BackCommand goes through its getter, which returns null outside EDITING, so the back
        /// command's can-execute state is refreshed only while editing.
        /// </summary>
        protected override void UpdateCanExecute()
        {
            base.UpdateCanExecute();

            SubmitCommand.ChangeCanExecute();
            DeleteCommand.ChangeCanExecute();
            EditCommand.ChangeCanExecute();
            SaveCommand.ChangeCanExecute();

            AddCommand?.ChangeCanExecute();
            BackCommand?.ChangeCanExecute();
        }

        /// <summary>
        /// Static, with one slot: location lookups are run one at a time across all instances of
        /// this view-model type.
        /// </summary>
        private static SemaphoreSlim locationFindingLock = new SemaphoreSlim(1);

        /// <summary>
        /// Hook used by Submit, and by Save when ValidateOnSave is set; returning false stops the
        /// action before any dialog is shown. The default accepts everything.
        /// </summary>
        protected virtual async Task<Boolean> ValidateEditableModel(EditableModel editableModel)
        {
            return true;
        }

        /// <summary>
        /// Reads EditableModel once, so the location goes to whichever copy is current (the edit
        /// copy while editing). It returns without action if the model is not position-tracked or
        /// if the permission check fails.
        /// </summary>
        protected async void UpdateLocation()
        {
            var editableModel = EditableModel;
            if (!(editableModel is IPositionTracked positionTracked))
                return;

            if (!await PermissionRequests.LocationPermission(false))
                return;

            StartLocationFinding(positionTracked);
        }

        /// <summary>
        /// Clears the location on the currently shown model only; the other copy keeps its value.
        /// </summary>
        protected async void ClearLocation()
        {
            if (EditableModel is IPositionTracked positionTracked )
                positionTracked.SetLocation(null);
        }

        public Dictionary<Object, Task> RunningTasks
        {
            get { return _runningTasks; }
            set { SetProperty(ref _runningTasks, value); }
        }

        /// <summary>
        /// Schedules the lookup on the main thread and returns at once without awaiting it. Inside,
        /// the static lock is held for the whole lookup. The lookup asks for medium accuracy and
        /// allows up to 30 seconds. The result is written to the model only when a location comes
        /// back. Any exception leaves the model as it was, and the finally block always releases
        /// the lock. The method always returns true.
        /// </summary>
        protected bool StartLocationFinding(IPositionTracked positionTracked)
        {
            var task = Util.BeginInvokeOnMainThreadAsync(async () =>
            {
                await locationFindingLock.WaitAsync();
                try
                {
                    var location = await Xamarin.Essentials.Geolocation.GetLocationAsync(
                        new Xamarin.Essentials.GeolocationRequest(Xamarin.Essentials.GeolocationAccuracy.Medium) { Timeout = new TimeSpan(0, 0, 30) });

                    if (location != null)
                        positionTracked.SetLocation(location);
                }
                catch (Exception)
                {
                }
                finally
                {
                    locationFindingLock.Release();
                }
                return;
            });

            RunningTasks[positionTracked] = task;

            return true;
        }

        /// <summary>
        /// Chains dependent notifications. For example, switching CurrentEditMode to EDITING raises
        /// Title, each Show*Button flag, EditEnabled, BackCommand and EditableModel. Raising
        /// EditableModel then raises the button flags again, and each button flag raises
        /// ShowActionBar. Subclasses that override this still get the whole chain by calling the
        /// base first.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if ( propertyName == nameof(EditableModel))
            {
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(ShowSubmitButton));
                OnPropertyChanged(nameof(ShowDeleteButton));
                OnPropertyChanged(nameof(ShowEditButton));
                OnPropertyChanged(nameof(ShowSaveButton));
                OnPropertyChanged(nameof(ShowAddButton));
            }
            if (propertyName == nameof(CurrentEditMode))
            {
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(ShowSubmitButton));
                OnPropertyChanged(nameof(ShowDeleteButton));
                OnPropertyChanged(nameof(ShowEditButton));
                OnPropertyChanged(nameof(ShowSaveButton));
                OnPropertyChanged(nameof(ShowAddButton));
                OnPropertyChanged(nameof(EditEnabled));
                OnPropertyChanged(nameof(BackCommand));
                OnPropertyChanged(nameof(EditableModel));
            }


            if ( propertyName == nameof(ShowSubmitButton) ||
                propertyName == nameof(ShowDeleteButton) ||
                propertyName == nameof(ShowEditButton) ||
                propertyName == nameof(ShowSaveButton) ||
                propertyName == nameof(ShowAddButton) )
            {
                OnPropertyChanged(nameof(ShowActionBar));
            }

            // Subclass titles read UserCustomer, so the title is refreshed when it changes.
            if (propertyName == nameof(UserCustomer))
            {
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Hooks awaited just before the outbox entry is built. Subclasses can use them to adjust
        /// the model first.
        /// </summary>
        protected virtual async Task<bool> PreSubmitProcessing()
        {
            return true;
        }

        protected virtual async Task<bool> PreSaveProcessing()
        {
            return true;
        }

        /// <summary>
        /// Validates, asks for confirmation, then builds an outbox entry from EditableModel and
        /// syncs it. There are four outcomes. A missing response deletes the entry and shows an
        /// unknown error. Success shows the new ID and pops the page. A cachable error keeps the
        /// entry for later sending, shows the offline message and pops. Any other error deletes the
        /// entry and shows that error.
        /// </summary>
        async void Submit()
        {
            using (new IsActionHandler(this, true))
            {
                if (!await ValidateEditableModel(EditableModel))
                    return;
                if (await UserDialogs.Instance.ConfirmAsync(SubmitConfirmMessage, SubmitConfirmTitle, "OK", "Cancel"))
                {
                    UserDialogs.Instance.ShowLoading("Submitting", MaskType.Black);
                    await PreSubmitProcessing();
                    var outbox = new OutboxManager();
                    var outboxModel = outbox.CreateOutboxModel(App.SessionManager.CurrentUser, EditableModel);
                    // If the outbox entry cannot be created, this hides the loading overlay and
                    // returns.
                    if (outboxModel == null)
                    {
                        UserDialogs.Instance.HideLoading();
                        return;
                    }

                    // The navigation refresh message is sent as soon as the sync reports success,
                    // before the response is checked.
                    bool success = await outbox.SyncModel(outboxModel.ID);
                    var response = outboxModel.LoadedResponse;
                    if ( success )
                        MessagingCenter.Send((BasePageViewModel)this, "RefreshNavigation");
                    UserDialogs.Instance.HideLoading();
                    if (response == null)
                    {
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            outbox.DeleteOutboxModel(App.SessionManager.CurrentUser, outboxModel);
                            await PelnoTra.Helpers.Dialogs.ErrorAlert(ErrorHelper.GenerateError(ErrorType.UNKNOWN));
                        });
                        return;
                    }

                    var error = response.Error;
                    if ( success )
                    {
                        var model = outboxModel.LoadedObject as EditableModel;
                        await UserDialogs.Instance.AlertAsync(string.Format(SubmitSuccessMessage, model.ID), "Success", "OK");
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.PopAsync();
                        });
                        return;
                    }
                    else if ( error != null && ErrorHelper.IsCachableError(error.ID))
                    {
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            await UserDialogs.Instance.AlertAsync("*" + SubmitOfflineMessage, "Success*", "OK");
                            await Navigation.PopAsync();
                        });
                        return;
                    }
                    else
                    {
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            outbox.DeleteOutboxModel(App.SessionManager.CurrentUser, outboxModel);
                            await PelnoTra.Helpers.Dialogs.ErrorAlert(error);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Subclasses override this to delete their model; a null result means success. The default
        /// returns a NOT_YET_IMPLEMENTED error, so a subclass that does not override it always ends
        /// at the error alert.
        /// </summary>
        protected virtual async Task<Error> DeleteModel()
        {
            return ErrorHelper.GenerateError(ErrorType.NOT_YET_IMPLEMENTED);
        }
        async void Delete()
        {
            using (new IsActionHandler(this, true))
            {
                if (await UserDialogs.Instance.ConfirmAsync("This will discard all saved changes", "Delete saved form?", "Delete", "Cancel"))
                {
                    UserDialogs.Instance.ShowLoading("Deleting", MaskType.Black);
                    var error = await DeleteModel();
                    if (error == null)
                        MessagingCenter.Send((BasePageViewModel)this, "RefreshNavigation");
                    UserDialogs.Instance.HideLoading();
                    if (error == null)
                    {
                        await UserDialogs.Instance.AlertAsync("Delete success", "Form delete successful", "OK");
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.PopAsync();
                        });
                        return;
                    }
                    else
                    {
                        await PelnoTra.Helpers.Dialogs.ErrorAlert(error);
                    }
                }
            }
        }

        /// <summary>
        /// The copy is rebuilt before the mode changes, because the mode change raises
        /// EditableModel, which then reads EditedModel. Each edit therefore starts from the current
        /// ReadOnlyModel.
        /// </summary>
        async void Edit()
        {
            using (new IsActionHandler(this, true))
            {
                SetEditable();
                CurrentEditMode = EditMode.EDITING;
            }
        }

        /// <summary>
        /// Follows the same outbox flow as Submit. The difference is that a missing response is
        /// treated as failure and turned into an UNKNOWN error. That error then goes through the
        /// cachable check, like any other failure.
        /// </summary>
        async void Save()
        {
            using (new IsActionHandler(this, true))
            {
                if (ValidateOnSave)
                    if (!await ValidateEditableModel(EditableModel))
                        return;
                // Declining the confirmation returns before the loading overlay is shown, so there
                // is nothing to hide.
                if (!await UserDialogs.Instance.ConfirmAsync(SaveConfirmMessage, SaveConfirmTitle, "OK", "Cancel"))
                    return;
                UserDialogs.Instance.ShowLoading("Saving", MaskType.Black);
                await PreSaveProcessing();
                var outbox = new OutboxManager();
                var outboxModel = outbox.CreateOutboxModel(App.SessionManager.CurrentUser, EditableModel);
                // If the outbox entry cannot be created, this hides the loading overlay and
                // returns.
                if (outboxModel == null)
                {
                    UserDialogs.Instance.HideLoading();
                    return;
                }
                bool success = await outbox.SyncModel(outboxModel.ID);
                var response = outboxModel.LoadedResponse;
                if (response == null)
                    success = false;

                if (success)
                    MessagingCenter.Send((BasePageViewModel)this, "RefreshNavigation");
                UserDialogs.Instance.HideLoading();
                if (success)
                {
                    var model = outboxModel.LoadedObject as EditableModel;
                    await UserDialogs.Instance.AlertAsync(string.Format(SaveSuccessMessage, model.ID), "Success", "OK");
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PopAsync();
                    });
                    return;
                }
                else
                {
                    var error = response?.Error;
                    if ( error == null )
                        error = ErrorHelper.GenerateError(ErrorType.UNKNOWN);
                    if ( ErrorHelper.IsCachableError(error.ID))
                    {
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            await UserDialogs.Instance.AlertAsync("*" + SaveOfflineMessage, "Success*", "OK");
                            await Navigation.PopAsync();
                        });
                        return;
                    }
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        outbox.DeleteOutboxModel(App.SessionManager.CurrentUser, outboxModel);
                        await PelnoTra.Helpers.Dialogs.ErrorAlert(error);
                    });
                }
            }
        }

        /// <summary>
        /// While editing, asks before discarding. An existing model (one with an ID) goes back to
        /// VIEWING, which shows the untouched ReadOnlyModel again. A model that was never stored
        /// has no view to return to, so the page is popped. Outside editing, the page is popped
        /// straight away.
        /// </summary>
        protected virtual async void Back()
        {
            using (new IsActionHandler(this, true))
            {
                if (CurrentEditMode == EditMode.EDITING)
                {
                    bool result = await UserDialogs.Instance.ConfirmAsync("Unsaved changes will be lost", "Discard changes?", "Discard", "Cancel");
                    if (result)
                    {
                        if (EditableModel.ID.HasValue)
                            CurrentEditMode = EditMode.VIEWING;
                        else
                        {
                            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await Navigation.PopAsync();
                            });
                        }
                    }
                }
                else
                {
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PopAsync();
                    });
                }
            }
        }
    }
}
