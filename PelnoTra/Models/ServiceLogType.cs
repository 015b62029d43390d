/*
 * Holds the layout description of a service log type as it is read from JSON with Newtonsoft. Each
 * backing field is exposed by a property whose setter calls the base class's SetProperty, and
 * whose JsonProperty name is the key read and written on the wire. Every Displayed and Optional
 * flag is read through IntToBoolJsonConverter. Most Displayed flags, and a few other members, use
 * DefaultValueHandling.Populate, so an absent key still runs the setter with the attribute's
 * default. Whether a property has Populate decides both what a missing key means and whether
 * deserialising into an existing instance resets the value.
 */
using PelnoTra.Converters;
using Newtonsoft.Json;
using System.ComponentModel;

namespace PelnoTra.Models
{
    /// <summary>
    /// Per-type form layout. Each input (subtype, date, time, scheduled date, numeric, string,
    /// text, body user, body string) has a Displayed flag, a nullable Optional flag and a Prompt. A
    /// null Optional means the server sent no value, which is different from false.
    /// </summary>
    public class ServiceLogType : BaseListItemModel
    {
        /// <summary>
        /// Identifiers and the group ID are nullable and have no Populate, so a key missing from
        /// the JSON leaves them null rather than 0.
        /// </summary>
        private long? _customerID;
        private long? _serviceLogTypeGroupID;
        private string _serviceLogTypeGroup;
        private string _name;
        private string _notes;
        /// <summary>
        /// The explicit false initialisers match the DefaultValue(false) of the Populate
        /// properties. The scheduled date and numeric Displayed fields have no initialiser but are
        /// false by the language default, so every Displayed flag starts false on a new object.
        /// </summary>
        private bool _isHushable = false;
        private bool _subTypeDisplayed = false;
        private bool? _subTypeOptional;
        private string _subTypePrompt;
        private bool _dateValueDisplayed = false;
        private bool? _dateValueOptional;
        private string _dateValuePrompt;
        private bool _timeValueDisplayed = false;
        private bool? _timeValueOptional;
        private string _timeValuePrompt;
        private bool _scheduledDateValueDisplayed;
        private bool? _scheduledDateValueOptional;
        private string _scheduledDateValuePrompt;
        private bool _numericValueDisplayed;
        private bool? _numericValueOptional;
        private string _numericValuePrompt;
        private bool _stringValueDisplayed = false;
        private bool? _stringValueOptional;
        private string _stringValuePrompt;
        private bool _textValueDisplayed = false;
        private bool? _textValueOptional;
        private string _textValuePrompt;
        private int? _textValueHeight;
        private bool _bodyUserValueDisplayed = false;
        private bool? _bodyUserValueOptional;
        private string _bodyUserValuePrompt;
        private bool _bodyStringValueDisplayed = false;
        private bool? _bodyStringValueOptional;
        private string _bodyStringValuePrompt;


        /// <summary>
        /// This key and the two group keys below start in lower case while most other keys are
        /// PascalCase. The attribute string is what serialisation writes, so changing its case
        /// changes the outgoing JSON.
        /// </summary>
        [JsonProperty("customerID")]
        public long? CustomerID
        {
            get { return _customerID; }
            set { SetProperty(ref _customerID, value); }
        }

        [JsonProperty("serviceLogTypeGroupID")]
        public long? ServiceLogTypeGroupID
        {
            get { return _serviceLogTypeGroupID; }
            set { SetProperty(ref _serviceLogTypeGroupID, value); }
        }

        /// <summary>
        /// The group text and ServiceLogTypeGroupID are set independently, and nothing in this
        /// class keeps the two consistent.
        /// </summary>
        [JsonProperty("serviceLogTypeGroup")]
        public string ServiceLogTypeGroup
        {
            get { return _serviceLogTypeGroup; }
            set { SetProperty(ref _serviceLogTypeGroup, value); }
        }

        /// <summary>
        /// Name is also the value ToString returns, so the text set here is how this item appears
        /// wherever it is shown as a string.
        /// </summary>
        [JsonProperty("Name")]
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        [JsonProperty("Notes")]
        public string Notes
        {
            get { return _notes; }
            set { SetProperty(ref _notes, value); }
        }

