/*
 * Two JSON models for server-described list rows. MoreAction pairs a label with a URL.
 * DynamicEntity extends the list-item base with link URLs, left and right icon and text, detail
 * text and image, cache and crawl flags, and a list of MoreAction entries. Every property goes
 * through SetProperty, so assigning a different value notifies bound views, while reassigning the
 * same value does nothing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PelnoTra.Models
{
    /// <summary>
    /// A single extra action for a row, read from the entries of the "allMoreButtonItems" array.
    /// </summary>
    public class MoreAction : PropertyChangedModel
    {
        private string _name;
        [JsonProperty("Name")]
        public string Name
        {
            get { return _name; }
            set
            {
                SetProperty(ref _name, value, nameof(Name));
            }
        }
    
        private string _URL;
        [JsonProperty("URL")]
        public string URL
        {
            get { return _URL; }
            set
            {
                SetProperty(ref _URL, value, nameof(URL));
            }
        }

    }

    /// <summary>
    /// One row in a DynamicEntityGroup; icon and image values are kept as the raw strings received.
    /// </summary>
    public class DynamicEntity : BaseListItemModel
    {
        private string _URL;
        /// <summary>
        /// URL and ExternalURL are separate JSON keys kept side by side; nothing here derives one
        /// from the other.
        /// </summary>
        [JsonProperty("URL")]
        public string URL
        {
            get { return _URL; }
            set
            {
                SetProperty(ref _URL, value, nameof(URL));
            }
        }

        private string _ExternalURL;
        [JsonProperty("ExternalURL")]
        public string ExternalURL
        {
            get { return _ExternalURL; }
            set
            {
                SetProperty(ref _ExternalURL, value, nameof(ExternalURL));
            }
        }

        private string _LeftIcon;
        [JsonProperty("LeftIcon")]
        public string LeftIcon
        {
            get { return _LeftIcon; }
            set
            {
                SetProperty(ref _LeftIcon, value, nameof(LeftIcon));
            }
        }

        private string _LeftText;
        [JsonProperty("LeftText")]
        public string LeftText
        {
            get { return _LeftText; }
            set
            {
                SetProperty(ref _LeftText, value, nameof(LeftText));
            }
        }

        private string _RightIcon;
        [JsonProperty("RightIcon")]
        public string RightIcon
        {
            get { return _RightIcon; }
            set
            {
                SetProperty(ref _RightIcon, value, nameof(RightIcon));
            }
        }

        private string _RightText;
        [JsonProperty("RightText")]
        public string RightText
        {
            get { return _RightText; }
            set
            {
                SetProperty(ref _RightText, value, nameof(RightText));
            }
        }

        private string _DetailText;
        [JsonProperty("DetailText")]
        public string DetailText
        {
            get { return _DetailText; }
            set
            {
                SetProperty(ref _DetailText, value, nameof(DetailText));
            }
        }

        private string _DetailImage;
        [JsonProperty("DetailImage")]
        public string DetailImage
        {
            get { return _DetailImage; }
            set
            {
                SetProperty(ref _DetailImage, value, nameof(DetailImage));
            }
        }

        /// <summary>
        /// Starts true, so a row whose JSON omits IsCachable counts as cachable, whereas
        /// IsCrawlable below starts false.
        /// </summary>
        private bool _isCachable = true;
        [JsonProperty("IsCachable")]
        public bool IsCachable
        {
            get { return _isCachable; }
            set
            {
                SetProperty(ref _isCachable, value, nameof(IsCachable));
            }
        }

        private bool _isCrawlable;
        [JsonProperty("IsCrawlable")]
        public bool IsCrawlable
        {
            get { return _isCrawlable; }
            set
            {
                SetProperty(ref _isCrawlable, value, nameof(IsCrawlable));
            }
        }

        private List<MoreAction> _moreActions;
        /// <summary>
        /// The JSON key is "allMoreButtonItems", not the property name, so the payload must use
        /// that spelling.
        /// </summary>
        [JsonProperty("allMoreButtonItems")]
        public List<MoreAction> MoreActions
        {
            get { return _moreActions; }
            set
            {
                // Equality here is by list reference, so adding to or removing from the current
                // list raises no notification; only assigning another list instance does.
                SetProperty(ref _moreActions, value, nameof(MoreActions));
            }
        }
    }
}
