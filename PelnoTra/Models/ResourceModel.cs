/*
 * Holds a resource record read from JSON, with descriptive text, prompted and scheduled dates, and
 * its attached file records. Every setter goes through SetProperty, so only real changes raise
 * notifications. The two counting methods summarise AllFileRecords by whether each record is local
 * and whether it carries an ID.
 */
using Newtonsoft.Json;
using PelnoTra.Converters;
using System;
using System.Collections.ObjectModel;

namespace PelnoTra.Models
{
	public class ResourceModel : EditableModel
	{
		private int? _resourceTypeID;
		[JsonProperty("resourceTypeID")]
		public int? ResourceTypeID
		{
			get { return _resourceTypeID; }
			set { SetProperty(ref _resourceTypeID, value, nameof(ResourceTypeID)); }
		}

		private string _title;
		[JsonProperty("Title")]
		public string Title
		{
			get { return _title; }
			set { SetProperty(ref _title, value, nameof(Title)); }
		}

		private string _description;
		[JsonProperty("Description")]
		public string Description
		{
			get { return _description; }
			set { SetProperty(ref _description, value, nameof(Description)); }
		}

		private string _resourceType;
		[JsonProperty("ResourceType")]
		public string ResourceType
		{
			get { return _resourceType; }
			set { SetProperty(ref _resourceType, value, nameof(ResourceType)); }
		}

		private string _lampIconURL;
		[JsonProperty("LampIconURL")]
		public string LampIconURL
		{
			get { return _lampIconURL; }
			set { SetProperty(ref _lampIconURL, value, nameof(LampIconURL)); }
		}

		private string _dateValuePrompt;
		[JsonProperty("DateValuePrompt")]
		public string DateValuePrompt
		{
			get { return _dateValuePrompt; }
			set { SetProperty(ref _dateValuePrompt, value, nameof(DateValuePrompt)); }
		}

		private DateTime? _dateValue;
		[JsonProperty("DateValueISO")]
		[JsonConverter(typeof(CustomDateConverter))]
		public DateTime? DateValue
		{
			get { return _dateValue; }
			set { SetProperty(ref _dateValue, value, nameof(DateValue)); }
		}

		private bool _scheduledDateValueDisplayed;
		/// <summary>
		/// With Populate and DefaultValue(false), a JSON object that lacks this key sets the flag
		/// to false instead of leaving it untouched.
		/// </summary>
		[JsonProperty("ScheduledDateValueDisplayed", DefaultValueHandling = DefaultValueHandling.Populate)]
		[System.ComponentModel.DefaultValue(false)]
		[JsonConverter(typeof(IntToBoolJsonConverter))]
		public bool ScheduledDateValueDisplayed
		{
			get { return _scheduledDateValueDisplayed; }
			set { SetProperty(ref _scheduledDateValueDisplayed, value, nameof(ScheduledDateValueDisplayed)); }
		}

		private string _scheduledDateValuePrompt;
		[JsonProperty("ScheduledDateValuePrompt")]
		public string ScheduledDateValuePrompt
		{
			get { return _scheduledDateValuePrompt; }
			set { SetProperty(ref _scheduledDateValuePrompt, value, nameof(ScheduledDateValuePrompt)); }
		}

		private DateTime? _scheduledDateValue;
		[JsonProperty("ScheduledDateValueISO")]
		[JsonConverter(typeof(CustomDateConverter))]
		public DateTime? ScheduledDateValue
		{
			get { return _scheduledDateValue; }
			set { SetProperty(ref _scheduledDateValue, value, nameof(ScheduledDateValue)); }
		}

		private ObservableCollection<FileRecord> _allFileRecords;
		[JsonProperty("allFiles")]
		public ObservableCollection<FileRecord> AllFileRecords
		{
			// Never returns null: a missing or null collection is replaced by an empty one on
			// first read, and that replacement raises no change notification.
			get
			{
				if (_allFileRecords == null)
				{
					_allFileRecords = new ObservableCollection<FileRecord>();
				}
				return _allFileRecords;
			}
			set { SetProperty(ref _allFileRecords, value, nameof(AllFileRecords)); }
		}

		public ResourceModel()
		{

		}

		/// <summary>
		/// For three records where two are local and only one of those has an ID, this returns 2
		/// and NumLocalPhotosSubmitted returns 1.
		/// </summary>
		public int NumLocalPhotos()
        {
			int count = 0;

            foreach (var fileRecord in AllFileRecords)
            {
                if (fileRecord.IsLocal)
                {
					count++;
                }
            }

			return count;
        }

		/// <summary>
		/// Counts records that are local and also carry an ID; modifying AllFileRecords during the
		/// loop makes the enumerator throw.
		/// </summary>
		public int NumLocalPhotosSubmitted()
		{
			int count = 0;

			foreach (var fileRecord in AllFileRecords)
			{
				if (fileRecord.IsLocal && fileRecord.ID.HasValue)
				{
					count++;
				}
			}

			return count;
		}
	}
}
