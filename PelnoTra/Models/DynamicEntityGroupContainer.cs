/*
 * JSON wrapper for one group of rows: the metadata arrives as the container's own properties and
 * the rows arrive under "allGroupItems". Reading AllGroupItems copies the container's title, short
 * name, subtitle, flags and add URL onto the held DynamicEntityGroup, so the returned group
 * reflects the container's current metadata. The three constructors either build an empty group
 * from given or default values or wrap an existing group.
 */
using Newtonsoft.Json;
using Xamarin.Forms;

namespace PelnoTra.Models
{   
    public class DynamicEntityGroupContainer : BaseAPIModel
    {
        /// <summary>
        /// Title, ShortName, Subtitle and AddURL are plain auto-properties without change
        /// notification, unlike the three flags.
        /// </summary>
        [JsonProperty("Title")]
        public string Title { get; set; }

        [JsonProperty("ShortName")]
        public string ShortName { get; set; }

        [JsonProperty("Subtitle")]
        public string Subtitle { get; set; }

        private bool _isCachable;
        [JsonProperty("IsCachable")]
        public bool IsCachable 
        { 
            get { return _isCachable; } 
            set { 
                SetProperty(ref _isCachable, value, nameof(IsCachable));
            } 
        }

        private bool _isCrawlable;
        [JsonProperty("IsCrawlable")]
        public bool IsCrawlable 
        { 
            get { return _isCrawlable; } 
            set {
                SetProperty(ref _isCrawlable, value, nameof(IsCrawlable));
            }        
        }

        private bool _isSearchable;
        [JsonProperty("IsSearchable")]
        public bool IsSearchable 
        { 
            get { return _isSearchable; } 
            set {
                SetProperty(ref _isSearchable, value, nameof(IsSearchable));
            } 
        }

        [JsonProperty("AddURL")]
        public string AddURL { get; set; }

        private DynamicEntityGroup _AllGroupItems;

        [JsonProperty("allGroupItems")]
        public DynamicEntityGroup AllGroupItems
        {
            // Metadata is pushed on every read and overwrites anything set on the group directly;
            // for example, a container Title "Jobs" with a group Title "" yields a group titled
            // "Jobs" after this get.
            get 
            {
                if (_AllGroupItems != null)
                {
                    _AllGroupItems.Title = Title;
                    _AllGroupItems.ShortName = ShortName;
                    _AllGroupItems.Subtitle = Subtitle;
                    _AllGroupItems.IsCachable = IsCachable;
                    _AllGroupItems.IsCrawlable = IsCrawlable;
                    _AllGroupItems.IsSearchable = IsSearchable;
                    _AllGroupItems.AddURL = AddURL;
                }
                return _AllGroupItems; 
            }
            set
            {
                // Stores the group unchanged; it picks up the container's metadata only on the
                // next read.
                _AllGroupItems = value;
            }
        }

        public DynamicEntityGroupContainer()
        {
            Title = "";
            ShortName = "";
            IsCachable = true;
            IsCrawlable = false;
            IsSearchable = false;
            // Ensures AllGroupItems is not null after construction; AddURL is still null at this
            // point.
            AllGroupItems = new DynamicEntityGroup(Title, ShortName, IsCachable, IsCrawlable, IsSearchable, AddURL);
        }

        public DynamicEntityGroupContainer(string title, string shortName, bool isCachable, bool isCrawlable, bool isSearchable)
        {
            Title = title;
            ShortName = shortName;
            IsCachable = isCachable;
            IsCrawlable = isCrawlable;
            IsSearchable = isSearchable;
            AllGroupItems = new DynamicEntityGroup(Title, ShortName, IsCachable, IsCrawlable, IsSearchable, AddURL);
        }

        public DynamicEntityGroupContainer(DynamicEntityGroup dynamicEntityGroup)
        {
            Title = dynamicEntityGroup.Title;
            ShortName = dynamicEntityGroup.ShortName;
            Subtitle = dynamicEntityGroup.Subtitle;
            IsCachable = dynamicEntityGroup.IsCachable;
            IsCrawlable = dynamicEntityGroup.IsCrawlable;
            IsSearchable = dynamicEntityGroup.IsSearchable;
            AddURL = dynamicEntityGroup.AddURL;
            // The given group is kept by reference, not copied, so later reads write the
            // container's metadata back into the caller's instance.
            AllGroupItems = dynamicEntityGroup;
        }
    }
}
