/*
 * Describes a signed-in user as read from the API: name, sign-in details, security level, customer
 * genus labels and token. Each property keeps a private backing field and sets it through the base
 * class's SetProperty, so views bound to it are notified of changes. The constructor starts the
 * display strings as empty.
 */
using Newtonsoft.Json;

namespace PelnoTra.Models
{
    public class User : BaseAPIModel
    {
        private string _Name;
        [JsonProperty("Name")]
        public string Name
        {
            get
            { return this._Name; }
            set
            {
                this.SetProperty(ref this._Name, value);
            }
        }

        private string _Username;
        [JsonProperty("Username")]
        public string Username
        {
            get
            { return this._Username; }
            set
            {
                this.SetProperty(ref this._Username, value);
            }
        }

        private string _Domain;
        [JsonProperty("Domain")]
        public string Domain
        {
            get
            { return this._Domain; }
            set
            {
                this.SetProperty(ref this._Domain, value);
            }
        }

        private string _PreviousSignIn;
        [JsonProperty("PreviousSignIn")]
        public string PreviousSignIn
        {
            get
            { return this._PreviousSignIn; }
            set
            {
                this.SetProperty(ref this._PreviousSignIn, value);
            }
        }

        private string _DaysAgo;
        [JsonProperty("DaysAgo")]
        public string DaysAgo
        {
            get
            { return this._DaysAgo; }
            set
            {
                this.SetProperty(ref this._DaysAgo, value);
            }
        }

        private int _SecurityLevel;
        [JsonProperty("SecurityLevel")]
        public int SecurityLevel
        {
            get
            { return this._SecurityLevel; }
            set
            {
                this.SetProperty(ref this._SecurityLevel, value);
            }
        }

        private string _SecurityLevelName;
        [JsonProperty("SecurityLevelName")]
        public string SecurityLevelName
        {
            get
            { return this._SecurityLevelName; }
            set
            {
                this.SetProperty(ref this._SecurityLevelName, value);
            }
        }

        private string _SecurityLevelDescription;
        [JsonProperty("SecurityLevelDescription")]
        public string SecurityLevelDescription
        {
            get
            { return this._SecurityLevelDescription; }
            set
            {
                this.SetProperty(ref this._SecurityLevelDescription, value);
            }
        }

        /// <summary>
        /// No initializer or static constructor assigns this, so it is always false on User.
        /// UserCustomer hides it with its own static field set to true.
        /// </summary>
        public static readonly bool IsUserCustomer;

        private string _CustomerGenus;
        [JsonProperty("CustomerGenus")]
        public string CustomerGenus
        {
            get
            { return this._CustomerGenus; }
            set
            {
                this.SetProperty(ref this._CustomerGenus, value);
                // ClientCustomerString is defined on UserCustomer and built from CustomerGenus, so
                // bound views refresh that derived text when the genus changes.
                OnPropertyChanged("IsUserCustomer");
                OnPropertyChanged("ClientCustomerString");
            }
        }

        private string _CustomerGenusPlural;
        [JsonProperty("CustomerGenusPlural")]
        public string CustomerGenusPlural
        {
            get
            { return this._CustomerGenusPlural; }
            set
            {
                this.SetProperty(ref this._CustomerGenusPlural, value);
            }
        }

        private string _Token;
        [JsonProperty("Token")]
        public string Token
        {
            get
            { return this._Token; }
            set
            {
                this.SetProperty(ref this._Token, value);
            }
        }


        /// <summary>
        /// Name, Username, PreviousSignIn, DaysAgo and Token start as empty strings. Domain, the
        /// security-level names, CustomerGenus, CustomerGenusPlural and SecurityLevel are left at
        /// their defaults of null and 0.
        /// </summary>
        public User()
        {
            this.Error = null;
            this.ID = 0;
            this.Name = "";
            this.Username = "";
            this.PreviousSignIn = "";
            this.DaysAgo = "";
            this.Token = "";
        }
    }
}