        /// <summary>
        /// Populate with DefaultValue(false) means a missing key sets false explicitly instead of
        /// skipping the setter. The field initialiser gives the same result for objects built in
        /// code.
        /// </summary>
        [JsonProperty("IsHushable", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool IsHushable
        {
            get { return _isHushable; }
            set { SetProperty(ref _isHushable, value); }
        }

        /// <summary>
        /// Because of Populate, deserialising with JsonConvert.PopulateObject into an existing
        /// instance resets this flag to false when the key is absent, instead of keeping the
        /// earlier value.
        /// </summary>
        [JsonProperty("SubTypeDisplayed", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool SubTypeDisplayed
        {
            get { return _subTypeDisplayed; }
            set { SetProperty(ref _subTypeDisplayed, value); }
        }

        /// <summary>
        /// This is nullable and has no Populate, so an absent key stays null rather than becoming
        /// false.
        /// </summary>
        [JsonProperty("SubTypeOptional")]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool? SubTypeOptional
        {
            get { return _subTypeOptional; }
            set { SetProperty(ref _subTypeOptional, value); }
        }

        [JsonProperty("SubTypePrompt")]
        public string SubTypePrompt
        {
            get { return _subTypePrompt; }
            set { SetProperty(ref _subTypePrompt, value); }
        }

        /// <summary>
        /// For example, JSON containing only Name still calls this setter with false, because
        /// Populate supplies the DefaultValue for the missing key.
        /// </summary>
        [JsonProperty("DateValueDisplayed", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool DateValueDisplayed
        {
            get { return _dateValueDisplayed; }
            set { SetProperty(ref _dateValueDisplayed, value); }
        }

        /// <summary>
        /// A missing key leaves this null. Nothing in this class maps null to required or to
        /// optional, so code reading it must handle the unknown case itself.
        /// </summary>
        [JsonProperty("DateValueOptional")]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool? DateValueOptional
        {
            get { return _dateValueOptional; }
            set { SetProperty(ref _dateValueOptional, value); }
        }

        [JsonProperty("DateValuePrompt")]
        public string DateValuePrompt
        {
            get { return _dateValuePrompt; }
            set { SetProperty(ref _dateValuePrompt, value); }
        }

        [JsonProperty("TimeValueDisplayed", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool TimeValueDisplayed
        {
            get { return _timeValueDisplayed; }
            set { SetProperty(ref _timeValueDisplayed, value); }
        }

        /// <summary>
        /// Unlike the other Optional flags, a missing key here is populated as false, not left
        /// null.
        /// </summary>
        [JsonProperty("TimeValueOptional", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool? TimeValueOptional
        {
            // Populate only acts when the key is absent, so this property can still be null if it
            // is set to null in code or if the converter yields null for a key that is present.
            get { return _timeValueOptional; }
            set { SetProperty(ref _timeValueOptional, value); }
        }

        /// <summary>
        /// This prompt and ScheduledDateValuePrompt are the only prompts with Populate and a null
        /// default. A fresh object ends up the same as with the other prompts, but populating an
        /// existing object clears these two to null when the key is absent, while the other prompts
        /// keep their earlier text.
        /// </summary>
        [JsonProperty("TimeValuePrompt", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(null)]
        public string TimeValuePrompt
        {
            get { return _timeValuePrompt; }
            set { SetProperty(ref _timeValuePrompt, value); }
        }

        /// <summary>
        /// This has no Populate or DefaultValue, so a missing key leaves the field's default false,
        /// and its setter is never called.
        /// </summary>
        [JsonProperty("ScheduledDateValueDisplayed")]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool ScheduledDateValueDisplayed
        {
            // Without Populate, deserialising into an existing instance keeps the previous value
            // when the key is missing. The Displayed flags that use Populate are reset to false in
            // that case instead.
            get { return _scheduledDateValueDisplayed; }
            set { SetProperty(ref _scheduledDateValueDisplayed, value); }
        }

        [JsonProperty("ScheduledDateValueOptional")]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool? ScheduledDateValueOptional
        {
            // This follows the same rule as the other nullable Optional flags without Populate: an
            // absent key means unknown, not false.
            get { return _scheduledDateValueOptional; }
            set { SetProperty(ref _scheduledDateValueOptional, value); }
        }

        [JsonProperty("ScheduledDateValuePrompt", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(null)]
        public string ScheduledDateValuePrompt
        {
            get { return _scheduledDateValuePrompt; }
            set { SetProperty(ref _scheduledDateValuePrompt, value); }
        }

        /// <summary>
        /// Like ScheduledDateValueDisplayed, a missing key keeps the uninitialised default of
        /// false.
        /// </summary>
        [JsonProperty("NumericValueDisplayed")]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool NumericValueDisplayed
        {
            // When filling an existing object, the same keep-the-old-value behaviour applies here
            // as for ScheduledDateValueDisplayed.
            get { return _numericValueDisplayed; }
            set { SetProperty(ref _numericValueDisplayed, value); }
        }

        [JsonProperty("NumericValueOptional")]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool? NumericValueOptional
        {
            get { return _numericValueOptional; }
            set { SetProperty(ref _numericValueOptional, value); }
        }

        /// <summary>
        /// This is a plain string mapping: a missing key never calls the setter, and an explicit
        /// JSON null sets null.
        /// </summary>
        [JsonProperty("NumericValuePrompt")]
        public string NumericValuePrompt
        {
            get { return _numericValuePrompt; }
            set { SetProperty(ref _numericValuePrompt, value); }
        }

        [JsonProperty("StringValueDisplayed", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool StringValueDisplayed
        {
            get { return _stringValueDisplayed; }
            set { SetProperty(ref _stringValueDisplayed, value); }
        }

        [JsonProperty("StringValueOptional")]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool? StringValueOptional
        {
            get { return _stringValueOptional; }
            set { SetProperty(ref _stringValueOptional, value); }
        }

        [JsonProperty("StringValuePrompt")]
        public string StringValuePrompt
        {
            get { return _stringValuePrompt; }
            set { SetProperty(ref _stringValuePrompt, value); }
        }

        /// <summary>
        /// The text input has the standard trio of Displayed, Optional and Prompt, and also a
        /// nullable TextValueHeight below.
        /// </summary>
        [JsonProperty("TextValueDisplayed", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool TextValueDisplayed
        {
            get { return _textValueDisplayed; }
            set { SetProperty(ref _textValueDisplayed, value); }
        }

        [JsonProperty("TextValueOptional")]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool? TextValueOptional
        {
            get { return _textValueOptional; }
            set { SetProperty(ref _textValueOptional, value); }
        }

        [JsonProperty("TextValuePrompt")]
        public string TextValuePrompt
        {
            get { return _textValuePrompt; }
            set { SetProperty(ref _textValuePrompt, value); }
        }

        /// <summary>
        /// This stays null when the server omits it. Callers must supply their own height in that
        /// case.
        /// </summary>
        [JsonProperty("TextValueHeight")]
        public int? TextValueHeight
        {
            get { return _textValueHeight; }
            set { SetProperty(ref _textValueHeight, value); }
        }

        /// <summary>
        /// The body user and body string inputs follow the same pattern as the other inputs: the
        /// Displayed flag uses Populate with false, and the Optional flag has no Populate.
        /// </summary>
        [JsonProperty("BodyUserValueDisplayed", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool BodyUserValueDisplayed
        {
            get { return _bodyUserValueDisplayed; }
            set { SetProperty(ref _bodyUserValueDisplayed, value); }
        }

        [JsonProperty("BodyUserValueOptional")]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool? BodyUserValueOptional
        {
            get { return _bodyUserValueOptional; }
            set { SetProperty(ref _bodyUserValueOptional, value); }
        }

        [JsonProperty("BodyUserValuePrompt")]
        public string BodyUserValuePrompt
        {
            get { return _bodyUserValuePrompt; }
            set { SetProperty(ref _bodyUserValuePrompt, value); }
        }

        [JsonProperty("BodyStringValueDisplayed", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool BodyStringValueDisplayed
        {
            get { return _bodyStringValueDisplayed; }
            set { SetProperty(ref _bodyStringValueDisplayed, value); }
        }

        /// <summary>
        /// This is the last of the nullable Optional flags without Populate. Together with
        /// TimeValueOptional's populated false, code that compares these flags must expect null for
        /// every flag except that one.
        /// </summary>
        [JsonProperty("BodyStringValueOptional")]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool? BodyStringValueOptional
        {
            get { return _bodyStringValueOptional; }
            set { SetProperty(ref _bodyStringValueOptional, value); }
        }

        [JsonProperty("BodyStringValuePrompt")]
        public string BodyStringValuePrompt
        {
            get { return _bodyStringValuePrompt; }
            // Every setter in this class goes through SetProperty with its backing field passed by
            // reference. Assigning a field directly would bypass whatever SetProperty does for
            // that property.
            set { SetProperty(ref _bodyStringValuePrompt, value); }
        }

        /// <summary>
        /// This returns null when Name is unset.
        /// </summary>
        public override string ToString() => Name;
    }
}
