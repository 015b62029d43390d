using Newtonsoft.Json;

namespace PelnoTra.Models
{
    /// <summary>
    /// Information for the user that is not an error; Dialogs shows the description.
    /// </summary>
    public class InfoModel
    {
        [JsonProperty("ID")]
        public int? ID { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }
    }
}
