/*
 * Builds the outbox screen's two-group list (items still to send and items already sent) for the
 * current user, and reacts when the outbox or the sync status changes. Refresh reads both sets
 * from an OutboxManager, wraps each record in a view model chosen by its stored type name, and
 * publishes the new groups on the main thread. The constructor creates the commands before the
 * first Refresh, because every row copies DeleteItemCommand at build time. Selecting a row loads
 * its object and pushes a read-only detail page for the types that have one. Deleting a row
 * removes the stored record and rebuilds both groups.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using PelnoTra.CustomViews;
using PelnoTra.Helpers;
using PelnoTra.Models;
using PelnoTra.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PelnoTra.ViewModels
{
    public class OutboxPageViewModel : QuipContentPageViewModel
    {
        /// <summary>
        /// Text for the sync-status label. Settings.OutboxLastSynced left at DateTime.MinValue
        /// means no sync has ever been recorded; any other value is shown as elapsed time through
        /// Util.GetElapsedTime.
        /// </summary>
        public string LastUpdated
        {
            get
            {
                if (Settings.OutboxLastSynced == DateTime.MinValue)
                {
                    return "No sync occured";
                }

                return "Last Synced: " + Util.GetElapsedTime(Settings.OutboxLastSynced);
            }
        }

        bool _isRefreshing;
        /// <summary>
        /// Raised through SetProperty; SyncOutbox sets it back to false when a sync ends.
        /// </summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }

        OutboxViewModel _selectedItem;
        /// <summary>
        /// The row the user picked. ItemSelected reads it and then sets it back to null.
        /// </summary>
        public OutboxViewModel SelectedItem
        {
            get { return _selectedItem; }
            set { SetProperty(ref _selectedItem, value); }
        }

        /// <summary>
        /// Replaced as a whole by Refresh rather than edited in place, so Refresh raises the change
        /// notification itself.
        /// </summary>
        public ObservableCollection<GroupedOutboxViewModel> OutboxModelList { get; set; }

        /// <summary>
        /// Rebuilds both groups from storage each time. It is called from the constructor, from
        /// DeleteItem and, through Task.Run, from the OutboxChanged message. It can therefore run
        /// off the UI thread, which is why only the final assignment is posted to the main thread.
        /// </summary>
        public void Refresh()
        {
            var outboxManager = new Managers.OutboxManager();

            var outgoingGroup = new GroupedOutboxViewModel() { Title = "Outgoing" };
            // Newest additions come first, and records with the same DateAdded are ordered by
            // earliest DateSubmitted. For example, records added at 10:00 and 09:00 list as 10:00
            // then 09:00. Two records both added at 10:00 and submitted at 10:05 and 10:02 list
            // the 10:02 one first.
            var outgoingOutboxModels = outboxManager.GetOutgoingModels(App.SessionManager.CurrentUser)
                .OrderByDescending(x => x.DateAdded)
                .ThenBy(x => x.DateSubmitted)
                .ToList();

            foreach (var newOutboxModel in outgoingOutboxModels)
            {
                OutboxViewModel outboxViewModel;

                // The wrapper is chosen by comparing the stored type-name string with each model
                // type's full name, checked in this order. A name that matches none of them falls
                // through to a plain OutboxViewModel.
                if (newOutboxModel.OutboxObjectTypeConverted == typeof(FormResponse).ToString())
                {
                    outboxViewModel = new FormResponseOutboxViewModel(newOutboxModel);
                }
                else if (newOutboxModel.OutboxObjectTypeConverted == typeof(Form).ToString())
                {
                    outboxViewModel = new FormOutboxViewModel(newOutboxModel);
                }
                else if (newOutboxModel.OutboxObjectTypeConverted == typeof(ServiceLog).ToString())
                {
                    outboxViewModel = new ServiceLogOutboxViewModel(newOutboxModel);
                }
                else if (newOutboxModel.OutboxObjectTypeConverted == typeof(TaskModel).ToString())
                {
                    outboxViewModel = new TaskModelOutboxViewModel(newOutboxModel);
                }
                else if (newOutboxModel.OutboxObjectTypeConverted == typeof(EquipmentNote).ToString())
                {
                    outboxViewModel = new EquipmentNoteOutboxViewModel(newOutboxModel);
                }
                else if (newOutboxModel.OutboxObjectTypeConverted == typeof(EquipmentTag).ToString())
                {
                    outboxViewModel = new EquipmentTagOutboxViewModel(newOutboxModel);
                }
                else if (newOutboxModel.OutboxObjectTypeConverted == typeof(Equipment).ToString())
                {
                    outboxViewModel = new EquipmentOutboxViewModel(newOutboxModel);
                }
                else if (newOutboxModel.OutboxObjectTypeConverted == typeof(EquipmentAssignment).ToString())
                {
                    outboxViewModel = new EquipmentAssignmentOutboxViewModel(newOutboxModel);
                }
                else if (newOutboxModel.OutboxObjectTypeConverted == typeof(EquipmentSpecifications).ToString())
                {
                    outboxViewModel = new EquipmentSpecificationsOutboxViewModel(newOutboxModel);
                }
                else if (newOutboxModel.OutboxObjectTypeConverted == typeof(ResourceModel).ToString())
                {
                    outboxViewModel = new ResourceModelOutboxViewModel(newOutboxModel);
                }
                else
                {
                    outboxViewModel = new OutboxViewModel(newOutboxModel);
                }

                if (outboxViewModel != null)
                {
                    // Each row gets the page's delete command so a row-level delete action routes
                    // back to DeleteItem. It would be null if Refresh ran before the constructor
                    // created the command.
                    outboxViewModel.DeleteItemCommand = DeleteItemCommand;
                    outgoingGroup.Add(outboxViewModel);
                }
            }

            // An empty group gets a single placeholder row with only TitleOverride set, so the
            // section still shows a message instead of disappearing.
            if (outgoingGroup.Count == 0)
            {
                OutboxViewModel emptyOutboxModel = new OutboxViewModel
                {
                    TitleOverride = "Outbox is up-to-date"
                };
                outgoingGroup.Add(emptyOutboxModel);
            }

            var sentGroup = new GroupedOutboxViewModel() { Title = "Sent" };
            // Same ordering and wrapper selection as the outgoing group, applied to records that
            // have already been sent.
            var sentOutboxModels = outboxManager.GetSentModels(App.SessionManager.CurrentUser)
                .OrderByDescending(x => x.DateAdded)
                .ThenBy(x => x.DateSubmitted)
                .ToList();

            foreach (var newOutboxModel in sentOutboxModels)
            {
                OutboxViewModel outboxViewModel;

                if (newOutboxModel.OutboxObjectTypeConverted == typeof(FormResponse).ToString())
                {
                    outboxViewModel = new FormResponseOutboxViewModel(newOutboxModel);
                }
                else if (newOutboxModel.OutboxObjectTypeConverted == typeof(Form).ToString())
                {
                    outboxViewModel = new FormOutboxViewModel(newOutboxModel);
                }
                else if (newOutboxModel.OutboxObjectTypeConverted == typeof(ServiceLog).ToString())
                {
                    outboxViewModel = new ServiceLogOutboxViewModel(newOutboxModel);
                }
                else if (newOutboxModel.OutboxObjectTypeConverted == typeof(TaskModel).ToString())
                {
                    outboxViewModel = new TaskModelOutboxViewModel(newOutboxModel);
                }
                else if (newOutboxModel.OutboxObjectTypeConverted == typeof(EquipmentNote).ToString())
                {
                    outboxViewModel = new EquipmentNoteOutboxViewModel(newOutboxModel);
                }
                else if (newOutboxModel.OutboxObjectTypeConverted == typeof(EquipmentTag).ToString())
                {
                    outboxViewModel = new EquipmentTagOutboxViewModel(newOutboxModel);
                }
                else if (newOutboxModel.OutboxObjectTypeConverted == typeof(Equipment).ToString())
                {
                    outboxViewModel = new EquipmentOutboxViewModel(newOutboxModel);
                }
                else if (newOutboxModel.OutboxObjectTypeConverted == typeof(EquipmentAssignment).ToString())
                {
                    outboxViewModel = new EquipmentAssignmentOutboxViewModel(newOutboxModel);
                }
                else if (newOutboxModel.OutboxObjectTypeConverted == typeof(EquipmentSpecifications).ToString())
                {
                    outboxViewModel = new EquipmentSpecificationsOutboxViewModel(newOutboxModel);
                }
                else if (newOutboxModel.OutboxObjectTypeConverted == typeof(ResourceModel).ToString())
                {
                    outboxViewModel = new ResourceModelOutboxViewModel(newOutboxModel);
                }
                else
                {
                    outboxViewModel = new OutboxViewModel(newOutboxModel);
                }

                if (outboxViewModel != null)
                {
                    outboxViewModel.DeleteItemCommand = DeleteItemCommand;
                    sentGroup.Add(outboxViewModel);
                }
            }

            // Placeholder for an empty sent group, built the same way as the outgoing one.
            if (sentGroup.Count == 0)
            {
                OutboxViewModel emptyOutboxModel = new OutboxViewModel
                {
                    TitleOverride = "No items sent"
                };
                sentGroup.Add(emptyOutboxModel);
            }

            // The new collection is fully built before it is published, so bound views never see a
            // half-filled list.
            ObservableCollection<GroupedOutboxViewModel> newOutboxModelViewModal = new ObservableCollection<GroupedOutboxViewModel>
            {
                outgoingGroup,
                sentGroup
            };

            // Assigning the property and raising PropertyChanged are posted to the main thread
            // because bindings update the UI, and Refresh may be running on a worker thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                OutboxModelList = newOutboxModelViewModal;
                OnPropertyChanged(nameof(OutboxModelList));
            });
        }

        public Command ItemSelectedCommand { get; private set; }
        public Command SyncOutboxCommand { get; private set; }
        public Command<OutboxViewModel> EditItemCommand { get; private set; }
        public Command<OutboxViewModel> DeleteItemCommand { get; private set; }

        /// <summary>
        /// The commands must exist before Refresh, which copies DeleteItemCommand into each row,
        /// and before UpdateCanExecute, which calls ChangeCanExecute on each of them.
        /// </summary>
        public OutboxPageViewModel(INavigation navigationService) : base(navigationService)
        {
            Navigation = navigationService;

            // Every command's CanExecute reads IsActive, so none can run while IsActive is false.
            ItemSelectedCommand = new Command(ItemSelected, () => { return IsActive; });
            SyncOutboxCommand = new Command(SyncOutbox, () => { return IsActive; });
            EditItemCommand = new Command<OutboxViewModel>(EditItem, (obj) => { return IsActive; });
            DeleteItemCommand = new Command<OutboxViewModel>(DeleteItem, (obj) => { return IsActive; });

            Refresh();

            // Each OutboxChanged message triggers a rebuild on a background task.
            MessagingCenter.Subscribe<Managers.OutboxManager>(this, "OutboxChanged", (manager) =>
            {
                // If the main page no longer reports this view model as loaded, the handler
                // unsubscribes itself and skips the refresh, so a page that has left stops
                // reacting to outbox changes.
                if (!(Application.Current.MainPage as MainMasterDetailPage).PageViewModelLoaded(this))
                {
                    MessagingCenter.Unsubscribe<Managers.OutboxManager>(this, "OutboxChanged");
                    return;
                }

                Task.Run(Refresh);
            });

            UpdateCanExecute();

            // A sync status update only re-raises LastUpdated, so the elapsed-time text is
            // recomputed. The lists themselves are not rebuilt here.
            MessagingCenter.Subscribe<SyncStatusUpdatedMessage>(this, "Updated", (sender) =>
            {
                OnPropertyChanged(nameof(LastUpdated));
            });
        }

        /// <summary>
        /// Calls the base version, then has every command re-query CanExecute so their enabled
        /// state follows the current IsActive value.
        /// </summary>
        protected override void UpdateCanExecute()
        {
            base.UpdateCanExecute();

            ItemSelectedCommand.ChangeCanExecute();
            SyncOutboxCommand.ChangeCanExecute();
            EditItemCommand.ChangeCanExecute();
            DeleteItemCommand.ChangeCanExecute();
        }

        /// <summary>
        /// LoadObject is called first so LoadedObject holds the real model. Each type check then
        /// sets the model's flags so nothing can be edited, added or deleted, and pushes the
        /// matching page. A type with no branch here pushes nothing and only clears the selection.
        /// </summary>
        async void ItemSelected()
        {
            if (SelectedItem != null)
            {
                SelectedItem.LoadObject();

                if (SelectedItem.OutboxObjectType == typeof(Form).ToString())
                {
                    if (SelectedItem.LoadedObject is Form form)
                    {
                        // For a stored Form, the page shows the form's FormResponse. The response
                        // is given a reference back to its Form before FormPage binds to it.
                        var formResponse = form.FormResponse;

                        formResponse.Form = form;
                        formResponse.IsReadOnly = true;
                        formResponse.IsEditable = false;
                        formResponse.IsAddable = false;
                        formResponse.IsDeletable = false;

                        var formResponseViewModel = new FormPageViewModel(Navigation)
                        {
                            EditableModel = formResponse
                        };

                        var formResponsePage = new FormPage
                        {
                            BindingContext = formResponseViewModel
                        };

                        await Navigation.PushAsync(formResponsePage);
                    }
                }

                // The branches are separate if statements rather than else-ifs. At most one
                // matches, because OutboxObjectType holds a single type name.
                if (SelectedItem.OutboxObjectType == typeof(FormResponse).ToString())
                {
                    if (SelectedItem.LoadedObject is FormResponse formResponse)
                    {
                        formResponse.IsReadOnly = true;
                        formResponse.IsEditable = false;
                        formResponse.IsAddable = false;
                        formResponse.IsDeletable = false;

                        var formResponseViewModel = new FormPageViewModel(Navigation)
                        {
                            EditableModel = formResponse
                        };

                        var formResponsePage = new FormPage
                        {
                            BindingContext = formResponseViewModel
                        };

                        await Navigation.PushAsync(formResponsePage);
                    }
                }

                if (SelectedItem.OutboxObjectType == typeof(TaskModel).ToString())
                {
                    if (SelectedItem.LoadedObject is TaskModel taskModel)
                    {
                        taskModel.IsEditable = false;
                        taskModel.IsAddable = false;
                        taskModel.IsDeletable = false;

                        var taskPageViewModel = new TaskPageViewModel(Navigation)
                        {
                            EditableModel = taskModel
                        };

                        var taskPage = new TaskPage
                        {
                            BindingContext = taskPageViewModel
                        };

                        await Navigation.PushAsync(taskPage);
                    }
                }

                if (SelectedItem.OutboxObjectType == typeof(ServiceLog).ToString())
                {
                    if (SelectedItem.LoadedObject is ServiceLog serviceLog)
                    {
                        serviceLog.IsEditable = false;
                        serviceLog.IsAddable = false;
                        serviceLog.IsDeletable = false;

                        var serviceLogPageViewModel = new ServiceLogPageViewModel(Navigation)
                        {
                            EditableModel = serviceLog
                        };

                        var serviceLogPage = new ServiceLogPage
                        {
                            BindingContext = serviceLogPageViewModel
                        };

                        await Navigation.PushAsync(serviceLogPage);
                    }
                }

                if (SelectedItem.OutboxObjectType == typeof(EquipmentNote).ToString())
                {
                    if (SelectedItem.LoadedObject is EquipmentNote equipmentNote)
                    {
                        equipmentNote.IsEditable = false;
                        equipmentNote.IsAddable = false;
                        equipmentNote.IsDeletable = false;

                        var equipmentNotePageViewModel = new EquipmentNotePageViewModel(Navigation)
                        {
                            EditableModel = equipmentNote
                        };

                        var equipmentNotePage = new EquipmentNotePage
                        {
                            BindingContext = equipmentNotePageViewModel
                        };

                        await Navigation.PushAsync(equipmentNotePage);
                    }
                }

                if (SelectedItem.OutboxObjectType == typeof(EquipmentTag).ToString())
                {
                    if (SelectedItem.LoadedObject is EquipmentTag equipmentTag)
                    {
                        equipmentTag.IsEditable = false;
                        equipmentTag.IsAddable = false;
                        equipmentTag.IsDeletable = false;

                        var equipmentTagPageViewModel = new EquipmentTagPageViewModel(Navigation)
                        {
                            EditableModel = equipmentTag
                        };

                        var equipmentTagPage = new EquipmentTagPage
                        {
                            BindingContext = equipmentTagPageViewModel
                        };

                        await Navigation.PushAsync(equipmentTagPage);
                    }
                }
            }

            // Runs whether or not a page was pushed, so SelectedItem is always null when
            // ItemSelected returns.
            SelectedItem = null;
        }

        /// <summary>
        /// Runs the static outbox sync and waits for it to finish.
        /// </summary>
        async void SyncOutbox()
        {
            try
            {
                new StartSyncTaskMessage();
                var cancel = new CancellationTokenSource();
                await Managers.OutboxManager.RunOutboxSync();
            }
            finally
            {
                // The finally block sets IsRefreshing back to false even if RunOutboxSync throws.
                IsRefreshing = false;
            }
        }

        async void EditItem(OutboxViewModel obj)
        {
            using (new IsActionHandler(this))
            {

            }
        }

        /// <summary>
        /// Looks up the stored record by the row's ID for the current user, deletes it, then
        /// rebuilds both groups so the row disappears.
        /// </summary>
        async void DeleteItem(OutboxViewModel obj)
        {
            using (new IsActionHandler(this))
            {
                var outboxManager = new Managers.OutboxManager();

                var outboxModel = outboxManager.GetModel(App.SessionManager.CurrentUser, obj.ID);
                outboxManager.DeleteOutboxModel(App.SessionManager.CurrentUser, outboxModel);

                Refresh();
            }
        }
    }
}
