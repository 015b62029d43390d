/*
 * Carries a status code, its description and a URL read from JSON fields, with the constructor
 * starting them at zero and empty strings.
 */
using Newtonsoft.Json;

namespace PelnoTra.Models
{
    public class StateModel
    {
        [JsonProperty("status")]
        public int Status;
        [JsonProperty("statusDescription")]
        public string StatusDescription;
        [JsonProperty("URL")]
        public string URL;

        public StateModel() : base()
        {
            Status = 0;
            StatusDescription = "";
            URL = "";
        }  
    }
}
