/*
 * Presents one queued outbox entry for display. The constructor copies an OutboxModel's stored
 * values, then calls LoadObject and LoadResponse to fill LoadedObject and LoadedResponse.
 * Subclasses supply object parsing and the Title, Type, Result and FileRecordProgress texts by
 * overriding the virtual members. The OnPropertyChanged override chains notifications, so raising
 * OutboxObject, Response or TitleOverride reaches every display property that reads them.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace PelnoTra.Models
{
    public class OutboxViewModel : ViewModels.BasePageViewModel
	{
		/// <summary>
		/// These are plain fields, so assigning them raises no notification; a caller that changes
		/// one must raise the matching name itself for the chained updates below to run.
		/// </summary>
		public string ID;
		public DateTimeOffset DateAdded;
		public long? User_ID;
		public string OutboxObjectType;
		public string OutboxObject;
		public int CurrentStage;
		public DateTimeOffset? DateSubmitted;
		public string Response;
		public object LoadedObject;
		public UniversalModel LoadedResponse;

		/// <summary>
		/// Both local variants convert the stored offset to the device's time zone on every read; a
		/// null DateSubmitted stays null.
		/// </summary>
		public DateTimeOffset DateAddedLocal { get { return DateAdded.ToLocalTime(); } }
		public DateTimeOffset? DateSubmittedLocal { get { return DateSubmitted?.ToLocalTime(); } }

		private ICommand _editItemCommand;
		public ICommand EditItemCommand
		{
			get { return _editItemCommand; }
			set { _editItemCommand = value; OnPropertyChanged("EditItemCommand"); }
		}

		private ICommand _deleteItemCommand;
		public ICommand DeleteItemCommand
		{
			get { return _deleteItemCommand; }
			set { _deleteItemCommand = value; OnPropertyChanged("DeleteItemCommand"); }
		}

		public OutboxViewModel()
        {

        }

		/// <summary>
		/// LoadObject and LoadResponse are virtual and called here, so a subclass override runs
		/// before that subclass's own constructor body has executed.
		/// </summary>
		public OutboxViewModel(OutboxModel model)
        {
			ID = model.ID;
			DateAdded = model.DateAdded;
			User_ID = model.User_ID;
			OutboxObjectType = model.OutboxObjectTypeConverted;
			OutboxObject = model.OutboxObject;
			CurrentStage = model.CurrentStage;
			DateSubmitted = model.DateSubmitted;
			Response = model.Response;
			

			LoadObject();
			LoadResponse();
        }

		public virtual void LoadObject()
        {
			LoadedObject = null;
        }

		public virtual void LoadResponse()
        {
            // A null, empty or whitespace-only Response gives a null LoadedResponse; malformed
            // JSON makes JsonConvert throw, and the exception reaches the caller, including this
            // class's constructor.
            if (!string.IsNullOrWhiteSpace(Response))
            {
				LoadedResponse = JsonConvert.DeserializeObject<UniversalModel>(Response);
			}
			else
            {
				LoadedResponse = null;
            }
        }

		protected override void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
			base.OnPropertyChanged(propertyName);

			// Each case re-raises dependent names through this same override: a Response change
			// raises LoadedResponse, which in turn raises Title, ErrorText and the other display
			// properties.
			switch(propertyName)
            {
				case nameof(OutboxObject):
					OnPropertyChanged(nameof(LoadedObject));
					break;
				case nameof(Response):
					OnPropertyChanged(nameof(LoadedResponse));
					break;
				case nameof(TitleOverride):
					OnPropertyChanged(nameof(Title));
					break;
				case nameof(LoadedObject):
				case nameof(LoadedResponse):
					OnPropertyChanged(nameof(Title));
					OnPropertyChanged(nameof(Type));
					OnPropertyChanged(nameof(Result));
					OnPropertyChanged(nameof(ErrorExists));
					OnPropertyChanged(nameof(ErrorText));
					OnPropertyChanged(nameof(DateAddedLocal));
					OnPropertyChanged(nameof(DateSubmittedLocal));
					OnPropertyChanged(nameof(FileRecordProgress));
					break;
			}

        }

		private string _titleOverride;
		public string TitleOverride
        {
			get { return _titleOverride; }
			set { _titleOverride = value; OnPropertyChanged(nameof(TitleOverride)); }
        }

		public bool TitleOverrideEmpty { get { return string.IsNullOrEmpty(TitleOverride); } }

		/// <summary>
		/// Reads "Loading..." until TitleOverride holds a non-empty string.
		/// </summary>
		public virtual string Title { get { return TitleOverrideEmpty ? "Loading..." : TitleOverride; } }
		public virtual string Type { get { return "Unknown"; } }
		public virtual string Result { get { return "Unknown"; } }
		public virtual string FileRecordProgress { get { return "Unknown"; } }

		public bool ErrorExists
        {
             get
            {
				// While a title override is set, errors are reported as absent whatever
				// LoadedResponse holds.
				if(!TitleOverrideEmpty)
                {
					return false;
                }
				else
                {
					return !string.IsNullOrWhiteSpace(ErrorText);
				}
            }
        }
		public string ErrorText
        {
            get
            {
				Error error = LoadedResponse?.Error;
				// Errors that ErrorHelper reports as cachable give an empty text; otherwise an
				// error with ID 42 yields three lines: "Error: 42", then its Description, then its
				// Message.
				if(error == null || ErrorHelper.IsCachableError(error.ID) == true)
                {
					return "";
                }
				else
                {
					return $"Error: {error.ID}\n{error.Description}\n{error.Message}";
				}
            }
        }
    }
}
