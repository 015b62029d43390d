/*
 * Models one form element as exchanged in JSON through Newtonsoft, with every stored property
 * raising change notifications through SetProperty. Integer flags arrive through converters that
 * turn them into booleans. The "FormatString" value is a string of nested JSON, which
 * FormatObjectConverter parses into select, slider and checklist option lists. Each element
 * creates its FormResponseData on first read and links it back to itself. The serialization
 * callbacks cut that link while writing and restore it afterwards, and ErrorDetail reports an
 * error when a choice-based element has no usable options.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelnoTra.Converters;
using PelnoTra.Enums;
using SignaturePad;
using Xamarin.Forms;

namespace PelnoTra.Models
{
    public class FormElement : BaseAPIModel
    {
        /// <summary>
        /// A new element starts as an Instruction with no bit, string or integer value, no format
        /// and FormID 0, until deserialization or the caller overwrites these.
        /// </summary>
        public FormElement()
        {
            formElementTypeID = FormElementType.Instruction;
            BitValue = null;
            StringValue = null;
            IntValue = null;
            FormatObject = null;
            FormID = 0;
        }

        [JsonProperty("AlertTitle")]
        public string AlertTitle
        {
            get => _alertTitle; set => SetProperty(ref _alertTitle, value);
        }

        [JsonProperty("AlertMessage")]
        public string AlertMessage
        {
            get => _alertMessage; set => SetProperty(ref _alertMessage, value);
        }

        [JsonProperty("AlertPrompt")]
        public string AlertPrompt
        {
            get => _alertPrompt; set => SetProperty(ref _alertPrompt, value);
        }

        [JsonProperty("AlertData")]
        public FormResponseData AlertData
        {
            get => _alertData; set => SetProperty(ref _alertData, value);
        }

        /// <summary>
        /// Marked JsonIgnore, so this copy of the alert data exists only in memory and is neither
        /// written nor read with the element.
        /// </summary>
        [JsonIgnore]
        public FormResponseData AlertDataBackup
        {
            get => _alertDataBackup; set => SetProperty(ref _alertDataBackup, value);
        }

        [JsonProperty("allMoreMenuItems")]
        public List<MoreAction> AllMoreMenuItems
        {
            get => _allMoreMenuItems; set => SetProperty(ref _allMoreMenuItems, value);
        }

        [JsonProperty("BranchTriggerValue")]
        public int? BranchTriggerValue
        {
            get => _branchTriggerValue; set => SetProperty(ref _branchTriggerValue, value);
        }

        [JsonProperty("BranchBeginMarkerName")]
        public string BranchBeginMarkerName
        {
            get => _branchBeginMarkerName; set => SetProperty(ref _branchBeginMarkerName, value);
        }

        [JsonProperty("BranchEndMarkerName")]
        public string BranchEndMarkerName
        {
            get => _branchEndMarkerName; set => SetProperty(ref _branchEndMarkerName, value);
        }

        /// <summary>
        /// DefaultValueHandling.Populate makes a missing "RequiredFlag" come out as false, and the
        /// value present is read through IntToBoolJsonConverter. The other flag properties follow
        /// the same pattern.
        /// </summary>
        [JsonProperty("RequiredFlag", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool IsRequired
        {
            get => _isRequired; set => SetProperty(ref _isRequired, value);
        }

        [JsonProperty("RejectOnTriggerFlag", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool RejectOnTriggerFlag
        {
            get => _rejectOnTriggerFlag; set => SetProperty(ref _rejectOnTriggerFlag, value);
        }

        [JsonProperty("ReadOnlyFlag", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool IsReadOnly
        {
            get => _isReadOnly; set => SetProperty(ref _isReadOnly, value);
        }

        [JsonProperty("IDPrefix")]
        public string IDPrefix
        {
            get => _IDPrefix; set => SetProperty(ref _IDPrefix, value);
        }

        [JsonProperty("formElementTypeID")]
        public FormElementType formElementTypeID
        {
            get => _formElementTypeID; set => SetProperty(ref _formElementTypeID, value);
        }

        /// <summary>
        /// Unlike the other flags, "UnambiguousFlag" goes through IntToBoolInvertedJsonConverter,
        /// and it is stored under the name SetDefault.
        /// </summary>
        [JsonProperty("UnambiguousFlag", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolInvertedJsonConverter))]
        public bool SetDefault
        {
            get => _setDefault; set => SetProperty(ref _setDefault, value);
        }

        [JsonProperty("BitValue1String")]
        public string BitValue1String
        {
            get => _BitValue1String; set => SetProperty(ref _BitValue1String, value);
        }

        [JsonProperty("BitValue0String")]
        public string BitValue0String
        {
            get => _BitValue0String; set => SetProperty(ref _BitValue0String, value);
        }

        [JsonProperty("StringValue")]
        public string StringValue
        {
            get => _StringValue; set => SetProperty(ref _StringValue, value);
        }

        [JsonProperty("IntValue")]
        public int? IntValue
        {
            get => _IntValue; set => SetProperty(ref _IntValue, value);
        }

        [JsonProperty("BitValue")]
        public int? BitValue
        {
            get => _BitValue; set => SetProperty(ref _BitValue, value);
        }

        [JsonProperty("FormID")]
        public int FormID
        {
            // FormID becomes the "F" part of the reference built in ErrorDetail.
            get => _FormID;
            set => SetProperty(ref _FormID, value);
        }

        [JsonProperty("CommentVoluntaryFlag", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool IsCommentVoluntary
        {
            get => _isCommentVoluntary; set => SetProperty(ref _isCommentVoluntary, value);
        }

        [JsonProperty("CommentAlwaysFlag", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool IsCommentAlways
        {
            get => _isCommentAlways; set => SetProperty(ref _isCommentAlways, value);
        }

        [JsonProperty("CommentOnTriggerFlag", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool IsCommentOnTrigger
        {
            get => _isCommentOnTrigger; set => SetProperty(ref _isCommentOnTrigger, value);
        }

        [JsonProperty("TriggerValue")]
        public int? TriggerValue
        {
            get => _TriggerValue; set => SetProperty(ref _TriggerValue, value);
        }

        [JsonProperty("UpperTriggerValue")]
        public double? UpperTriggerValue
        {
            get => _UpperTriggerValue; set => SetProperty(ref _UpperTriggerValue, value);
        }

        [JsonProperty("LowerTriggerValue")]
        public double? LowerTriggerValue
        {
            get => _LowerTriggerValue; set => SetProperty(ref _LowerTriggerValue, value);
        }

        [JsonProperty("PhotoVoluntaryFlag", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool IsPhotoVoluntary
        {
            get => _isPhotoVoluntary; set => SetProperty(ref _isPhotoVoluntary, value);
        }

        [JsonProperty("PhotoAlwaysFlag", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool IsPhotoAlways
        {
            get => _isPhotoAlways; set => SetProperty(ref _isPhotoAlways, value);
        }

        [JsonProperty("PhotoOnTriggerFlag", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool IsPhotoOnTrigger
        {
            get => _isPhotoOnTrigger; set => SetProperty(ref _isPhotoOnTrigger, value);
        }

        [JsonProperty("MessageOnTriggerFlag", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool IsMessageOnTrigger
        {
            get => _isMessageOnTrigger; set => SetProperty(ref _isMessageOnTrigger, value);
        }

        [JsonProperty("MessageTriggerPrompt")]
        public string MessageTriggerPrompt
        {
            get => _messageTriggerPrompt; set => SetProperty(ref _messageTriggerPrompt, value);
        }

        [JsonProperty("MessageReverseTriggerPrompt")]
        public string MessageReverseTriggerPrompt
        {
            get => _messageReverseTriggerPrompt; set => SetProperty(ref _messageReverseTriggerPrompt, value);
        }

        [JsonProperty("ExtraDetails")]
        public string ExtraDetails
        {
            get => _ExtraDetails; set => SetProperty(ref _ExtraDetails, value);
        }

        /// <summary>
        ///     Gets or sets the default bit value.
        /// </summary>
        /// <value>The default bit value.</value>
        [JsonProperty("DefaultBitValue")]
        public int? DefaultBitValue
        {
            get => _defaultBitValue; set => SetProperty(ref _defaultBitValue, value);
        }

        /// <summary>
        ///     Gets or sets the default numeric value.
        /// </summary>
        /// <value>The default numeric value.</value>
        [JsonProperty("DefaultNumericValue")]
        public int? DefaultNumericValue
        {
            get => _defaultNumericValue; set => SetProperty(ref _defaultNumericValue, value);
        }

        /// <summary>
        ///     Gets or sets the default float value.
        /// </summary>
        /// <value>The default float value.</value>
        [JsonProperty("DefaultFloatValue")]
        public double? DefaultFloatValue
        {
            get => _defaultFloatValue; set => SetProperty(ref _defaultFloatValue, value);
        }

        /// <summary>
        ///     Gets or sets the default string value.
        /// </summary>
        /// <value>The default string value.</value>
        [JsonProperty("DefaultStringValue")]
        public string DefaultStringValue
        {
            get => _defaultStringValue; set => SetProperty(ref _defaultStringValue, value);
        }

        [JsonProperty("DefaultDateValue")]
        public DateTime? DefaultDateValue
        {
            get => _defaultDateValue; set => SetProperty(ref _defaultDateValue, value);
        }

        /// <summary>
        ///     Gets the default time value of the day (Time Of Day)
        /// </summary>
        /// <value>The default date value.</value>
        public TimeSpan? DefaultTimeValue
        {
            // Has no backing field or setter, so it is recomputed on each read. A DefaultDateValue
            // at half past two in the afternoon gives 14:30:00, and a null DefaultDateValue gives
            // null.
            get
            {
                if (DefaultDateValue != null)
                {
                    return DefaultDateValue.Value.TimeOfDay;
                }

                return null;
            }
        }

        /// <summary>
        ///     Gets or sets the default multivalue
        /// </summary>
        /// <value>The default multi value.</value>
        [JsonProperty("DefaultMultiValue")]
        public List<MultiValueModel> DefaultMultiValue
        {
            get => _defaultMultiValue; set => SetProperty(ref _defaultMultiValue, value);
        }

        /// <summary>
        /// DefaultTimeValue derives from DefaultDateValue, so a notice that DefaultDateValue
        /// changed is followed by a second notice for DefaultTimeValue. That second call carries a
        /// different name, so it does not trigger a third.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(DefaultDateValue))
            {
                OnPropertyChanged(nameof(DefaultTimeValue));
            }
        }

        [JsonProperty("CommentTriggerPrompt")]
        public string CommentTriggerPrompt
        {
            get => _commentTriggerPrompt; set => SetProperty(ref _commentTriggerPrompt, value);
        }

        [JsonProperty("PhotoTriggerPrompt")]
        public string PhotoTriggerPrompt
        {
            get => _photoTriggerPrompt; set => SetProperty(ref _photoTriggerPrompt, value);
        }

        [JsonProperty("DefaultCommentValue")]
        public string DefaultCommentValue
        {
            get => _defaultCommentValue; set => SetProperty(ref _defaultCommentValue, value);
        }

        /// <summary>
        /// Reads go through getFormResponseData, so the getter never returns null. Setting null
        /// only discards the current response, and the next read builds a fresh one.
        /// </summary>
        [JsonProperty("FormResponseData")]
        public FormResponseData formResponseData
        {
            get => getFormResponseData();
            set => SetProperty(ref _formResponseData, value);
        }

        /// <summary>
        /// On first use this creates the response, points it back at this element and calls its
        /// SetDefault. On every read it then copies ID and IDPrefix onto the response, so they
        /// follow this element without a separate save.
        /// </summary>
        private FormResponseData getFormResponseData()
        {
            if (_formResponseData == null)
            {
                _formResponseData = new FormResponseData();
                _formResponseData.FormElement = this;
                _formResponseData.SetDefault();
            }

            // When ID is null, the response keeps whatever FormElementID it already had.
            if (ID != null)
            {
                _formResponseData.FormElementID = ID.Value; //set the ID directly, no need to save
            }

            _formResponseData.FormElementIDPrefix = IDPrefix; //set the ID Prefix directly, no need to save

            return _formResponseData;
        }

        /// <summary>
        /// The server sends this as a string that holds JSON, and FormatObjectConverter turns that
        /// string into a FormatObject and back.
        /// </summary>
        [JsonConverter(typeof(FormatObjectConverter))]
        [JsonProperty("FormatString")]
        public FormatObject FormatObject
        {
            get => _FormatObject; set => SetProperty(ref _FormatObject, value);
        }

        /// <summary>
        /// Returns null when the element is usable and an error text with a reference otherwise.
        /// Only RadioSelect, Select, Slider and ChecklistControl are checked, so every other type
        /// yields null.
        /// </summary>
        [JsonIgnore]
        public string ErrorDetail
        {
            get
            {
                // For FormID 12, IDPrefix "A" and ID 5 this is "F12_FEA5". A response with
                // FormResponseID 30 and ID 7 extends it to "F12_FEA5_FRID30_FERID7".
                var reference = $"F{FormID}_FE{IDPrefix}{ID}";

                // Reading formResponseData creates a response if none exists, so this check always
                // passes and has the side effect of creating one.
                if (formResponseData != null)
                {
                    if (formResponseData.FormResponseID != null)
                    {
                        reference += $"_FRID{formResponseData.FormResponseID}";
                    }

                    if (formResponseData.ID != null)
                    {
                        reference += $"_FERID{formResponseData.ID}";
                    }
                }

                var strError = $"Error (Ref: {reference})";

                // Both select types need a non-empty option list in which every option has a
                // DisplayValue. A null list, an empty list or a single option without a display
                // text all produce the error.
                if (formElementTypeID == FormElementType.RadioSelect || formElementTypeID == FormElementType.Select)
                {
                    var valuesList = FormatObject?.SelectControl?.AllSelectValues;

                    if (valuesList == null || !valuesList.Any())
                    {
                        return strError;
                    }

                    foreach (var value in valuesList)
                    {
                        if (value.DisplayValue == null)
                        {
                            return strError;
                        }
                    }
                }

                // A slider needs at least two notch values, so a list of one value fails just like
                // a missing list.
                if (formElementTypeID == FormElementType.Slider)
                {
                    var valuesList = FormatObject?.SliderControl?.AllSliderValues;

                    if (valuesList == null || valuesList.Count < 2)
                    {
                        return strError;
                    }
                }

                // Checklists follow the same rule as the select types: the list must be non-empty
                // and each value must carry a DisplayValue.
                if (formElementTypeID == FormElementType.ChecklistControl)
                {
                    var valuesList = FormatObject?.ChecklistControl?.AllChecklistValues;

                    if (valuesList == null || !valuesList.Any())
                    {
                        return strError;
                    }

                    foreach (var value in valuesList)
                    {
                        if (value.DisplayValue == null)
                        {
                            return strError;
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Before writing, the response's link back to this element is cleared, so the response is
        /// serialized without pointing back to the element that contains it.
        /// </summary>
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            if (formResponseData != null)
            {
                formResponseData.FormElement = null;
            }
        }

        /// <summary>
        /// Restores the link cleared in OnSerializingMethod once writing is done.
        /// </summary>
        [OnSerialized]
        internal void OnSerializedMethod(StreamingContext context)
        {
            if (formResponseData != null)
            {
                formResponseData.FormElement = this;
            }
        }

        /// <summary>
        /// JSON does not carry the link back, so it is rebuilt after reading. Because the getter
        /// creates a response on demand, an element read without one gets a fresh default response
        /// here.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            if (formResponseData != null)
            {
                formResponseData.FormElement = this;
            }
        }

        #region Private Variables

        private string _alertTitle;

        private string _alertMessage;

        private string _alertPrompt;

        private FormResponseData _alertData;

        private FormResponseData _alertDataBackup;

        private List<MoreAction> _allMoreMenuItems;

        private int? _branchTriggerValue;

        private string _branchBeginMarkerName;

        private string _branchEndMarkerName;

        private bool _isRequired;

        private bool _rejectOnTriggerFlag;

        private bool _isReadOnly;

        private string _IDPrefix;

        private FormElementType _formElementTypeID;

        private bool _setDefault;

        private string _BitValue1String;

        private string _BitValue0String;

        private string _StringValue;

        private int? _IntValue;

        private int? _BitValue;

        private int _FormID;

        private bool _isCommentVoluntary;

        private bool _isCommentAlways;

        private bool _isCommentOnTrigger;

        private int? _TriggerValue;

        private double? _UpperTriggerValue;

        private double? _LowerTriggerValue;

        private bool _isPhotoVoluntary;

        private bool _isPhotoAlways;

        private bool _isPhotoOnTrigger;

        private bool _isMessageOnTrigger;

        private string _messageTriggerPrompt;

        private string _messageReverseTriggerPrompt;

        private string _ExtraDetails;

        private int? _defaultBitValue;

        private int? _defaultNumericValue;

        private double? _defaultFloatValue;

        private string _defaultStringValue;

        private DateTime? _defaultDateValue;

        private List<MultiValueModel> _defaultMultiValue;

        private string _commentTriggerPrompt;

        private string _photoTriggerPrompt;

        private string _defaultCommentValue;

        /// <summary>
        /// Stays null until formResponseData is first read or set.
        /// </summary>
        private FormResponseData _formResponseData;

        private FormatObject _FormatObject;
        #endregion
    }

    /// <summary>
    /// Notch values for a slider, read from the "allNotchValues" key. ErrorDetail requires at least
    /// two of them.
    /// </summary>
    public class SliderFormatProperties : PropertyChangedModel
    {
        #region Private Variables

        private List<NotchValue> _AllSliderValues;
        #endregion

        [JsonProperty("allNotchValues")]
        public List<NotchValue> AllSliderValues
        {
            get => _AllSliderValues;
            set => SetProperty(ref _AllSliderValues, value);
        }
    }

    /// <summary>
    /// Option list used by both Select and RadioSelect elements.
    /// </summary>
    public class PickerFormatProperties : PropertyChangedModel
    {
        #region Private Variables

        private List<NotchValue> _AllSelectValues;
        #endregion

        [JsonProperty("allSelectValues")]
        public List<NotchValue> AllSelectValues
        {
            get => _AllSelectValues;
            set => SetProperty(ref _AllSelectValues, value);
        }
    }

    /// <summary>
    /// Entries shown by a checklist element. Each needs a DisplayValue to pass ErrorDetail.
    /// </summary>
    public class ChecklistControlFormatProperties : PropertyChangedModel
    {
        #region Private Variables

        private List<NotchValue> _allChecklistValues;
        #endregion

        [JsonProperty("allChecklistValues")]
        public List<NotchValue> AllChecklistValues
        {
            get => _allChecklistValues;
            set => SetProperty(ref _allChecklistValues, value);
        }
    }

    /// <summary>
    /// Converts between the string token stored under "FormatString" and a FormatObject whose
    /// control sections are parsed out of that string.
    /// </summary>
    class FormatObjectConverter : JsonConverter
    {
        /// <summary>
        /// Always writes a single JSON string value, never a nested object.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            FormatObject formatObject = value as FormatObject;

            // When raw text is kept, it is written back verbatim, so the output comes from
            // TextValue and not from the three control properties.
            if (formatObject != null && !string.IsNullOrWhiteSpace(formatObject.TextValue))
            {
                writer.WriteValue(formatObject.TextValue);
            }
            else
            {
                // Without raw text, the whole object is serialized to JSON text and that text is
                // written as a string. TextValue is JsonIgnore, so it is not part of that text.
                writer.WriteValue(JsonConvert.SerializeObject(value));
            }
        }

        /// <summary>
        /// The token is cast to string, so a null token yields null and a number or boolean token
        /// makes the cast throw. Blank text also produces null rather than an empty FormatObject.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            string strValue = (string)reader.Value;

            if (string.IsNullOrWhiteSpace(strValue))
            {
                return null;
            }

            // Each section is parsed on its own from the same text. A missing or malformed section
            // leaves only that control null, while TextValue still keeps the complete text for
            // writing back.
            return new FormatObject()
            {
                TextValue = strValue,
                SelectControl = GetKeyValue<PickerFormatProperties>(strValue, "SelectControl"),
                SliderControl = GetKeyValue<SliderFormatProperties>(strValue, "SliderControl"),
                ChecklistControl = GetKeyValue<ChecklistControlFormatProperties>(strValue, "ChecklistControl")
            };
        }

        /// <summary>
        /// Matches only the exact FormatObject type, not subclasses of it.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(FormatObject));
        }

        /// <summary>
        /// Parses the text as a JSON object, takes the token under the given key, turns it back
        /// into JSON text and deserializes that text as T. With text {"SliderControl":{...}} and
        /// key "SelectControl", the indexer finds nothing and the result is default(T).
        /// </summary>
        public T GetKeyValue<T>(string jsonString, string key)
        {
            // Any failure here returns default(T), which for these reference types is null, and no
            // exception reaches ReadJson. This includes text that is not a JSON object and a
            // section that does not fit T.
            try
            {
                if (string.IsNullOrWhiteSpace(jsonString))
                {
                    return default(T);
                }

                string strValue = JObject.Parse(jsonString)[key]?.ToString();

                if (string.IsNullOrWhiteSpace(strValue))
                {
                    return default(T);
                }

                return JsonConvert.DeserializeObject<T>(strValue);
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }

    /// <summary>
    /// Holds the three parsed control sections together with the raw text they came from. Usually
    /// only the section matching the element's type is filled.
    /// </summary>
    public class FormatObject : PropertyChangedModel
    {
        public FormatObject()
        {
        }

        #region Private Variables

        private SliderFormatProperties _SliderControl;

        private PickerFormatProperties _SelectControl;

        private ChecklistControlFormatProperties _checklistControl;

        private string _TextValue;
        #endregion

        [JsonProperty("SliderControl")]
        public SliderFormatProperties SliderControl
        {
            get => _SliderControl;
            set => SetProperty(ref _SliderControl, value);
        }

        [JsonProperty("SelectControl")]
        public PickerFormatProperties SelectControl
        {
            get => _SelectControl;
            set => SetProperty(ref _SelectControl, value);
        }

        [JsonProperty("ChecklistControl")]
        public ChecklistControlFormatProperties ChecklistControl
        {
            get => _checklistControl;
            set => SetProperty(ref _checklistControl, value);
        }

        /// <summary>
        /// The raw "FormatString" text set by ReadJson. When it is not blank, WriteJson emits it
        /// unchanged.
        /// </summary>
        [JsonIgnore]
        public string TextValue
        {
            get => _TextValue;
            set => SetProperty(ref _TextValue, value);
        }
    }
}
