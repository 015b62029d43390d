/*
 * Models a named list item loaded from JSON, and shows its Name wherever the object is turned into
 * text.
 */
using Newtonsoft.Json;
using PelnoTra.Converters;

namespace PelnoTra.Models
{
    public class ServiceLogSubType : BaseListItemModel
    {
        private string _name;

        [JsonProperty("Name")]
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public override string ToString() => Name;
    }
}
