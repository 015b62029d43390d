/*
 * Shared base for API models: an optional error read from the "error" key and skipped when null,
 * raw response text kept out of JSON, and a nullable ID that notifies on change.
 */
using Newtonsoft.Json;
using PelnoTra.Helpers;
using Realms;

namespace PelnoTra.Models
{
    public class BaseAPIModel : PropertyChangedModel
    {
        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
        public Error Error;

        [JsonIgnore]
        public string JSONResponse;

        protected long? _ID;
        [JsonProperty("ID")]
        public long? ID
        {
            get { return _ID; }
            set
            {
                SetProperty(ref _ID, value, nameof(ID));
            }
        }
    }
}
