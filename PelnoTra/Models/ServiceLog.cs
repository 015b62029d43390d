/*
 * Holds one service log entry exchanged as JSON, with its links, type details, entered values,
 * hush flags and collections of types, subtypes, files and readings. Every setter goes through
 * SetProperty, and the OnPropertyChanged override adds a ServiceLogTypeOrDefault notification
 * whenever ServiceLogType changes. Update copies another entry's values into this instance in
 * place, raising a notification for each property that differs. The counting methods summarise
 * attached file records by location and ID.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Xamarin.Essentials;
using PelnoTra.Converters;

namespace PelnoTra.Models
{
    public class ServiceLog : EditableModel
	{
		/// <summary>
		/// The ID fields are nullable, so a JSON null or absent value leaves them null rather than
		/// zero.
		/// </summary>
		private long? _formID;
		[JsonProperty("formID")]
		public long? FormID
		{
			get { return _formID; }
			set { SetProperty(ref _formID, value, nameof(FormID)); }
		}

		private long? _formResponseID;
		[JsonProperty("formResponseID")]
		public long? FormResponseID
		{
			get { return _formResponseID; }
			set { SetProperty(ref _formResponseID, value, nameof(FormResponseID)); }
		}

		private long? _taskID;
		[JsonProperty("taskID")]
		public long? TaskID
		{
			get { return _taskID; }
			set { SetProperty(ref _taskID, value, nameof(TaskID)); }
		}

		private string _equipmentMajorName;
		[JsonProperty("EquipmentMajorName")]
		public string EquipmentMajorName
		{
			get { return _equipmentMajorName; }
			set { SetProperty(ref _equipmentMajorName, value, nameof(EquipmentMajorName)); }
		}

		private string _equipmentMinorName;
		[JsonProperty("EquipmentMinorName")]
		public string EquipmentMinorName
		{
			get { return _equipmentMinorName; }
			set { SetProperty(ref _equipmentMinorName, value, nameof(EquipmentMinorName)); }
		}

		private DateTime? _enteredDatestamp;
		/// <summary>
		/// Uses CustomDateTimeConverter, whereas DateValue and ScheduledDateValue use
		/// CustomDateConverter; keep the two apart when adding fields.
		/// </summary>
		[JsonProperty("EnteredDateTimeString")]
		[JsonConverter(typeof(CustomDateTimeConverter))]
		public DateTime? EnteredDatestamp
		{
			get { return _enteredDatestamp; }
			set { SetProperty(ref _enteredDatestamp, value, nameof(EnteredDatestamp)); }
		}

		private long? _serviceLogTypeID;
		[JsonProperty("serviceLogTypeID")]
		public long? ServiceLogTypeID
		{
			get { return _serviceLogTypeID; }
			set { SetProperty(ref _serviceLogTypeID, value, nameof(ServiceLogTypeID)); }
		}

		private long? _serviceLogSubTypeID;
		[JsonProperty("serviceLogSubTypeID")]
		public long? ServiceLogSubTypeID
		{
			get { return _serviceLogSubTypeID; }
			set { SetProperty(ref _serviceLogSubTypeID, value, nameof(ServiceLogSubTypeID)); }
		}

		private string _serviceLogSubType;
		[JsonProperty("serviceLogSubType")]
		public string ServiceLogSubType
		{
			get { return _serviceLogSubType; }
			set { SetProperty(ref _serviceLogSubType, value, nameof(ServiceLogSubType)); }
		}

		private string _serviceLogAddedByString;
		[JsonProperty("ServiceLogAddedByString")]
		public string ServiceLogAddedByString
		{
			get { return _serviceLogAddedByString; }
			set { SetProperty(ref _serviceLogAddedByString, value, nameof(ServiceLogAddedByString)); }
		}

		private DateTime? _dateValue;
		[JsonProperty("DateValueISO")]
		[JsonConverter(typeof(CustomDateConverter))]
		public DateTime? DateValue
		{
			get { return _dateValue; }
			set { SetProperty(ref _dateValue, value, nameof(DateValue)); }
		}

		private TimeSpan? _timeValue;
		/// <summary>
		/// No converter is attached, so JSON.NET's default TimeSpan handling parses TimeValueISO.
		/// </summary>
		[JsonProperty("TimeValueISO")]
		public TimeSpan? TimeValue
		{
			get { return _timeValue; }
			set { SetProperty(ref _timeValue, value, nameof(TimeValue)); }
		}

		/// <summary>
		/// DateValueString, DateValueShortString and TimeValueString are stored as received and are
		/// never derived from DateValue or TimeValue here.
		/// </summary>
		private string _dateValueString;
		[JsonProperty("DateValueString")]
		public string DateValueString
		{
			get { return _dateValueString; }
			set { SetProperty(ref _dateValueString, value, nameof(DateValueString)); }
		}

		private string _dateValueShortString;
		[JsonProperty("DateValueShortString")]
		public string DateValueShortString
		{
			get { return _dateValueShortString; }
			set { SetProperty(ref _dateValueShortString, value, nameof(DateValueShortString)); }
		}

		private string _timeValueString;
		[JsonProperty("TimeValueString")]
		public string TimeValueString
		{
			get { return _timeValueString; }
			set { SetProperty(ref _timeValueString, value, nameof(TimeValueString)); }
		}

		private DateTime? _scheduledDateValue;
		[JsonProperty("ScheduledDateValueISO")]
		[JsonConverter(typeof(CustomDateConverter))]
		public DateTime? ScheduledDateValue
		{
			get { return _scheduledDateValue; }
			set { SetProperty(ref _scheduledDateValue, value, nameof(ScheduledDateValue)); }
		}

		private long? _bodyUserValue;
		/// <summary>
		/// BodyUserValue and BodyUserName are separate JSON fields; nothing here keeps the name in
		/// step with the value.
		/// </summary>
		[JsonProperty("BodyUserValue")]
		public long? BodyUserValue
		{
			get { return _bodyUserValue; }
			set { SetProperty(ref _bodyUserValue, value, nameof(BodyUserValue)); }
		}

		private string _bodyUserName;
		[JsonProperty("BodyUserName")]
		public string BodyUserName
		{
			get { return _bodyUserName; }
			set { SetProperty(ref _bodyUserName, value, nameof(BodyUserName)); }
		}

		private string _bodyStringValue;
		[JsonProperty("BodyStringValue")]
		public string BodyStringValue
		{
			get { return _bodyStringValue; }
			set { SetProperty(ref _bodyStringValue, value, nameof(BodyStringValue)); }
		}

		private double? _numericValue;
		[JsonProperty("NumericValue")]
		public double? NumericValue
		{
			get { return _numericValue; }
			set { SetProperty(ref _numericValue, value, nameof(NumericValue)); }
		}

		private string _stringValue;
		[JsonProperty("StringValue")]
		public string StringValue
		{
			get { return _stringValue; }
			set { SetProperty(ref _stringValue, value, nameof(StringValue)); }
		}

		private string _textValue;
		[JsonProperty("TextValue")]
		public string TextValue
		{
			get { return _textValue; }
			set { SetProperty(ref _textValue, value, nameof(TextValue)); }
		}

		private bool _isHushed;
		/// <summary>
		/// A JSON object that lacks isHushed or HushEnabled deserializes that flag to false.
		/// </summary>
		[JsonProperty("isHushed", DefaultValueHandling = DefaultValueHandling.Populate)]
		[DefaultValue(false)]
		[JsonConverter(typeof(IntToBoolJsonConverter))]
		public bool IsHushed
		{
			get { return _isHushed; }
			set { SetProperty(ref _isHushed, value, nameof(IsHushed)); }
		}

		private bool _hushEnabled;
		[JsonProperty("HushEnabled", DefaultValueHandling = DefaultValueHandling.Populate)]
		[DefaultValue(false)]
		[JsonConverter(typeof(IntToBoolJsonConverter))]
		public bool HushEnabled
		{
			get { return _hushEnabled; }
			set { SetProperty(ref _hushEnabled, value, nameof(HushEnabled)); }
		}

		private bool _typeEnabled;
		/// <summary>
		/// When TypeEnabled is absent from the JSON it becomes true, but an instance built with new
		/// ServiceLog() starts with false, because the default attribute only affects
		/// deserialization.
		/// </summary>
		[JsonProperty("TypeEnabled", DefaultValueHandling = DefaultValueHandling.Populate)]
		[DefaultValue(true)]
		[JsonConverter(typeof(IntToBoolJsonConverter))]
		public bool TypeEnabled
		{
			get { return _typeEnabled; }
			set { SetProperty(ref _typeEnabled, value, nameof(TypeEnabled)); }
		}

		private ServiceLogType _serviceLogType;
		[JsonProperty("ServiceLogType")]
		public ServiceLogType ServiceLogType
		{
			get { return _serviceLogType; }
			set { SetProperty(ref _serviceLogType, value, nameof(ServiceLogType)); }
		}

		[JsonIgnore]
		public ServiceLogType ServiceLogTypeOrDefault
		{
			// Never null, but when ServiceLogType is null a new empty ServiceLogType is created on
			// each read, so changes made to the returned object are not kept.
			get { return ServiceLogType ?? new ServiceLogType(); }
		}


		private ObservableCollection<NotchValue> _allServiceLogTypes;
		[JsonProperty("allServiceLogTypes")]
		public ObservableCollection<NotchValue> AllServiceLogTypes
		{
			// Like every collection getter here, this lazily creates an empty collection so
			// callers never see null; the creation raises no notification.
			get
			{
				if (_allServiceLogTypes == null)
				{
					_allServiceLogTypes = new ObservableCollection<NotchValue>();
				}
				return _allServiceLogTypes;
			}
			set { SetProperty(ref _allServiceLogTypes, value, nameof(AllServiceLogTypes)); }
		}

		private ObservableCollection<NotchValue> _allServiceLogSubTypes;
		[JsonProperty("allServiceLogSubTypes")]
		public ObservableCollection<NotchValue> AllServiceLogSubTypes
		{
			get
			{
				if (_allServiceLogSubTypes == null)
				{
					_allServiceLogSubTypes = new ObservableCollection<NotchValue>();
				}
				return _allServiceLogSubTypes;
			}
			set { SetProperty(ref _allServiceLogSubTypes, value, nameof(AllServiceLogSubTypes)); }
		}

		private ObservableCollection<FileRecord> _allFileRecords;
		[JsonProperty("allFiles")]
		public ObservableCollection<FileRecord> AllFileRecords
		{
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

		/// <summary>
		/// A ServiceLogType change also raises ServiceLogTypeOrDefault, whose value is computed
		/// from it.
		/// </summary>
		protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			if(propertyName == nameof(ServiceLogType))
            {
				OnPropertyChanged(nameof(ServiceLogTypeOrDefault));
            }
		}

		private ObservableCollection<ServiceLogReading> _allReadings;
		[JsonProperty("allReadings")]
		public ObservableCollection<ServiceLogReading> AllReadings
		{
			get
			{
				if (_allReadings == null)
				{
					_allReadings = new ObservableCollection<ServiceLogReading>();
				}
				return _allReadings;
			}
			set { SetProperty(ref _allReadings, value, nameof(AllReadings)); }
		}

		/// <summary>
		/// newServiceLog must not be null. Each assignment goes through SetProperty, so only
		/// differing values raise notifications; properties not assigned here keep this instance's
		/// values.
		/// </summary>
		public void Update(ServiceLog newServiceLog)
		{
			// Collections are assigned by reference, so afterwards both entries share the same
			// AllFileRecords, AllReadings and AllServiceLogSubTypes objects. Reading one on
			// newServiceLog first creates an empty collection there if it was null.
			AllFileRecords = newServiceLog.AllFileRecords;
			AllReadings = newServiceLog.AllReadings;
			AllServiceLogSubTypes = newServiceLog.AllServiceLogSubTypes;
			BodyStringValue = newServiceLog.BodyStringValue;
			BodyUserValue = newServiceLog.BodyUserValue;
			DateValue = newServiceLog.DateValue;
			DateValueShortString = newServiceLog.DateValueShortString;
			DateValueString = newServiceLog.DateValueString;
			EnteredDatestamp = newServiceLog.EnteredDatestamp;
			EquipmentID = newServiceLog.EquipmentID;
			FormID = newServiceLog.FormID;
			FormResponseID = newServiceLog.FormResponseID;
			HasAdminRights = newServiceLog.HasAdminRights;
			HushEnabled = newServiceLog.HushEnabled;
			ID = newServiceLog.ID;
			IsAddable = newServiceLog.IsAddable;
			IsDeletable = newServiceLog.IsDeletable;
			IsEditable = newServiceLog.IsEditable;
			IsHushed = newServiceLog.IsHushed;
			MajorName = newServiceLog.MajorName;
			MinorName = newServiceLog.MinorName;
			NumericValue = newServiceLog.NumericValue;
			ScheduledDateValue = newServiceLog.ScheduledDateValue;
			ServiceLogAddedByString = newServiceLog.ServiceLogAddedByString;
			// Assigning ServiceLogType here also raises ServiceLogTypeOrDefault through the
			// override.
			ServiceLogType = newServiceLog.ServiceLogType;
			ServiceLogSubTypeID = newServiceLog.ServiceLogSubTypeID;
			ServiceLogTypeID = newServiceLog.ServiceLogTypeID;
			StringValue = newServiceLog.StringValue;
			TextValue = newServiceLog.TextValue;
			TimeValue = newServiceLog.TimeValue;
			TimeValueString = newServiceLog.TimeValueString;
			TypeEnabled = newServiceLog.TypeEnabled;

		}

		/// <summary>
		/// Counts file records whose IsLocal is true; for one local and two remote records it
		/// returns 1.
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
		/// Counts only local records that also have an ID, so over the same collection the result
		/// never exceeds NumLocalPhotos.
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
