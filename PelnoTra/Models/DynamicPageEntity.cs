/*
 * Holds one server-sent page as bindable properties mapped from JSON. The computed AllGroups
 * property flattens the page's group containers into the groups they carry, and it is rebuilt on
 * every read.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace PelnoTra.Models
{
    /// <summary>
    /// One page of the server-driven navigation: its title, an info banner, and groups of entries.
    /// </summary>
    public class DynamicPageEntity : BaseAPIModel
    {
        private string _title;
        [JsonProperty("Title")]
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value, nameof(Title)); }
        }

        private string _URL;
        [JsonProperty("URL")]
        public string URL
        {
            get { return _URL; }
            set { SetProperty(ref _URL, value, nameof(URL)); }
        }

        private string _info;
        [JsonProperty("Info")]
        public string Info
        {
            get { return _info; }
            set { SetProperty(ref _info, value, nameof(Info)); }
        }

        private List<DynamicEntityGroupContainer> _allGroupContainers;
        [JsonProperty("allGroups")]
        public List<DynamicEntityGroupContainer> AllGroupContainers
        {
            get { return _allGroupContainers; }
            set
            {
                // AllGroups has no field of its own, so its change is raised here by hand. It is
                // raised even when SetProperty found the same list, while adding to or removing
                // from the list afterwards raises nothing.
                SetProperty(ref _allGroupContainers, value, nameof(AllGroupContainers));
                OnPropertyChanged(nameof(AllGroups));
            }
        }

        /// <summary>
        /// The groups of the containers, each carrying its container's header and flags.
        /// </summary>
        [JsonIgnore]
        public List<DynamicEntityGroup> AllGroups
        {
            get
            {
                if (AllGroupContainers == null)
                {
                    return new List<DynamicEntityGroup>();
                }
                // Null containers and containers without groups are dropped, so the result can be
                // shorter than AllGroupContainers.
                return AllGroupContainers.Where(c => c != null && c.AllGroupItems != null).Select(c => c.AllGroupItems).ToList();
            }
        }

        public DynamicPageEntity()
        {
            // Starting with an empty list gives a page built on the device somewhere to add
            // containers. JSON can still set it to null, and AllGroups handles that case.
            AllGroupContainers = new List<DynamicEntityGroupContainer>();
        }

        public DynamicPageEntity(string title) : this()
        {
            Title = title;
        }
    }
}
