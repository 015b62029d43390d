using System.Collections.Generic;
using Newtonsoft.Json;

namespace PelnoTra.Models
{
    /// <summary>
    /// An error as the server sends it under the "error" key, or as the app makes it for a local
    /// failure (ErrorHelper.GenerateError).
    /// </summary>
    public class Error
    {
        [JsonProperty("ID")]
        public ErrorType ID { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("Message")]
        public string Message { get; set; }

        /// <summary>
        /// The whole server reply for this error, {"error":{...}}, so that a locally made error
        /// can stand in for a response text and be parsed back like one.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(new Dictionary<string, Error> { { "error", this } });
        }
    }
}
