using Newtonsoft.Json;

namespace PelnoTra.Models
{
    /// <summary>
    /// One chosen value of a checklist or radio answer.
    /// </summary>
    public class MultiValueModel
    {
        [JsonProperty("IntValue")]
        public int IntValue { get; set; }

        [JsonProperty("StringValue")]
        public string StringValue { get; set; }
    }
}
