/*
 * Version-check model read from JSON: the minimum and recommended app versions arrive as strings
 * and become System.Version through VersionStringSerializer, while the description and ID raise
 * change notifications via SetProperty. The constructor leaves both versions null, so a response
 * without them yields nulls rather than a zero version.
 */
using System;
using Newtonsoft.Json;

namespace PelnoTra.Models
{
    public class AppVersion : BaseAPIModel
    {   
        private string _Description;
        [JsonProperty("Description")]
        public string Description
        {
            get { return _Description; }
            set
            {
                SetProperty(ref _Description, value, nameof(Description));
            }
        }

        /// <summary>
        /// Plain public field: Json.NET still maps it by its name, but assigning it raises no
        /// change notification.
        /// </summary>
        public string Message;

        private Version _minAppVersion;
        [JsonProperty("minAppVersion")]
        [JsonConverter(typeof(VersionStringSerializer))]
        public Version minAppVersion
        {
            get { return _minAppVersion; }
            set
            {
                    SetProperty(ref _minAppVersion, value, nameof(minAppVersion));
            }
        }

        private Version _recommendedAppVersion;
        [JsonProperty("recommendedAppVersion")]
        [JsonConverter(typeof(VersionStringSerializer))]
        public Version recommendedAppVersion {
            get { return _recommendedAppVersion; }
            set
            {
                SetProperty(ref _recommendedAppVersion, value, nameof(recommendedAppVersion));
            }
        }

        public AppVersion()
        {
            Description = "";
            minAppVersion = null;
            recommendedAppVersion = null;
        }
    }
}
