/*
 * View model for a page that creates, edits or shows one task, built on EditablePageViewModel by
 * re-typing its three model properties as TaskModel. A Refresher set up in the constructor fetches
 * task results, task types and the customer's users, either synchronously or asynchronously, into
 * a keyed dictionary. UpdateValue then copies those into bindable lists that back the pickers. A
 * change to CustomerUsersList re-raises BodyUserValueNotches, and a non-empty TypeOptions makes a
 * task type mandatory in validation. The title, dialog texts and deletion are specific to tasks,
 * and an unsaved task is stamped with its added time when a change to EditableModel is reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using PelnoTra.Models;
using PelnoTra.Helpers;

namespace PelnoTra.ViewModels
{
    public class TaskPageViewModel : EditablePageViewModel
    {
		List<NotchValue> _resultOptions;
		List<NotchValue> _typeOptions;
		List<UserCustomer> _customerUsersList;

		/// <summary>
		/// Hides the base property with a TaskModel-typed view. The getter casts with as, so a base
		/// model of another type reads as null.
		/// </summary>
		public new TaskModel ReadOnlyModel
		{
			get { return base.ReadOnlyModel as TaskModel; }
			set { base.ReadOnlyModel = value; }
		}

		public new TaskModel EditedModel
		{
			get { return base.EditedModel as TaskModel; }
			set { base.EditedModel = value; }
		}

		public new TaskModel EditableModel
		{
			get { return base.EditableModel as TaskModel; }
			set { base.EditableModel = value; }
		}

		/// <summary>
		/// Keys that link the dictionaries built by GetValue and GetValueAsync to the lookups in
		/// UpdateValue. Each key must be the same on both sides, or its data is ignored.
		/// </summary>
		string TaskResultsKey = "TaskResults";
		string TaskTypesKey = "TaskTypes";
		string CustomerUsersListValueKey = "CustomerUsersListValue";

		/// <summary>
		/// Example: a TaskGenus of "Job" with the submit button shown gives "Create job". A missing
		/// or blank genus falls back to "Task", giving "Edit task" in save mode. Submit is checked
		/// first, so it wins if both buttons are shown.
		/// </summary>
		public string Title
        {
            get
            {
                string titleString = UserCustomer?.TaskGenus;
                if (string.IsNullOrWhiteSpace(titleString)) { titleString = "Task"; }
                if (ShowSubmitButton) 
				{ 
					return string.Format("Create {0}", titleString.ToLower());
				}
                else if (ShowSaveButton)
                {
                    return string.Format("Edit {0}", titleString.ToLower());
                }
                else
                {
                    return titleString;
                }
            }
        }

		public List<NotchValue> ResultOptions
		{
			get { return _resultOptions; }
			set { SetProperty(ref _resultOptions, value); }
		}

		public List<NotchValue> TypeOptions
		{
			get { return _typeOptions; }
			set { SetProperty(ref _typeOptions, value); }
		}

        public DateTime DefaultDateTimeAdded
        {
            // This is evaluated on every read, so each binding gets the current local time rather
            // than one fixed value.
            get { return DateTime.Now; }
        }

		public List<NotchValue> PriorityNotches
        {
			// Builds a new five-step scale on each read, from Low (IntValue 5) to High (IntValue
			// 1), so a lower number means a higher priority. The two middle steps have a blank
			// DisplayValue, so only Low, Med and High get labels, while ReturnValue still names
			// all five.
			get
			{
				return new List<NotchValue>()
				{
					new NotchValue()
					{
						DisplayValue = "Low",
						ReturnValue = "Low",
						IntValue = 5,
						Color = Models.TaskColors.GetColor(5),
					},

					new NotchValue()
					{
						DisplayValue = "",
						ReturnValue = "Medium-Low",
						IntValue = 4,
						Color = Models.TaskColors.GetColor(4),
					},

					new NotchValue()
					{
						DisplayValue = "Med",
						ReturnValue = "Medium",
						IntValue = 3,
						Color = Models.TaskColors.GetColor(3),
					},

					new NotchValue()
					{
						DisplayValue = "",
						ReturnValue = "High-Medium",
						IntValue = 2,
						Color = Models.TaskColors.GetColor(2),
					},

					new NotchValue()
					{
						DisplayValue = "High",
						ReturnValue = "High",
						IntValue = 1,
						Color = Models.TaskColors.GetColor(1),
					},
				};
			}
        }

		public List<UserCustomer> CustomerUsersList
		{
			get { return _customerUsersList; }
			set { SetProperty(ref _customerUsersList, value); }
		}

        public List<NotchValue> BodyUserValueNotches
		{
			get 
			{ 
				// Each customer user becomes a notch holding its userID and Name. If
				// CustomerUsersList is null, an empty list goes on to the default helper.
				List<NotchValue> notchValueList = new List<NotchValue>();
				if (CustomerUsersList != null)
				{
					foreach (UserCustomer userCustomer in CustomerUsersList)
					{
						notchValueList.Add(new NotchValue() 
						{
							IntValue = userCustomer.userID, 
							DisplayValue = userCustomer.Name
						});
					}
				}

				TaskModel taskModel = this.EditableModel;
				if (taskModel != null)
				{
					// NotchValue.GetListWithDefault is given the task's current assignee ID and
					// name alongside the user notches.
					return NotchValue.GetListWithDefault(notchValueList, taskModel.AssignedToUserID, taskModel.AssignedToUserName);
				}
				else
				{
					// With no editable task loaded, the binding gets null instead of a list.
					return null;
				}
			}
        }

        public TaskPageViewModel(INavigation navigationService) : base(navigationService)
        {
            // The {0} in the success messages is a format placeholder for a reference value.
            SubmitConfirmTitle = "Submit task?";
            SubmitConfirmMessage = "Press OK to submit this task";
            SubmitSuccessMessage = "Task submission was successful.\n(Ref: {0})";
            SubmitOfflineMessage = "Task has been submitted offline and will be sent when data service is restored";

            SaveConfirmTitle = "Save task?";
            SaveConfirmMessage = "Press OK to save this task";
            SaveSuccessMessage = "Task save was successful.\n(Ref: {0})";
            SaveOfflineMessage = "Task has been saved offline and will be sent when data service is restored";

		    Navigation = navigationService;
		    SetupRefresh();
        }

        /// <summary>
        /// Returns the Error carried by the delete result. If there is no editable task, or the
        /// call returns null, a generic UNKNOWN error is returned instead.
        /// </summary>
        protected override async Task<Error> DeleteModel()
        {
			var taskModel = this.EditableModel;
			if (taskModel != null) 
			{
				UniversalModel result = await App.SessionManager.DeleteTaskModel(taskModel);
				if (result != null)
				{
					return result.Error;
				}
			}

			return Models.ErrorHelper.GenerateError(ErrorType.UNKNOWN);
		}

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // BodyUserValueNotches is computed from CustomerUsersList, so bindings to it must be
            // told to refresh whenever the list changes.
            if (propertyName == "CustomerUsersList")
            {
                OnPropertyChanged("BodyUserValueNotches");
            }

            if (propertyName == "EditableModel")
            {
                TaskModel taskModel = EditableModel;
                if (taskModel != null)
                {
                    // Only tasks without an ID get a timestamp, and only if none is set yet. This
                    // way a repeated EditableModel notification keeps the first time.
                    if (!taskModel.ID.HasValue)
                    {
                        // Not been saved or submitted yet
                        if (!taskModel.AddedDateTime.HasValue)
                        {
                            taskModel.AddedDateTime = DateTime.Now;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first rule that fails as a message, or null if the task passes. Checks run
        /// in order: title, then type, then closed-task fields. A type is required only after
        /// TypeOptions has loaded at least one entry.
        /// </summary>
        protected string ValidateTask(TaskModel task)
		{
			if (string.IsNullOrWhiteSpace(task.Title))
			{
				return "No task title provided";
			}

			if (TypeOptions != null && TypeOptions.Any())
			{
				if (!task.TaskTypeID.HasValue)
				{
					return "No task type provided";
				}
			}

			if (task.IsClosed)
			{
				if (!task.ClosedDateTime.HasValue)
				{
					return "Task is marked closed with no date closed";
				}

				if (!task.TaskResultID.HasValue)
				{
					return "Task is marked closed with no result provided";
				}
			}

			return null;
		}

		/// <summary>
		/// Checks this.EditableModel rather than the parameter. On failure it shows an alert and
		/// returns false; it returns true when no task is loaded.
		/// </summary>
		protected async override Task<bool> ValidateEditableModel(EditableModel editableModel)
		{
			var taskModel = this.EditableModel;
			if (taskModel != null)
			{
				string taskErrorMessage = ValidateTask(taskModel);
                if (!string.IsNullOrWhiteSpace(taskErrorMessage))
                {
                    await Dialogs.SimpleAlert("Task not completed", taskErrorMessage);
                    return false;
                }
			}

            return true;
		}

		void SetupRefresh()
		{
			// Connects both fetch paths and the apply step to the refresher stored in FullRefresh.
			FullRefresh = new Refresher(this)
							 {
								 Update = UpdateValue,
								 Get = GetValue,
								 GetAsync = GetValueAsync
							 };
		}

		protected async Task<BaseAPIModelDict> GetValueAsync()
		{
			var modelDict = new BaseAPIModelDict();
			var currentModel = this.EditableModel;
			if (currentModel != null)
			{
                // With no editing user customer ID, nothing is fetched and an empty dictionary is
                // returned.
                if (currentModel.EditingUserCustomer?.ID.HasValue == true)
                {
					var resultResponse = await App.SessionManager.GetAllTaskResultsAsync(currentModel.EditingUserCustomer.ID.Value);
					// The three requests are awaited one after another, not in parallel. Task
					// types are narrowed by the task's EquipmentID.
					var typeResponse = await App.SessionManager.GetAllTaskTypesAsync(currentModel.EditingUserCustomer.ID.Value, currentModel.EquipmentID);
					// Customer users are looked up by the task's CustomerID, not by the editing
					// user customer ID used above.
					var customerUsersListResponse = await App.SessionManager.GetAllCustomerUsersListAsync(EditableModel.CustomerID.Value);

					modelDict.Add(TaskResultsKey, resultResponse);
					modelDict.Add(TaskTypesKey, typeResponse);
					modelDict.Add(CustomerUsersListValueKey, customerUsersListResponse);
                }
			}

			return modelDict;
		}

		/// <summary>
		/// Synchronous version of GetValueAsync; it fills the same three keys under the same
		/// condition.
		/// </summary>
		protected BaseAPIModelDict GetValue()
		{
			var modelDict = new BaseAPIModelDict();
            var currentModel = this.EditableModel;
            if (currentModel != null)
            {
                if (currentModel.EditingUserCustomer?.ID.HasValue == true)
                {
                    var resultResponse = App.SessionManager.GetAllTaskResults(currentModel.EditingUserCustomer.ID.Value);
                    var typeResponse = App.SessionManager.GetAllTaskTypes(currentModel.EditingUserCustomer.ID.Value, currentModel.EquipmentID);
                    var customerUsersListResponse = App.SessionManager.GetAllCustomerUsersList(EditableModel.CustomerID.Value);

                    modelDict.Add(TaskResultsKey, resultResponse);
                    modelDict.Add(TaskTypesKey, typeResponse);
                    modelDict.Add(CustomerUsersListValueKey, customerUsersListResponse);
                }
            }

            return modelDict;
		}

		protected bool UpdateValue(BaseAPIModelDict newModel)
		{
			BaseAPIModel taskResultsResponse;
			// TryGetValue leaves the variable null when a key is absent, so the type checks below
			// skip it.
			newModel.TryGetValue(TaskResultsKey, out taskResultsResponse);
			BaseAPIModel taskTypesResponse;
			newModel.TryGetValue(TaskTypesKey, out taskTypesResponse);
			BaseAPIModel customerUsersListResponse;
			newModel.TryGetValue(CustomerUsersListValueKey, out customerUsersListResponse);

			// A missing entry, or a response that is not a UniversalModel, leaves that list
			// unchanged.
			if (taskResultsResponse is UniversalModel taskResultUniversalModel)
			{
				this.ResultOptions = taskResultUniversalModel.AllTaskResults;
			}

			if (taskTypesResponse is UniversalModel taskTypeUniversalModel)
			{
				this.TypeOptions = taskTypeUniversalModel.AllTaskTypes;
			}

			if (customerUsersListResponse is UniversalModel customerUniversalModel)
			{
				// Going through the property setter passes the change notification on to
				// BodyUserValueNotches.
				this.CustomerUsersList = customerUniversalModel.AllCustomerUsers;
			}

			// Always reports success, whatever was applied.
			return true;
		}
    }
}
