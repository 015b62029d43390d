/*
 * Adds to the list-item base the permission flags and ownership IDs shared by editable server
 * objects, all mapped from JSON. The four flags pass through IntToBoolJsonConverter and are set to
 * false when the JSON leaves them out. The customer and equipment IDs stay null when absent.
 */
using Newtonsoft.Json;
using PelnoTra.Converters;

namespace PelnoTra.Models
{
    /// <summary>
    /// Common base of everything edited through EditablePageViewModel: what the user may do with
    /// the object, and the customer and equipment it belongs to.
    /// </summary>
    public class EditableModel : BaseListItemModel
    {
        private bool _isEditable;
        /// <summary>
        /// With Populate and DefaultValue(false), a response that leaves out IsEditable still sets
        /// it to false. IsAddable, IsDeletable and HasAdminRights follow the same pattern.
        /// </summary>
        [JsonProperty("IsEditable", DefaultValueHandling = DefaultValueHandling.Populate)]
        [System.ComponentModel.DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool IsEditable
        {
            get { return _isEditable; }
            set { SetProperty(ref _isEditable, value, nameof(IsEditable)); }
        }

        private bool _isAddable;
        [JsonProperty("IsAddable", DefaultValueHandling = DefaultValueHandling.Populate)]
        [System.ComponentModel.DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool IsAddable
        {
            get { return _isAddable; }
            set { SetProperty(ref _isAddable, value, nameof(IsAddable)); }
        }

        private bool _isDeletable;
        [JsonProperty("IsDeletable", DefaultValueHandling = DefaultValueHandling.Populate)]
        [System.ComponentModel.DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool IsDeletable
        {
            get { return _isDeletable; }
            set { SetProperty(ref _isDeletable, value, nameof(IsDeletable)); }
        }

        private bool _hasAdminRights;
        [JsonProperty("HasAdminRights", DefaultValueHandling = DefaultValueHandling.Populate)]
        [System.ComponentModel.DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool HasAdminRights
        {
            get { return _hasAdminRights; }
            set { SetProperty(ref _hasAdminRights, value, nameof(HasAdminRights)); }
        }

        private long? _equipmentID;
        /// <summary>
        /// Nullable, so an object that belongs to no equipment keeps null rather than 0. The JSON
        /// key is lower camel case, unlike the flags above.
        /// </summary>
        [JsonProperty("equipmentID")]
        public long? EquipmentID
        {
            get { return _equipmentID; }
            set { SetProperty(ref _equipmentID, value, nameof(EquipmentID)); }
        }

        private long? _customerID;
        [JsonProperty("customerID")]
        public long? CustomerID
        {
            get { return _customerID; }
            set { SetProperty(ref _customerID, value, nameof(CustomerID)); }
        }

        /// <summary>
        /// Serialized as a nested object under the EditingUserCustomer key, so it travels with the
        /// model whenever the model is written to JSON.
        /// </summary>
        private UserCustomer _editingUserCustomer;
        /// <summary>
        /// The user-customer link the object is created or edited under; its ID goes into the
        /// query string of the put.
        /// </summary>
        [JsonProperty("EditingUserCustomer")]
        public UserCustomer EditingUserCustomer
        {
            get { return _editingUserCustomer; }
            set { SetProperty(ref _editingUserCustomer, value, nameof(EditingUserCustomer)); }
        }

        /// <summary>
        /// Adds nothing beyond the base constructor. Every field starts at its type's default, so
        /// all flags are false and both IDs are null until set.
        /// </summary>
        public EditableModel() : base()
        {
        }
    }
}
