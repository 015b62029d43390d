/*
 * Holds one user's answer to one form element and keeps a set of UI flags in step with it. Values
 * sit in type-specific fields (bit, numeric, float, string, date and time, checklist list,
 * comment, photos) and travel as JSON; the separate date and time are merged into a single
 * serialized value. Changes to those values, to the element or to the photo collection reach
 * OnPropertyChanged, which calls UpdateFlags. UpdateFlags recomputes comment visibility,
 * rejection, the message prompt, the photo button, the action menu, completeness and branch state
 * from the element's trigger settings. SetDefault fills empty values from the element, and SetData
 * and IsDataEqual copy and compare answers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.ComponentModel;

using Acr.UserDialogs;
using PelnoTra.Helpers;
using PelnoTra.ViewModels;
using PelnoTra.Converters;
using Xamarin.Forms;

namespace PelnoTra.Models
{
    /// <summary>
    /// Members marked JsonIgnore are view state and are not sent; the flag properties among them
    /// are rebuilt by UpdateFlags rather than stored.
    /// </summary>
    public class FormResponseData : BaseAPIModel
    {
        /// <summary>
        /// Owning page view model. The photo commands read the editing customer's IDs from it, and
        /// menu commands use its Navigation. Being JsonIgnore, it is null after deserialization
        /// until assigned.
        /// </summary>
        FormPageViewModel _parentViewModel;
        [JsonIgnore]
        public FormPageViewModel ParentViewModel { get { return _parentViewModel; } set { SetProperty(ref _parentViewModel, value);  } }

        long? _formResponseID;
        [JsonProperty("formResponseID")]
        public long? FormResponseID { get { return _formResponseID; } set { SetProperty(ref _formResponseID, value);  } }

        long _formElementID;
        [JsonProperty("formElementID")]
        public long FormElementID { get { return _formElementID; } set { SetProperty(ref _formElementID, value);  } }

        string _formElementIDPrefix;
        [JsonProperty("formElementIDPrefix")]
        public string FormElementIDPrefix {  get { return _formElementIDPrefix; } set { SetProperty(ref _formElementIDPrefix, value);  } }

        FormElement _formElement;
        [JsonProperty("FormElement")]
        public FormElement FormElement {  get { return _formElement; } set { SetProperty(ref _formElement, value);  } }
        

        int? _bitValue;
        [JsonProperty("BitValue")]
        public int? BitValue
        {
            get { return _bitValue; }
            set
            {
                SetProperty(ref _bitValue, value);
            }
        }

        int? _numericValue;
        [JsonProperty("NumericValue")]
        public int? NumericValue {  get { return _numericValue; } set { SetProperty(ref _numericValue, value);  } }

        double? _floatValue;
        [JsonProperty("FloatValue")]
        public double? FloatValue { get { return _floatValue; } set { SetProperty(ref _floatValue,value);  } }

        string _StringValue;
        [JsonProperty("StringValue")]
        public string StringValue { get { return _StringValue; } set { SetProperty(ref _StringValue, value);  } }

        /// <summary>
        /// Date as edited. It is never written under its own name; JointDateValue merges it with
        /// TimeValue and carries it under the "DateValue" key.
        /// </summary>
        DateTime? _DateValue;
        [JsonIgnore]
        public DateTime? DateValue
        {
            get { return _DateValue; }
            set { SetProperty(ref _DateValue, value);  }
        }

        /// <summary>
        /// Read: both parts null gives null, and a date alone is returned unchanged. A time
        /// replaces the time of day of the date, or of the current clock when no date is set.
        /// </summary>
        [JsonConverter(typeof(CustomDateTimeConverter))]
        [JsonProperty("DateValue")]
        public DateTime? JointDateValue
        {
            get 
            {
                if (!DateValue.HasValue && !TimeValue.HasValue)
                    return null;

                if (DateValue.HasValue && !TimeValue.HasValue)
                    return DateValue;

                DateTime result = DateTime.Now;
                if (DateValue.HasValue)
                    result = DateValue.Value;
                if (TimeValue.HasValue)
                {
                    // Shifts the time of day by the difference in ticks. For example, with a date
                    // at 14:00 and a TimeValue of 09:30, diff is minus 4.5 hours, so the result is
                    // 09:30 on the same day.
                    long diff = TimeValue.Value.Ticks - result.TimeOfDay.Ticks;
                    result = result.AddTicks(diff);
                }

                return result;
            }
            set 
            {
                // DateValue keeps the whole value, time included, and TimeValue gets its time of
                // day. The diff computed on the next read is then zero, so a write followed by a
                // read returns the same instant.
                DateValue = value;
                if (value.HasValue)
                    TimeValue = value.Value.TimeOfDay;
                else
                    TimeValue = null;
            }
        }

        TimeSpan? _TimeValue;
        [JsonIgnore]
        public TimeSpan? TimeValue { get { return _TimeValue; } set { SetProperty(ref _TimeValue, value);  } }

        List<MultiValueModel> _multiValue;
        // The stored list replaces the default that the answer may hold already, rather than adding to it.
        [JsonProperty("MultiValue", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<MultiValueModel> MultiValue {  get { return _multiValue; } set { SetProperty(ref _multiValue, value); } }

        string _CommentValue;
        [JsonProperty("CommentValue")]
        public string CommentValue { get { return _CommentValue; } set { SetProperty(ref _CommentValue, value); } }

        DateTime? _ResponseDatestamp;
        [JsonConverter(typeof(CustomDateTimeConverter))]
        [JsonProperty("ResponseDatestamp")]
        public DateTime? ResponseDatestamp { 
            get { return _ResponseDatestamp; }
            set { SetProperty(ref _ResponseDatestamp, value); }
        }

        /// <summary>
        /// Deleted photos stay in the collection with Delete set. ShowPhotoButton and IsComplete
        /// count only records whose Delete is false.
        /// </summary>
        ObservableCollection<PhotoRecord> _MediaFilePaths;
        [JsonProperty("allPhotos")]
        [JsonConverter(typeof(PhotoRecordCollectionConverter))]
        public ObservableCollection<PhotoRecord> MediaFilePaths { get { return _MediaFilePaths; } set { SetProperty(ref _MediaFilePaths, value); } }
        /// <summary>
        /// A record's Delete flag changing alters the count of live photos, so every flag is
        /// recomputed.
        /// </summary>
        private void MediaFilePath_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Delete")
                UpdateFlags();
        }

        string _responseValueCommentString;
        [JsonProperty("ResponseValueCommentString")]
        public string ResponseValueCommentString { get { return _responseValueCommentString; } set { SetProperty(ref _responseValueCommentString, value); } }

        long? _previousFormResponseDataID;
        [JsonProperty("PreviousFormResponseDataID")]
        public long? PreviousFormResponseDataID { get { return _previousFormResponseDataID; } set { SetProperty(ref _previousFormResponseDataID, value); } }


        /// <summary>
        /// Each change notification passes through here first to the base, then decides whether the
        /// derived flags need recomputing.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(FormElement))
                UpdateFlags();
            // A new collection gets a CollectionChanged handler, and each record in it gets the
            // Delete watcher. Removing before adding keeps a record from holding the same handler
            // twice when this runs again.
            if(propertyName == nameof(MediaFilePaths))
            {
                UpdateFlags();
                foreach (PhotoRecord rec in MediaFilePaths)
                {
                    rec.PropertyChanged -= MediaFilePath_PropertyChanged;
                    rec.PropertyChanged += MediaFilePath_PropertyChanged;
                }
                // Added photos arrive without the Delete watcher, so every record is rewired after
                // any collection change.
                MediaFilePaths.CollectionChanged += (sender, e) =>
                {
                    UpdateFlags();
                    foreach (PhotoRecord rec in MediaFilePaths)
                    {
                        rec.PropertyChanged -= MediaFilePath_PropertyChanged;
                        rec.PropertyChanged += MediaFilePath_PropertyChanged;
                    }
                };
            }
            // Any answer value change can alter triggers, completeness or the Clear value action.
            // ResponseDatestamp and the ID fields are not in this list.
            if (propertyName == nameof(BitValue) || 
                propertyName == nameof(CommentValue) || 
                propertyName == nameof(NumericValue) || 
                propertyName == nameof(FloatValue) || 
                propertyName == nameof(TimeValue)|| 
                propertyName == nameof(StringValue)|| 
                propertyName == nameof(MultiValue)|| 
                propertyName == nameof(DateValue))
                UpdateFlags();
        }

        [JsonIgnore]
        public Command TakePhotoCommand { get; private set; }
        [JsonIgnore]
        public Command AddPhotoCommand { get; private set; }

        /// <summary>
        /// Element types whose action menu offers "Clear value" once any value is set. As a field
        /// initializer it is ready before the constructor body runs.
        /// </summary>
        [JsonIgnore]
        public List<FormElementType> clearableTypes = new List<FormElementType> { FormElementType.DateField, FormElementType.TimeField, FormElementType.Slider, FormElementType.Select };

        public FormResponseData()
        {
            // Assigned before the first UpdateFlags because UpdateShowPhotoButton calls Any on it
            // without a null check. FormElement is still null here, so any flag pass this triggers
            // leaves ActionStrings empty and does not touch the commands created below.
            MediaFilePaths = new ObservableCollection<PhotoRecord>();
            TakePhotoCommand = new Command(async () => await TakePhoto());
            AddPhotoCommand = new Command(async () => await AddPhoto());

            UpdateFlags();
        }

		/// <summary>
		/// Order matters. UpdateMessagePrompt reads IsRejected, and UpdateActionStrings reads
		/// ShowExtraCommentEntry, so both must be computed before them.
		/// </summary>
		public void UpdateFlags()
		{
			UpdateShowExtraCommentEntry();
			UpdateIsRejected();
			UpdateMessagePrompt();
			UpdateShowPhotoButton();
			UpdateActionStrings();
			UpdateIsComplete();
            UpdateBranchIsTriggered();
		}

        /// <summary>
        /// Takes a photo through Files using the editing customer's user, customer and record IDs;
        /// each may be null when no parent is set. Returns false when no file or photo record comes
        /// back.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> TakePhoto()
        {
            UserCustomer userCustomer = ParentViewModel?.EditableModel?.EditingUserCustomer;
            FileRecord file = await Files.TakePhoto(userCustomer?.userID, userCustomer?.CustomerID, userCustomer?.ID);
            if (file == null)
                return false;

            PhotoRecord photo = file.GetAsPhotoRecord();
            if (photo == null)
                return false;

            // Adding raises CollectionChanged, which wires the Delete watcher and refreshes the
            // flags.
            MediaFilePaths.Add(photo);

            // Marks the answer as changed at local time.
            ResponseDatestamp = DateTime.Now;

            return true;
        }
        /// <summary>
        /// Same flow as TakePhoto, except that the image comes from the device library through
        /// Files.AddPhoto.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> AddPhoto()
        {
            UserCustomer userCustomer = ParentViewModel?.EditableModel?.EditingUserCustomer;
            FileRecord file = await Files.AddPhoto(userCustomer?.userID, userCustomer?.CustomerID, userCustomer?.ID);
            if (file == null)
                return false;

            PhotoRecord photo = file.GetAsPhotoRecord();
            if (photo == null)
                return false;

            MediaFilePaths.Add(photo);

            ResponseDatestamp = DateTime.Now;

            return true;
        }



        /// <summary>
        /// Before writing, the nested element's back-reference to this answer is cleared so that
        /// serializing FormElement does not lead back here.
        /// </summary>
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            if (FormElement != null)
                FormElement.formResponseData = null;
        }
        /// <summary>
        /// Restores the back-reference that was cleared before writing.
        /// </summary>
        [OnSerialized]
        internal void OnSerializedMethod(StreamingContext context)
        {
            if (FormElement != null)
                FormElement.formResponseData = this;
        }
        /// <summary>
        /// A freshly read FormElement has no link to its answer, so the link is set here.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            if(FormElement != null)
                FormElement.formResponseData = this;
        }



        #region StatusFlags

        /// <summary>
        /// Set when the user asks for a comment box or a comment already exists. It keeps the
        /// comment box visible even when no trigger or always-on setting applies.
        /// </summary>
        bool _ShowExtraDetailEntryManualOveride;
        [JsonIgnore]
        public bool ShowExtraDetailEntryManualOveride
        {
            get { return _ShowExtraDetailEntryManualOveride; }
            // The visible comment box and the Add/Remove comment actions both depend on this, so
            // both are refreshed at once.
            set
            {
                SetProperty(ref _ShowExtraDetailEntryManualOveride, value);
                UpdateShowExtraCommentEntry();
                UpdateActionStrings();
            }
        }

        bool _branchIsTriggered;
        [JsonIgnore]
        public bool BranchIsTriggered {
            get { return _branchIsTriggered; }
            set { SetProperty(ref _branchIsTriggered, value); }
        }
        /// <summary>
        /// Uses the branch trigger value with no range bounds. Only an exact match triggers, and
        /// only when the element names a branch end marker.
        /// </summary>
        public void UpdateBranchIsTriggered()
        {
            BranchIsTriggered = GetIfTriggered(!string.IsNullOrEmpty(FormElement?.BranchEndMarkerName), FormElement?.BranchTriggerValue, null, null);
        }

        /// <summary>
        /// True when the forward trigger fires, or when any of the bit, date, time, float, string
        /// or numeric values is set. The second test ignores OnTrigger and MultiValue.
        /// </summary>
        private bool GetIfReverseTriggered(bool? OnTrigger, int? TriggerValue, double? UpperTriggerValue, double? LowerTriggerValue)
		{
            if (GetIfTriggered(OnTrigger, TriggerValue, UpperTriggerValue, LowerTriggerValue))
                return true;

            if (BitValue.HasValue || DateValue.HasValue || TimeValue.HasValue || FloatValue.HasValue || StringValue != null || NumericValue.HasValue)
                return true;

            return false;
		}
        /// <summary>
        /// OnTrigger must be exactly true; both null and false return false. The compared value
        /// depends on the element type.
        /// </summary>
        private bool GetIfTriggered(bool? OnTrigger, int? TriggerValue, double? UpperTriggerValue, double? LowerTriggerValue)
		{
            if (OnTrigger != true)
                return false;

            double? value;
            // Numeric-entry and choice types compare NumericValue, decimals compare FloatValue,
            // and every other type, including a null element, compares BitValue.
            switch (FormElement?.formElementTypeID)
            {
                case FormElementType.NumericField:
                case FormElementType.Slider:
                case FormElementType.Select:
                case FormElementType.RadioSelect:
                    value = NumericValue;
                    break;
                case FormElementType.DecimalField:
                    value = FloatValue;
                    break;
                default:
                    value = BitValue;
                    break;
            }

            if (value == null)
                return false;

            // An exact match with TriggerValue wins first. A null TriggerValue never matches.
            if (value.Value == TriggerValue)
                return true;

            // If a bound is missing or Upper is greater than Lower, the trigger fires outside the
            // band. With Upper 10 and Lower 2, values 11 and 1 trigger and 5 does not; with only
            // Upper 10 set, 10 and above trigger. If Upper is at most Lower, it fires inside the
            // band, so Upper 2 and Lower 10 trigger on 5.
            if (!UpperTriggerValue.HasValue || !LowerTriggerValue.HasValue || UpperTriggerValue > LowerTriggerValue)
            {
                if (value.Value >= UpperTriggerValue  || value.Value <= LowerTriggerValue)
                    return true;
            }
            else
            {
                if (value.Value >= UpperTriggerValue && value.Value <= LowerTriggerValue)
                    return true;
            }

            return false;
		}

        bool _showExtraCommentEntry;
        [JsonIgnore]
        public bool ShowExtraCommentEntry {
            get { return _showExtraCommentEntry; }
            set { 
                SetProperty(ref _showExtraCommentEntry, value); 
            }
        }
        /// <summary>
        /// First match wins: manual override, comment trigger, always-on, then an existing comment.
        /// With none of these the box is hidden.
        /// </summary>
        public void UpdateShowExtraCommentEntry() {

            if(ShowExtraDetailEntryManualOveride)
            {
                ShowExtraCommentEntry = true;
			}
			else if (GetIfTriggered(FormElement?.IsCommentOnTrigger, FormElement?.TriggerValue, FormElement?.UpperTriggerValue, FormElement?.LowerTriggerValue))
                ShowExtraCommentEntry = true;
            else if (FormElement?.IsCommentAlways == true)
                ShowExtraCommentEntry = true;
            else if(!string.IsNullOrEmpty(CommentValue))
            {
                // Setting the override re-enters this method through its setter. The override
                // branch then applies, so the recursion stops after one level and the action menu
                // is refreshed as well.
                ShowExtraDetailEntryManualOveride = true;
                ShowExtraCommentEntry = true;
            }
            else
                ShowExtraCommentEntry = false;
        }

        string _messagePrompt;
        [JsonIgnore]
        public string MessagePrompt { get { return _messagePrompt; } set { SetProperty(ref _messagePrompt, value); } }
        /// <summary>
        /// A rejection or the forward message trigger shows the trigger prompt. Failing that, any
        /// entered value shows the reverse prompt, and no value clears it.
        /// </summary>
        public void UpdateMessagePrompt() {
			if (IsRejected || GetIfTriggered(FormElement?.IsMessageOnTrigger, FormElement?.TriggerValue, FormElement?.UpperTriggerValue, FormElement?.LowerTriggerValue))
                MessagePrompt = FormElement?.MessageTriggerPrompt;
            else if (GetIfReverseTriggered(FormElement?.IsMessageOnTrigger,FormElement?.TriggerValue, FormElement?.UpperTriggerValue, FormElement?.LowerTriggerValue))
                MessagePrompt = FormElement?.MessageReverseTriggerPrompt;
            else
                MessagePrompt = null;
        }

        bool _showPhotoButton;
        [JsonIgnore]
        public bool ShowPhotoButton { get { return _showPhotoButton; } set { SetProperty(ref _showPhotoButton, value); } }
        /// <summary>
        /// Signature fields never show the button. Otherwise any live photo keeps it visible even
        /// after the trigger stops firing, so existing photos stay reachable.
        /// </summary>
        public void UpdateShowPhotoButton()
        {
            if (FormElement?.formElementTypeID == FormElementType.SignatureField)
                ShowPhotoButton = false;
            else if (MediaFilePaths.Any(r => r.Delete == false))
                ShowPhotoButton = true;
            else if (GetIfTriggered(FormElement?.IsPhotoOnTrigger, FormElement?.TriggerValue, FormElement?.UpperTriggerValue, FormElement?.LowerTriggerValue))
                ShowPhotoButton = true;
            else if (FormElement?.IsPhotoAlways == true)
                ShowPhotoButton = true;
            else
            {
                ShowPhotoButton = false;
            }
        }

        Dictionary<string, Command> _actionStrings;
        [JsonIgnore]
        public Dictionary<string, Command> ActionStrings { get { return _actionStrings; } set { SetProperty(ref _actionStrings, value); } }
        /// <summary>
        /// Rebuilds the overflow menu as label-to-command pairs. Replacing the whole dictionary
        /// raises one change notification instead of one per entry.
        /// </summary>
        public void UpdateActionStrings()
        {
            Dictionary<string, Command> result = new Dictionary<string, Command>();

            if (FormElement == null)
            {
                ActionStrings = result;
                return;
            }

            // "Add comment" appears only for a voluntary comment that is hidden, not overridden
            // and empty.
            if (!ShowExtraCommentEntry && FormElement.IsCommentVoluntary && !ShowExtraDetailEntryManualOveride && string.IsNullOrEmpty(CommentValue))
            {
                result.Add("Add comment", new Command(() =>
                {
                    ShowExtraDetailEntryManualOveride = true;
                }));
			}
			else if(ShowExtraDetailEntryManualOveride || !string.IsNullOrEmpty(CommentValue))
			{
				result.Add("Remove comment", new Command(() =>
				{
					// The comment is cleared before the override is turned off. Otherwise
					// UpdateShowExtraCommentEntry would see the old text and switch the override
					// straight back on.
					CommentValue = null;
                    ShowExtraDetailEntryManualOveride = false;
                }));
			}
            


			// Reuses the constructor's commands, so these entries act like the photo buttons.
			if (FormElement.IsPhotoVoluntary)
            {
                result.Add("Take photo", TakePhotoCommand);
                result.Add("Add photo from library", AddPhotoCommand);
            }

            // "Clear value" is offered only when at least one value is set. Its command nulls each
            // value in turn, and each assignment runs UpdateFlags again.
            if(clearableTypes.Contains(FormElement.formElementTypeID))
            {
                if (BitValue.HasValue || DateValue.HasValue || TimeValue.HasValue || FloatValue.HasValue || !string.IsNullOrEmpty(StringValue) || NumericValue.HasValue)
                {
                    result.Add("Clear value", new Command((obj) => 
                    {
                        BitValue = null;
                        DateValue = null;
                        TimeValue = null;
                        FloatValue = null;
                        StringValue = null;
                        NumericValue = null;
                    }));
                }
            }

            // Element-defined menu items go last and may collide with the built-in labels.
            if (FormElement.AllMoreMenuItems != null)
            {
                foreach (MoreAction menuItem in FormElement.AllMoreMenuItems)
                {
                    // On a clash, the suffixes " (2)" up to " (17)" are tried, and the first free
                    // label is used. If all are taken the loop stops and the item is skipped
                    // below.
                    int i = 1;
                    while (result.ContainsKey(menuItem.Name))
                    {
                        i++;

                        string label = $"{menuItem.Name} ({i})";
                        if (!result.ContainsKey(label))
                        {
                            // The MoreAction itself is renamed, so the suffix stays on the
                            // element's item and later rebuilds find it already unique.
                            menuItem.Name = label; 
                            break;
                        }
                        else if (i > 16)
                            break;
                    }

                    if (!result.ContainsKey(menuItem.Name))
                    {
                        // Each command captures its own menu item and opens its URL through
                        // DynamicListPageViewModel, but only when the parent has a Navigation.
                        result.Add(menuItem.Name, new Command((async () => {
                            if (ParentViewModel?.Navigation != null)
                            await DynamicListPageViewModel.NavigateTo(ParentViewModel.Navigation, null, menuItem.URL);
                        })));
                    }
                }
            }


            ActionStrings = result;
        }

        bool _isRejected;
        [JsonIgnore]
        public bool IsRejected { get { return _isRejected; } set { SetProperty(ref _isRejected, value);  } }
        /// <summary>
        /// Uses the same trigger value and range as the comment and message triggers, gated by
        /// RejectOnTriggerFlag.
        /// </summary>
        public void UpdateIsRejected()
        {
            IsRejected = GetIfTriggered(FormElement?.RejectOnTriggerFlag, FormElement?.TriggerValue, FormElement?.UpperTriggerValue, FormElement?.LowerTriggerValue);
        }

        bool _isComplete;
        [JsonIgnore]
        public bool IsComplete { get { return _isComplete; } set { SetProperty(ref _isComplete, value); } }
        /// <summary>
        /// Decides whether the answer counts as filled in for its element type.
        /// </summary>
        public void UpdateIsComplete()
		{
            switch(FormElement?.formElementTypeID)
            {
                // Terms must be accepted with a positive bit. The yes/no style types below accept
                // any bit, 0 included.
                case FormElementType.TermsAndConditions:
                    IsComplete = (BitValue.HasValue && BitValue.Value > 0);
                    break;
                case FormElementType.TextField:
                case FormElementType.TextArea:
                    IsComplete = !string.IsNullOrWhiteSpace(StringValue);
                    break;
                case FormElementType.NumericField:
                    IsComplete = NumericValue.HasValue;
                    break;
                case FormElementType.DecimalField:
                    IsComplete = FloatValue.HasValue;
                    break;
                case FormElementType.PhotoField:
                    case FormElementType.SignatureField:
                    // Photo and signature answers need at least one photo that is not marked
                    // deleted.
                    IsComplete = MediaFilePaths != null && MediaFilePaths.Any(r => !r.Delete);
                    break;
                case FormElementType.DateField:
                    IsComplete = DateValue.HasValue;
                    break;
                case FormElementType.TimeField:
                    IsComplete = TimeValue.HasValue;
                    break;
                case FormElementType.Yes_No:
                case FormElementType.No_Yes:
                case FormElementType.Pass_Fail:
                case FormElementType.Checked_NotChecked:
                case FormElementType.Done_NotDone:
                case FormElementType.Completed_NotCompleted:
                case FormElementType.Acceptable_Unacceptable:
                case FormElementType.Custom_Binary:
                case FormElementType.Ticked_Unticked:
                    IsComplete = BitValue.HasValue;
                    break;
                case FormElementType.Slider:
                case FormElementType.Select:
                case FormElementType.RadioSelect:
                    IsComplete = NumericValue.HasValue;
                    break;
                case FormElementType.ChecklistControl:
                    IsComplete = MultiValue != null && MultiValue.Any();
                    break;
                // Types without an input, and a null element, always count as complete.
                default:
                    IsComplete = true;
                    break;
			}
		}

#endregion

        /// <summary>
        /// Compares the answer values, leaving out IDs, photos and the timestamp. Null input gives
        /// false.
        /// </summary>
        public bool IsDataEqual(FormResponseData data)
		{
            if (data == null)
                return false;

            // MultiValue is compared with the List reference operator, so two lists match only
            // when they are the same instance.
            if (BitValue == data.BitValue &&
                NumericValue == data.NumericValue &&
                FloatValue == data.FloatValue &&
                StringValue == data.StringValue &&
                DateValue == data.DateValue &&
                CommentValue == data.CommentValue &&
                MultiValue == data.MultiValue)
                return true;

			return false;
		}

		/// <summary>
		/// Copies the answer values from another answer and records its ID as
		/// PreviousFormResponseDataID. A null source changes nothing.
		/// </summary>
		public void SetData(FormResponseData data)
		{
            if (data == null)
                return;

            BitValue = data.BitValue;
            NumericValue = data.NumericValue;
            FloatValue = data.FloatValue;
            StringValue = data.StringValue;
            DateValue = data.DateValue;
            CommentValue = data.CommentValue;
            // The same List instance is assigned, so both answers then share one checklist list.
            MultiValue = data.MultiValue;
            PreviousFormResponseDataID = data.ID;
        }

        /// <summary>
        /// Only fills values that are still empty, and only when the element asks for defaults.
        /// Values already set are kept.
        /// </summary>
        public void SetDefault()
        {
            if (FormElement == null)
                return;

            if (!FormElement.SetDefault)
                return;

            // The comment default applies only when the comment is null; an empty string is kept.
            if (CommentValue == null && FormElement.DefaultCommentValue != null)
                CommentValue = FormElement.DefaultCommentValue;

            switch(FormElement.formElementTypeID)
            {
                case FormElementType.TextField:
                case FormElementType.TextArea:
                    if (StringValue == null && FormElement.DefaultStringValue != null)
                        StringValue = FormElement.DefaultStringValue;
                    break;
                case FormElementType.NumericField:
                    if(!NumericValue.HasValue && FormElement.DefaultNumericValue.HasValue)
                        NumericValue = FormElement.DefaultNumericValue;
                    break;
                case FormElementType.DecimalField:
                    if (!FloatValue.HasValue && FormElement.DefaultFloatValue.HasValue)
                        FloatValue = FormElement.DefaultFloatValue;
                    break;
                // Date and time fields without a configured default fall back to the current date
                // or current time of day.
                case FormElementType.DateField:
                    if (!DateValue.HasValue)
                    {
                        if (FormElement.DefaultDateValue.HasValue)
                            DateValue = FormElement.DefaultDateValue;
                        else
                            DateValue = DateTime.Now;
					}
                    break;
                case FormElementType.TimeField:
					if (!TimeValue.HasValue)
					{
                        if (FormElement.DefaultTimeValue.HasValue)
                            TimeValue = FormElement.DefaultTimeValue;
						else
							TimeValue = DateTime.Now.TimeOfDay;
                    }
                    break;
                case FormElementType.TermsAndConditions:
                case FormElementType.Yes_No:
                case FormElementType.No_Yes:
                case FormElementType.Pass_Fail:
                case FormElementType.Checked_NotChecked:
                case FormElementType.Done_NotDone:
                case FormElementType.Completed_NotCompleted:
                case FormElementType.Acceptable_Unacceptable:
                case FormElementType.Custom_Binary:
                case FormElementType.Ticked_Unticked:
                    if (!BitValue.HasValue && FormElement.DefaultBitValue.HasValue)
						BitValue = FormElement.DefaultBitValue;
					break;
                case FormElementType.Slider:
                    // Without a configured default the first notch is used. StringValue then
                    // becomes the ReturnValue of the notch whose IntValue matches, or null when
                    // none does. With notches 3 and 5 and no default, NumericValue becomes 3.
                    List<NotchValue> values = FormElement?.FormatObject?.SliderControl?.AllSliderValues;
                    if (!NumericValue.HasValue)
					{
                        if (FormElement.DefaultNumericValue.HasValue)
                            NumericValue = FormElement.DefaultNumericValue;
                        else
                            NumericValue = values?.FirstOrDefault()?.IntValue;

                        if(NumericValue.HasValue)
                            StringValue = values?.Where(a => a.IntValue == NumericValue)?.FirstOrDefault()?.ReturnValue;
					}

                    break;
                case FormElementType.Select:
                case FormElementType.RadioSelect:
                    // Select and radio answers follow the same rule, using the select options
                    // instead of slider notches.
                    values = FormElement?.FormatObject?.SelectControl?.AllSelectValues;
                    if (!NumericValue.HasValue)
                    {
                        if (FormElement.DefaultNumericValue.HasValue)
                            NumericValue = FormElement.DefaultNumericValue;
                        else
                            NumericValue = values?.FirstOrDefault()?.IntValue;

                        if(NumericValue.HasValue)
                            StringValue = values?.Where(a => a.IntValue == NumericValue)?.FirstOrDefault()?.ReturnValue;
                    }

                    break;
                case FormElementType.ChecklistControl:
                    // An empty list is treated the same as null and gets a copy of the default
                    // list.
                    if(MultiValue == null || !MultiValue.Any())
                    {
                        // The new List holds the same MultiValueModel items as the default, but
                        // adding to or removing from it leaves the element's default list
                        // unchanged.
                        if (FormElement.DefaultMultiValue != null)
                            MultiValue = new List<MultiValueModel>(FormElement.DefaultMultiValue);
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
