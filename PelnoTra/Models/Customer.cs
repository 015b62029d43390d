/*
 * Customer model with a notifying name and an integer userID.
 */
using Newtonsoft.Json;

namespace PelnoTra.Models
{
    public class Customer : BaseAPIModel
    {
        private string _Name;
        [JsonProperty("Name")]
        public string Name
        {
            get { return _Name; }
            set
            {
                SetProperty(ref _Name, value, nameof(Name));
            }
        }

        private int _userID;
        [JsonProperty("userID")]
        public int userID
        {
            get { return _userID; }
            set
            {
                SetProperty(ref _userID, value, nameof(userID));
            }
        }

        /// <summary>
        /// Json.NET builds the object through this constructor, so fields missing from a response
        /// keep these defaults: ID 0 instead of null and the placeholder name.
        /// </summary>
        public Customer()
        {
            Error = null;
            ID = 0;
            Name = "Default Name";
            userID = 0;
        }
    }
}
