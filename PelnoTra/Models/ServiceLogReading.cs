/*
 * Holds one reading of a service log as mapped from JSON by Newtonsoft attributes: identifiers
 * linking it to a service log and a reading type, display text, an optional entered value and an
 * optional scheduled value. Every property writes through the inherited SetProperty, and HasValue
 * combines the two nullable values.
 */
using PelnoTra.Interfaces;
using PelnoTra.Converters;
using Newtonsoft.Json;

namespace PelnoTra.Models
{
    public class ServiceLogReading : BaseAPIModel, IValueExists
    {
        private long? _serviceLogID;
        private long? _readingTypeID;
        private long? _serviceLogTypeReadingTypeID;
        private string _readingType;
        private string _suffix;
        private string _prompt;
        private double? _readingValue;
        private bool _isOptional;
        private bool _isScheduled;
        private string _scheduledPrompt;
        private double? _scheduledValue;

        /// <summary>
        /// True when either value is present. For example, ReadingValue null and ScheduledValue 3.5
        /// gives true; it is false only when both are null.
        /// </summary>
        public bool HasValue => ReadingValue.HasValue || ScheduledValue.HasValue;

        /// <summary>
        /// JSON names mix camel and Pascal case, so serialized output keeps each spelling exactly
        /// as written in these attributes.
        /// </summary>
        [JsonProperty("serviceLogID")]
        public long? ServiceLogID
        {
            get { return _serviceLogID; }
            set { SetProperty(ref _serviceLogID, value); }
        }

        [JsonProperty("readingTypeID")]
        public long? ReadingTypeID
        {
            get { return _readingTypeID; }
            set { SetProperty(ref _readingTypeID, value); }
        }

        [JsonProperty("serviceLogTypeReadingTypeID")]
        public long? ServiceLogTypeReadingTypeID
        {
            get { return _serviceLogTypeReadingTypeID; }
            set { SetProperty(ref _serviceLogTypeReadingTypeID, value); }
        }

        [JsonProperty("ReadingType")]
        public string ReadingType
        {
            get { return _readingType; }
            set { SetProperty(ref _readingType, value); }
        }

        [JsonProperty("Suffix")]
        public string Suffix
        {
            get { return _suffix; }
            set { SetProperty(ref _suffix, value); }
        }

        [JsonProperty("Prompt")]
        public string Prompt
        {
            get { return _prompt; }
            set { SetProperty(ref _prompt, value); }
        }

        /// <summary>
        /// Null means no reading has been entered. Zero is a real value and still counts toward
        /// HasValue.
        /// </summary>
        [JsonProperty("ReadingValue")]
        public double? ReadingValue
        {
            get { return _readingValue; }
            set { SetProperty(ref _readingValue, value); }
        }

        /// <summary>
        /// This flag is converted by IntToBoolJsonConverter rather than handled as a plain JSON
        /// boolean, and its field starts false.
        /// </summary>
        [JsonProperty("isOptional")]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool IsOptional
        {
            get { return _isOptional; }
            set { SetProperty(ref _isOptional, value); }
        }

        [JsonProperty("isScheduled")]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool IsScheduled
        {
            get { return _isScheduled; }
            set { SetProperty(ref _isScheduled, value); }
        }

        [JsonProperty("ScheduledPrompt")]
        public string ScheduledPrompt
        {
            get { return _scheduledPrompt; }
            set { SetProperty(ref _scheduledPrompt, value); }
        }

        /// <summary>
        /// Kept separate from ReadingValue, so a scheduled value on its own is enough to make
        /// HasValue true.
        /// </summary>
        [JsonProperty("ScheduledValue")]
        public double? ScheduledValue
        {
            get { return _scheduledValue; }
            set { SetProperty(ref _scheduledValue, value); }
        }
    }
}
