/*
 * Extends User with the customer a user belongs to and the labels that customer uses for its
 * entities. These include display flags and singular and plural genus names for tasks, task types
 * and equipment states. Like User, each property raises change notifications through SetProperty.
 * ClientCustomerString combines the customer genus and name into one display line.
 */
using Newtonsoft.Json;

namespace PelnoTra.Models
{
    public class UserCustomer : User
    {
        /// <summary>
        /// Because this is static and marked new, which IsUserCustomer is read depends on the type
        /// named at the access site: UserCustomer.IsUserCustomer is true, while User.IsUserCustomer
        /// stays false.
        /// </summary>
        public static new bool IsUserCustomer = true;

        /// <summary>
        /// With CustomerGenus "Client" and CustomerName "North Yard", this gives "Client: North
        /// Yard". string.Format writes a null genus as empty text, giving ": North Yard".
        /// </summary>
        public string ClientCustomerString
        {
            get { return string.Format("{0}: {1}", this.CustomerGenus, this.CustomerName); }
        }

        private int _userID;
        [JsonProperty("userID")]
        public int userID
        {
            get
            { return this._userID; }
            set
            {
                this.SetProperty(ref this._userID, value);
            }
        }

        private int _CustomerID;
        [JsonProperty("CustomerID")]
        public int CustomerID
        {
            get
            { return this._CustomerID; }
            set
            {
                this.SetProperty(ref this._CustomerID, value);
            }
        }

        private string _CustomerName;
        [JsonProperty("CustomerName")]
        public string CustomerName
        {
            get
            { return this._CustomerName; }
            set
            {
                this.SetProperty(ref this._CustomerName, value);
                // The notification is raised here because ClientCustomerString has no setter of
                // its own; without it, bound views would keep showing the old customer name.
                OnPropertyChanged("IsUserCustomer");
                OnPropertyChanged("ClientCustomerString");
            }
        }

        private bool _DisplayMakes;
        [JsonProperty("DisplayMakes")]
        public bool DisplayMakes
        {
            get
            { return this._DisplayMakes; }
            set
            {
                this.SetProperty(ref this._DisplayMakes, value);
            }
        }

        private bool _DisplayClasses;
        [JsonProperty("DisplayClasses")]
        public bool DisplayClasses
        {
            get
            { return this._DisplayClasses; }
            set
            {
                this.SetProperty(ref this._DisplayClasses, value);
            }
        }

        private string _Genus;
        [JsonProperty("Genus")]
        public string Genus
        {
            get
            { return this._Genus; }
            set
            {
                this.SetProperty(ref this._Genus, value);
            }
        }

        private string _GenusPlural;
        [JsonProperty("GenusPlural")]
        public string GenusPlural
        {
            get
            { return this._GenusPlural; }
            set
            {
                this.SetProperty(ref this._GenusPlural, value);
            }
        }

        private string _TaskGenus;
        [JsonProperty("TaskGenus")]
        public string TaskGenus
        {
            get
            { return this._TaskGenus; }
            set
            {
                this.SetProperty(ref this._TaskGenus, value);
            }
        }

        private string _TaskGenusPlural;
        [JsonProperty("TaskGenusPlural")]
        public string TaskGenusPlural
        {
            get
            { return this._TaskGenusPlural; }
            set
            {
                this.SetProperty(ref this._TaskGenusPlural, value);
            }
        }

        private string _TaskTypeGenus;
        [JsonProperty("TaskTypeGenus")]
        public string TaskTypeGenus
        {
            get
            { return this._TaskTypeGenus; }
            set
            {
                this.SetProperty(ref this._TaskTypeGenus, value);
            }
        }

        private string _TaskTypeGenusPlural;
        [JsonProperty("TaskTypeGenusPlural")]
        public string TaskTypeGenusPlural
        {
            get
            { return this._TaskTypeGenusPlural; }
            set
            {
                this.SetProperty(ref this._TaskTypeGenusPlural, value);
            }
        }

        private string _EquipmentStateGenus;
        [JsonProperty("EquipmentStateGenus")]
        public string EquipmentStateGenus
        {
            get
            { return this._EquipmentStateGenus; }
            set
            {
                this.SetProperty(ref this._EquipmentStateGenus, value);
            }
        }

        private string _EquipmentStateGenusPlural;
        [JsonProperty("EquipmentStateGenusPlural")]
        public string EquipmentStateGenusPlural
        {
            get
            { return this._EquipmentStateGenusPlural; }
            set
            {
                this.SetProperty(ref this._EquipmentStateGenusPlural, value);
            }
        }


        /// <summary>
        /// The base User constructor runs first, and several of its assignments are repeated here.
        /// DisplayClasses, EquipmentStateGenus, EquipmentStateGenusPlural, CustomerGenus and
        /// CustomerGenusPlural are not set, so they keep false or null.
        /// </summary>
        public UserCustomer()
        {
            this.Error = null;
            this.ID = 0;
            this.Name = "";
            this.userID = 0;
            this.Username = "";
            this.SecurityLevel = 0;
            this.SecurityLevelName = "";
            this.SecurityLevelDescription = "";
            this.CustomerID = 0;
            this.CustomerName = "";
            this.PreviousSignIn = "";
            this.DaysAgo = "";
            this.DisplayMakes = false;
            this.Genus = "";
            this.GenusPlural = "";
            this.TaskGenus = "";
            this.TaskGenusPlural = "";
            this.TaskTypeGenus = "";
            this.TaskTypeGenusPlural = "";
        }
    }
}
