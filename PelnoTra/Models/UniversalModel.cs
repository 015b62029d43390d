/*
 * Defines one response envelope that the API's JSON is deserialized into, whatever the endpoint.
 * Each field is bound by JsonProperty to a key in the payload. A given response fills only the
 * keys it carries, and the rest keep their defaults: null for objects and lists, 0 for ints and
 * false for Success. Callers read the field for the endpoint they called.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace PelnoTra.Models
{
    public class UniversalModel : BaseAPIModel
    {
        [JsonProperty("success")]
        public bool Success;

        [JsonProperty("allPotentialCustomers")]
        public List<PotentialCustomer> AllPotentialCustomers;

        /// <summary>
        /// AllUserCustomers and AllCustomerUsers both hold UserCustomer lists, but they come from
        /// different JSON keys.
        /// </summary>
        [JsonProperty("allUserCustomers")]
        public List<UserCustomer> AllUserCustomers;

        [JsonProperty("allCustomerUsers")]
        public List<UserCustomer> AllCustomerUsers;

        [JsonProperty("appVersion")]
        public AppVersion AppVersion;

        /// <summary>
        /// FormResponseID, ServiceLogID and TaskID stay 0 when their key is absent, so 0 cannot be
        /// told apart from a missing value.
        /// </summary>
        [JsonProperty("formResponseID")]
        public int FormResponseID;

        /// <summary>
        /// These two are ObservableCollection rather than List, so UI bindings see items that are
        /// added or removed later.
        /// </summary>
        [JsonProperty("allFormElements")]
        public ObservableCollection<FormElement> AllFormElements;

        [JsonProperty("allEquipment")]
        public ObservableCollection<Equipment> AllEquipment;

        [JsonProperty("allForms")]
        public List<Form> AllForms;

        [JsonProperty("allTaskResults")]
        public List<NotchValue> AllTaskResults;

        [JsonProperty("allTaskTypes")]
        public List<NotchValue> AllTaskTypes;

        [JsonProperty("Form")]
        public Form Form;

        [JsonProperty("ServiceLogType")]
        public ServiceLogType ServiceLogType;

        [JsonProperty("ServiceLog")]
        public ServiceLog ServiceLog;

        /// <summary>
        /// The JSON key is plural, but the field holds a single EquipmentNote.
        /// </summary>
        [JsonProperty("EquipmentNotes")]
        public EquipmentNote EquipmentNote;

        /// <summary>
        /// EquipmentAssignment, EquipmentSpecifications and Equipment are three keys that all
        /// deserialize into the Equipment type or a subclass of it named after the key.
        /// </summary>
        [JsonProperty("EquipmentAssignment")]
        public EquipmentAssignment EquipmentAssignment;

        [JsonProperty("EquipmentSpecifications")]
        public EquipmentSpecifications EquipmentSpecifications;

        [JsonProperty("Resource")]
        public ResourceModel Resource;

        [JsonProperty("serviceLogID")]
        public int ServiceLogID;

        [JsonProperty("taskID")]
        public int TaskID;

        /// <summary>
        /// Here the field name differs from its JSON key, as with Task to TaskModel and File to
        /// FileRecord, so search by the key when tracing a payload.
        /// </summary>
        [JsonProperty("Task")]
        public TaskModel TaskModel;

        [JsonProperty("User")]
        public User User;

        [JsonProperty("redirect")]
        public string Redirect;

        [JsonProperty("allPageEntities")]
        public DynamicPageEntity AllPageEntities;

        [JsonProperty("UserCustomer")]
        public UserCustomer UserCustomer;

        [JsonProperty("Equipment")]
        public Equipment Equipment;

        [JsonProperty("File")]
        public FileRecord FileRecord;

        [JsonProperty("allDiscardedObjects")]
        public List<string> AllDiscardedObjects;

        [JsonProperty("equipmentTag")]
        public EquipmentTag EquipmentTag;

        [JsonProperty("EquipmentSite")]
        public EquipmentSite EquipmentSite;

        [JsonProperty("CustomerClient")]
        public CustomerClient CustomerClient;

        [JsonProperty("CustomerJob")]
        public CustomerJob CustomerJob;
    }
}
