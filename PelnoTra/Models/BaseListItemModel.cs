/*
 * Base for list-row models that adds two display names, MajorName and MinorName, bound to the
 * same-named JSON keys and raising change notifications through the inherited SetProperty.
 */
using Newtonsoft.Json;

namespace PelnoTra.Models
{   
    public class BaseListItemModel : BaseAPIModel
    {
        private string _MajorName;
        [JsonProperty("MajorName")]
        public string MajorName
        {
            get { return _MajorName; }
            set
            {
                SetProperty(ref _MajorName, value, nameof(MajorName));
            }
        }

        private string _MinorName;
        [JsonProperty("MinorName")]
        public string MinorName
        {
            get { return _MinorName; }
            set
            {
                SetProperty(ref _MinorName, value, nameof(MinorName));
            }
        }
    }
}
