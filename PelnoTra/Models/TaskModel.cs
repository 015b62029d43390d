/*
 * Represents a task exchanged as JSON, with its form links, text, assignment, closure state,
 * priority and attached file records, all written through the inherited SetProperty. Dates pass
 * through CustomDateTimeConverter and flags through IntToBoolJsonConverter, while Priority and
 * IsClosed get defaults when their JSON fields are absent. The file list is created on first read,
 * so the two counting methods can walk it without a null check.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using PelnoTra.Converters;
using Newtonsoft.Json;

namespace PelnoTra.Models
{
    public class TaskModel : EditableModel
    {
		private int? _formID;
        private int? _formResponseID;
        private string _title;
		private DateTime? _addedDateTime;
        private string _particulars;
        private string _notes;
        private string _taskAddedByString;
        private int? _priority;
        private string _priorityStr;
        /// <summary>
        /// Backing list for AllFileRecords, which stays null until the getter first runs.
        /// </summary>
        private ObservableCollection<FileRecord> _allFileRecords;

        private long? _assignedToUserID;
        private string _assignedToUserName;
        private string _assignedToString;
        private bool _isClosed = false;
        private DateTime? _closedDateTime;
        private long? _taskResultID;
        private long? _taskTypeID;
        private long? _formResponseDataID;

        [JsonProperty("formID")]
        public int? FormID
        {
            get { return _formID; }
            set { SetProperty(ref _formID, value); }
        }

        [JsonProperty("formResponseID")]
        public int? FormResponseID
		{
			get { return _formResponseID; }
            set { SetProperty(ref _formResponseID, value); }
		}

		[JsonProperty("Title")]
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        /// <summary>
        /// The JSON field is named AddedDateTimeString but lands in a nullable DateTime, with
        /// CustomDateTimeConverter doing the conversion.
        /// </summary>
        [JsonProperty("AddedDateTimeString")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? AddedDateTime
        {
            get { return _addedDateTime; }
            set { SetProperty(ref _addedDateTime, value); }
        }

        [JsonProperty("Particulars")]
        public string Particulars
        {
            get { return _particulars; }
            set { SetProperty(ref _particulars, value); }
        }

        [JsonProperty("Notes")]
        public string Notes
        {
            get { return _notes; }
            set { SetProperty(ref _notes, value); }
        }

        [JsonProperty("TaskAddedByString")]
        public string TaskAddedByString
        {
            get { return _taskAddedByString; }
            set { SetProperty(ref _taskAddedByString, value); }
        }

        /// <summary>
        /// With DefaultValueHandling.Populate, a JSON object lacking Priority sets it to 5, which
        /// TaskColors maps to #FFCA00 rather than its #FF0000 fallback.
        /// </summary>
        [JsonProperty("Priority", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(5)]
        public int? Priority
        {
            get { return _priority; }

            set { SetProperty(ref _priority, value); }
        }

        [JsonProperty("PriorityStr")]
        public string PriorityStr
        {
            get { return _priorityStr; }

            set { SetProperty(ref _priorityStr, value); }
        }

        /// <summary>
        /// The getter creates an empty collection on first access, so it never returns null even
        /// after null is assigned. That lazy creation sets the field directly, bypassing
        /// SetProperty.
        /// </summary>
        [JsonProperty("allFiles")]
        public ObservableCollection<FileRecord> AllFileRecords
        {
            get
            {
				if (_allFileRecords == null)
					_allFileRecords = new ObservableCollection<FileRecord>();

				return _allFileRecords;
            }

            set { SetProperty(ref _allFileRecords, value); }
        }

        [JsonProperty("assignedToUserID")]
        public long? AssignedToUserID
        {
            get { return _assignedToUserID; }

            set { SetProperty(ref _assignedToUserID, value); }
        }

		[JsonProperty("AssignedToUserName")]
        public string AssignedToUserName
		{
			get { return _assignedToUserName; }

			set { SetProperty(ref _assignedToUserName, value); }
		}

        [JsonProperty("AssignedToString")]
        public string AssignedToString
        {
            get { return _assignedToString; }

            set { SetProperty(ref _assignedToString, value); }
        }

		/// <summary>
		/// A missing isClosed field populates false, matching the field initializer, and values
		/// that are present are converted by IntToBoolJsonConverter.
		/// </summary>
		[JsonProperty("isClosed", DefaultValueHandling = DefaultValueHandling.Populate)]
		[DefaultValue(false)]
		[JsonConverter(typeof(IntToBoolJsonConverter))]
		public bool IsClosed
        {
            get { return _isClosed; }

            set { SetProperty(ref _isClosed, value); }
        }

		/// <summary>
		/// Stored independently of IsClosed, and nothing here sets one when the other changes.
		/// </summary>
		[JsonProperty("ClosedDateTimeString")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? ClosedDateTime
		{
			get { return _closedDateTime; }

			set { SetProperty(ref _closedDateTime, value); }
		}

        [JsonProperty("taskResultID")]
        public long? TaskResultID
        {
            get { return _taskResultID; }

            set { SetProperty(ref _taskResultID, value); }
        }

        [JsonProperty("taskTypeID")]
        public long? TaskTypeID
        {
            get { return _taskTypeID; }

            set { SetProperty(ref _taskTypeID, value); }
        }

        [JsonProperty("formResponseDataID")]
        public long? FormResponseDataID
        {
            get { return _formResponseDataID; }

            set { SetProperty(ref _formResponseDataID, value); }
        }

        public TaskModel() : base()
        {
        }

        /// <summary>
        /// Counts records flagged IsLocal. Reading AllFileRecords creates an empty list if none
        /// exists, so a task with no files returns 0.
        /// </summary>
        public int NumLocalPhotos()
        {
            int counts = 0;
            foreach (var r in AllFileRecords)
            {
                if (r.IsLocal)
                    counts++;
            }
            return counts;
        }

        /// <summary>
        /// Counts local records that also have an ID, so over the same records the result never
        /// exceeds NumLocalPhotos. For example, three records, two of them local and one of those
        /// with an ID, give NumLocalPhotos 2 and this method 1.
        /// </summary>
        public int NumLocalPhotosSubmitted()
        {
            int counts = 0;
            foreach (var r in AllFileRecords)
            {
                if (r.IsLocal && r.ID.HasValue)
                    counts++;
            }
            return counts;
        }
    }
}
