/*
 * View model for a page that fills in one FormResponse: it shows the response's elements, decides
 * from the response's flags and the edit mode whether delete, submit and save are offered, and
 * sends signature capture to a separate page. Element data arrives through a Refresher whose Get
 * and GetAsync delegates fetch every form element from the session manager under FormElementsKey.
 * UpdateValue then pairs each element with its response data, puts the list on ReadOnlyModel and
 * makes that the EditableModel. Setting EditableModel goes through OnPropertyChanged, which picks
 * the edit mode, rebuilds FormElements and may start location finding. Save and submit first wait
 * for RunningTasks, then mark whether the response is only presubmitted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using PelnoTra.CustomViews;
using PelnoTra.Helpers;
using PelnoTra.Interfaces;
using PelnoTra.Models;
using PelnoTra.Views;
using Realms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PelnoTra.ViewModels
{
	public class FormPageViewModel : EditablePageViewModel
	{
		/// <summary>
		/// Hides the base property with a FormResponse-typed view; the `as` cast makes the getter
		/// return null when the stored model is some other type.
		/// </summary>
		public new FormResponse ReadOnlyModel
		{
			get => base.ReadOnlyModel as FormResponse;
			set => base.ReadOnlyModel = value;

		}

		public new FormResponse EditedModel
		{
			get => base.EditedModel as FormResponse;
			set => base.EditedModel = value;
		}

		public new FormResponse EditableModel
		{
			get => base.EditableModel as FormResponse;
			set => base.EditableModel = value;
		}

		/// <summary>
		/// Null when there is no model or the model has no Form.
		/// </summary>
		public string Title
		{
			get
			{
				return EditableModel?.Form?.Name;
			}
		}

		/// <summary>
		/// Only a change to EditableModel does extra work; the nested call for Info enters this
		/// method again under another name, so it does not loop.
		/// </summary>
		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			if (propertyName == nameof(EditableModel))
			{
				// A response marked read-only (queued in the outbox, or finished) is shown for reading only.
				if (EditableModel?.IsReadOnly == true)
				{
					CurrentEditMode = EditMode.READING;
				}
				SetFormElements();
				OnPropertyChanged(nameof(Info));

				// Runs after the read-only check above, so a read-only response that was just
				// switched to READING never starts location finding.
				if (EditableModel != null && EditableModel.IsEditable && CurrentEditMode == EditMode.EDITING)
				{
					if (EditableModel is IPositionTracked positionTracked)
					{
						StartLocationFinding(positionTracked);
					}
				}
			}
		}

		/// <summary>
		/// Delete is offered only for a response that was saved for later, which is the flag
		/// PreSaveProcessing sets.
		/// </summary>
		public override bool ShowDeleteButton
		{
			get
			{
				if (EditableModel == null)
				{
					return false;
				}
				return EditableModel is FormResponse formResponse && formResponse.IsPresubmitted;

			}
		}

		/// <summary>
		/// Outside reading mode this is true unless the response has a Form that is not
		/// submittable; a response with no Form still shows Submit.
		/// </summary>
		public override bool ShowSubmitButton
		{
			get
			{
				if (EditableModel == null)
				{
					return false;
				}
				if (CurrentEditMode == EditMode.READING)
				{
					return false;
				}
				return !(EditableModel is FormResponse formResponse) || formResponse.Form == null || formResponse.Form.IsSubmittable;
			}
		}

		/// <summary>
		/// Unlike Submit, a missing Form hides Save unless the response was already presubmitted.
		/// </summary>
		public override bool ShowSaveButton
		{
			get
			{
				if (EditableModel == null)
				{
					return false;
				}
				if (CurrentEditMode == EditMode.READING)
				{
					return false;
				}
				if ((EditableModel is FormResponse formResponse))
				{
					return formResponse.IsPresubmitted || (formResponse.Form != null && formResponse.Form.IsSavable);
				}
				return false;
			}
		}

		public string Info
		{
			get
			{
				if (EditableModel is FormResponse formResponse && formResponse.Form != null)
				{
					return formResponse.Form.Info;
				}
				return null;
			}
		}

		public Command<FormResponseData> SignatureTappedCommand { get; private set; }

		private ObservableCollection<FormResponseData> _formElements;
		/// <summary>
		/// While unset, the getter hands out a new empty collection on each read, so bindings never
		/// see null, but nothing added to that collection is kept.
		/// </summary>
		public ObservableCollection<FormResponseData> FormElements
		{
			get
			{
				if (_formElements == null)
				{
					return new ObservableCollection<FormResponseData>();
				}
				return _formElements;
			}

			set
			{
				_formElements = value;
				OnPropertyChanged(nameof(FormElements));
			}
		}

		/// <summary>
		/// The same key is written by GetValue and GetValueAsync and read by UpdateValue.
		/// </summary>
		private string FormElementsKey = "FormElements";

		public FormPageViewModel(INavigation navigationService) : base(navigationService)
		{
			ValidateOnSave = false;

			SubmitConfirmTitle = "Submit form?";
			SubmitConfirmMessage = "Press OK to submit this form";
			SubmitSuccessMessage = "Form submission was successful.\n(Ref: {0})";
			SubmitOfflineMessage = "*Form has been submitted offline and will be sent when data service is restored";

			SaveConfirmTitle = "Save form?";
			SaveConfirmMessage = "Finish this form later";
			SaveSuccessMessage = "Form save successful.\n(Ref: {0})";
			SaveOfflineMessage = "*Form has been saved offline and will appear in navigation when data service is restored";

			// The command can run only while IsActive; UpdateCanExecute below re-evaluates this
			// whenever the base refreshes its commands.
			SignatureTappedCommand = new Command<FormResponseData>(async (obj) =>
			{
				await SignatureTapped(obj);
			}, canExecute: (formResponseData) =>
			{
				return IsActive;
			});
			
			SetupRefresh();
		}

		protected override void UpdateCanExecute()
		{
			base.UpdateCanExecute();
			SignatureTappedCommand.ChangeCanExecute();
		}

		/// <summary>
		/// The IsActionHandler scope covers only building and pushing the page, not the time the
		/// user spends signing. The handler edits ResponseData.MediaFilePaths in place each time
		/// the signature changes, and true is returned as soon as the page is pushed.
		/// </summary>
		private async Task<bool> SignatureTapped(FormResponseData ResponseData)
		{
			using (new IsActionHandler(this))
			{
				var page = new SignaturePage();
				var signaturePageViewModel = new SignaturePageViewModel(page.Navigation);

				signaturePageViewModel.SignatureChanged += (sender, e) =>
				{
					string signatureSource = signaturePageViewModel.photoRecord.Source;
					bool signatureListed = false;
					// Every record whose Source differs from the new signature is flagged for
					// deletion rather than removed, so only the current signature survives. When
					// the new source is null, all existing records are flagged.
					foreach (PhotoRecord photoRecord in ResponseData.MediaFilePaths)
					{
						if (signatureSource != null && photoRecord.Source == signatureSource)
						{
							signatureListed = true;
						}
						else
						{
							photoRecord.Delete = true;
						}
					}

					// For example, with records A and B and a new signature B, A is flagged and
					// nothing is added. With a new signature C, both are flagged and C is
					// appended.
					if (signatureSource != null && !signatureListed)
					{
						ResponseData.MediaFilePaths.Add(new PhotoRecord() { Source = signatureSource });
					}
					// The timestamp moves on every change, even when the signature matched an
					// existing record.
					ResponseData.ResponseDatestamp = DateTime.Now;

					// Adding and then removing a record makes the collection raise change
					// notifications, so views bound to MediaFilePaths redraw even when the
					// signature matched an existing record. The record is marked Delete in
					// case the add is observed before the remove.
					var newRecord = new PhotoRecord() { Delete = true };// Temporary placeholder so that UI updates
					ResponseData.MediaFilePaths.Add(newRecord);
					ResponseData.MediaFilePaths.Remove(newRecord);
				};

				page.BindingContext = signaturePageViewModel;
				await Navigation.PushAsync(page);
				return true;
			}
		}

		/// <summary>
		/// The parameter is not used; EditableModel is checked instead. Filtered items are checked
		/// in order and the first problem stops the loop, and a rejected item is reported before a
		/// missing one. HighlightIncomplete is set to true only for missing answers. With no model
		/// the result is true.
		/// </summary>
		protected override async Task<bool> ValidateEditableModel(EditableModel editableModel)
		{
			if (EditableModel != null)
			{
				var responseDataFiltered = EditableModel.ResponseDataFiltered;
				foreach (var responseData in responseDataFiltered)
				{
					FormElement formElement = responseData.FormElement;
					if (responseData.IsRejected)
					{
						EditableModel.Form.HighlightIncomplete = false;
						await Dialogs.SimpleAlert("Resolve issues with highlighted fields to submit this form", "Invalid response(s)");
						// Sent after the alert is closed, with the failing item as sender, so a
						// subscriber can scroll to that element.
						MessagingCenter.Send(responseData, "ScrollToElement");
						return false;
					}
					else if (formElement.IsRequired && !responseData.IsComplete)
					{
						EditableModel.Form.HighlightIncomplete = true;
						await Dialogs.SimpleAlert("Complete the required highlighted fields to submit this form", "Missing response(s)");
						MessagingCenter.Send(responseData, "ScrollToElement");
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// The base result is returned unchanged. Pending tasks are awaited first so their results
		/// land before the response is stamped, and any exception from them is caught and ignored,
		/// so a failed task does not stop submission.
		/// </summary>
		protected override async Task<bool> PreSubmitProcessing()
		{
			var res = await base.PreSubmitProcessing();
			
			if(RunningTasks != null)
				try
				{
					await Task.WhenAll(RunningTasks.Values);
				} 
				catch(Exception)
				{
				}

			if (EditableModel != null)
			{
				// False marks a final submission; PreSaveProcessing sets the same flag to true.
				EditableModel.IsPresubmitted = false;
				EditableModel.UpdateIdentifiers();
				EditableModel.ResponseDatestamp = DateTime.Now;
			}
			return res;
		}

		/// <summary>
		/// Mirrors PreSubmitProcessing, except that the response is marked as presubmitted, which
		/// later turns on ShowDeleteButton and ShowSaveButton.
		/// </summary>
		protected override async Task<bool> PreSaveProcessing()
		{
			var res = await base.PreSaveProcessing();

			if (RunningTasks != null)
				try
				{
					await Task.WhenAll(RunningTasks.Values);
				}
				catch (Exception)
				{
				}

			if (EditableModel != null)
			{
				EditableModel.IsPresubmitted = true;
				EditableModel.UpdateIdentifiers();
				EditableModel.ResponseDatestamp = DateTime.Now;
			}
			return res;
		}

		/// <summary>
		/// An UNKNOWN error is returned both when there is no model and when the session manager
		/// returns no response.
		/// </summary>
		protected override async Task<Error> DeleteModel()
		{
			if(EditableModel != null)
			{
				var response = await App.SessionManager.DeleteSavedCheckFormResponse(EditableModel);
				return response != null ? response.Error : ErrorHelper.GenerateError(ErrorType.UNKNOWN);
			}
			return ErrorHelper.GenerateError(ErrorType.UNKNOWN);

		}

		private void SetupRefresh()
		{
			FullRefresh = new Refresher(this)
			{
				Update = UpdateValue,
				Get = GetValue,
				GetAsync = GetValueAsync,
			};
		}

		/// <summary>
		/// Both getters return an empty dictionary when there is no model, and UpdateValue then
		/// returns false because the key is absent.
		/// </summary>
		protected async Task<BaseAPIModelDict> GetValueAsync()
		{
			BaseAPIModelDict valueDict = new BaseAPIModelDict();
			if (EditableModel != null)
			{
				var res = await App.SessionManager.GetAllFormElementsAsync(EditableModel);
				valueDict.Add(FormElementsKey, res);
			}
			return valueDict;
		}

		protected BaseAPIModelDict GetValue()
		{
			BaseAPIModelDict valueDict = new BaseAPIModelDict();
			if (EditableModel != null)
			{
				var res = App.SessionManager.GetAllFormElements(EditableModel);
				valueDict.Add(FormElementsKey, res);
			}
			return valueDict;
		}

		/// <summary>
		/// When the key is missing, TryGetValue leaves the value null, which fails the
		/// UniversalModel test, so the result is false. Each element's response data gets a link
		/// back to its element before it is collected.
		/// </summary>
		protected bool UpdateValue(BaseAPIModelDict newModel)
		{
			newModel.TryGetValue(FormElementsKey, out var allFormElements);
			if (allFormElements is UniversalModel universalModel)
			{
				List<FormResponseData> frds = new List<FormResponseData>();
				if (universalModel.AllFormElements != null)
				{
					foreach (var fe in universalModel.AllFormElements)
					{
						var frd = fe.formResponseData;
						frd.FormElement = fe;
						frds.Add(frd);
					}
				}

				var readOnlyModel = ReadOnlyModel;
				if (readOnlyModel != null)
				{
					// Defaults are applied only to responses that are not read-only, so finished
					// or queued responses keep their stored answers.
					if (readOnlyModel.IsReadOnly == false)
					{
						foreach (var frd in frds)
						{
							frd.SetDefault();
						}
					}

					readOnlyModel.ResponseData = frds;
				}

				// ReadOnlyModel is made the editable model, and SetFormElements is then called
				// directly so FormElements shows the new response data.
				EditableModel = ReadOnlyModel;
				SetFormElements();

				return true;
			}
			return false;
		}

		private void SetFormElements()
		{
			if (EditableModel != null)
			{
				FormElements = EditableModel.ResponseDataFiltered;
			}
			else
			{
				// After this, the FormElements getter falls back to an empty collection.
				FormElements = null;
			}
		}

		/// <summary>
		/// Confirmation is asked on every back press, even when nothing changed. The pop is queued
		/// on the main thread, so it can run after the action scope has ended.
		/// </summary>
		protected override async void Back()
		{
			using (var handle = new IsActionHandler(this))
			{
				bool discard = await UserDialogs.Instance.ConfirmAsync($"Unsaved changes will be lost", "Discard changes?", "Discard", "Cancel");
				if (discard == true)
				{
					MainThread.BeginInvokeOnMainThread(async () =>
					{
						await Navigation.PopAsync();
					});
				}
			}
		}
	}
}
