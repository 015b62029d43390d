/*
 * FileRecord models a file attachment read from JSON. It turns the stored URL into either a remote
 * http(s) address or a path on the device, and from that gives an image source, a cache location
 * and a status text for the user. FullURL is the hub: IsLocal, ImageSource and both download
 * properties are derived from it. Any property change re-raises FileDownloadState and
 * FileDownloadProgress. Each instance also listens for "DownloadProgressChanged" messages to
 * refresh that pair when a record with the same URL reports progress.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Runtime.CompilerServices;
using System.Web;

using Newtonsoft.Json;
using Realms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PelnoTra.Models
{
    public class FileRecord : BaseAPIModel
    {
        // Private variables
        private string _url;
        private string _filename;
        private string _fileSize;
        private long? _customerID;
        private long? _userID;
        private long? _userCustomerID;
        private bool _isCachable = false;
        private bool _isDynamic = false;

        #region Properties

        // Public accessors

        [JsonProperty("URL")]
        public string URL
        {
            get { return this._url; }
            set { SetProperty(ref this._url, value); }
        }

        /// <summary>
        /// Resolved in order: an empty or whitespace URL gives null, and an absolute http/https URL
        /// is returned unchanged. A rooted path that exists is also returned unchanged. Any other
        /// rooted path is searched for under AppDataDirectory, and a relative path is placed under
        /// AppDataDirectory.
        /// </summary>
        public string FullURL
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.URL))
                {
                    return null;
                }

                if (FileRecord.IsURLString(this.URL))
                {
                    return this.URL;
                }

                // A rooted path that is missing as given is retried under AppDataDirectory with
                // ever longer trailing parts. For "/a/b/c.pdf" it tries AppData/c.pdf, then
                // AppData/b/c.pdf, then AppData/a/b/c.pdf, and returns the first that exists, or
                // the original URL if none exist.
                if (this.URL.StartsWith("/", StringComparison.Ordinal))
                {
                    if (File.Exists(this.URL))
                        return this.URL;

                    DirectoryInfo directoryInfo = new DirectoryInfo(this.URL);
                    List<string> directoryNames = new List<string>();

                    DirectoryInfo currentDirectory = directoryInfo;

                    while (currentDirectory != null && currentDirectory.Name != directoryInfo.Root.Name)
                    {
                        // Inserting at index 0 builds the suffix from the innermost name outward,
                        // so the join keeps the path order.
                        directoryNames.Insert(0, currentDirectory.Name);
                        currentDirectory = currentDirectory.Parent;

                        string path = Path.Combine (FileSystem.AppDataDirectory, string.Join("/", directoryNames.ToArray ()));

                        if (File.Exists(path))
                            return path;
                    }

                    return this.URL;
                }
                else
                {

                    return Path.Combine(FileSystem.AppDataDirectory, this.URL);
                }
            }
        }

        [JsonIgnore]
        public ImageSource ImageSource
        {
            get
            {
                // When IsLocal is false, FullURL has passed IsURLString, so the Uri constructor
                // gets an absolute http(s) address.
                if (this.IsLocal)
                {
                    return ImageSource.FromFile(this.FullURL);
                }
                else
                {
                    return new UriImageSource
                    {
                        Uri = new Uri(this.FullURL)
                    };
                }
            }
        }

        [JsonProperty("SourceFilename")]
        public string Filename
        {
            // The placeholder keeps CachePath from combining a null segment.
            get { return this._filename == null ? "no_filename_provided" : this._filename; }
            set
            {
                this._filename = value;
                OnPropertyChanged("Filename");
            }
        }

        public string URLHash
        {
            get { return Helpers.Hashes.CreateMD5(this.URL); }
        }

        [JsonIgnore]
        public string CachePath
        {
            get
            {
                // The layout is cache/files/<MD5 of URL>/<Filename>. The hash folder keeps files
                // with the same name but different URLs apart.
                return Path.Combine(Path.Combine(Path.Combine(FileSystem.CacheDirectory, "files"), this.URLHash), this.Filename);
            }
        }

        [JsonProperty("FileSize")]
        public string FileSize
        {
            get { return this._fileSize; }
            set { SetProperty(ref this._fileSize, value); }
        }

        [JsonProperty("customerID")]
        public long? CustomerID
        {
            get { return this._customerID; }
            set { SetProperty(ref this._customerID, value); }
        }

        [JsonProperty("userID")]
        public long? UserID
        {
            get { return this._userID; }
            set { SetProperty(ref this._userID, value); }
        }

        [JsonProperty("userCustomerID")]
        public long? UserCustomerID
        {
            get { return this._userCustomerID; }
            set { SetProperty(ref this._userCustomerID, value); }
        }

        /// <summary>
        /// With Populate, JSON that lacks IsCachable sets it to true. An instance built without
        /// deserializing keeps the field's false.
        /// </summary>
        [JsonProperty("IsCachable", DefaultValueHandling = DefaultValueHandling.Populate)]
        [System.ComponentModel.DefaultValue(true)]
        public bool IsCachable
        {
            get { return this._isCachable; }
            set { SetProperty(ref this._isCachable, value); }
        }

        [JsonProperty("IsDynamic", DefaultValueHandling = DefaultValueHandling.Populate)]
        [System.ComponentModel.DefaultValue(false)]
        public bool IsDynamic
        {
            get { return this._isDynamic; }
            set { SetProperty(ref this._isDynamic, value); }
        }

        public Boolean IsLocal
        {
            get
            {
                // An empty URL makes FullURL null, and TryCreate fails on null, so such a record
                // counts as local.
                return !IsURLString(this.FullURL);
            }
        }

        static public bool IsURLString(string urlString)
        {
            Uri result;
            // Only absolute URIs with the http or https scheme count; file: and other schemes are
            // treated as local.
            return Uri.TryCreate(urlString, UriKind.Absolute, out result) && (result.Scheme == "https" || result.Scheme == "http");
        }

        #endregion


        #region Constructors

        // Constructor
        public FileRecord()
        {
            MessagingCenter.Subscribe<FileRecord>(this, "DownloadProgressChanged", sender =>
            {
                // Records are matched by URL, not by reference, so every instance showing the same
                // file refreshes when any one reports progress.
                if (sender.URL == this.URL)
                {
                    OnPropertyChanged("FileDownloadState");
                    OnPropertyChanged("FileDownloadProgress");
                }
            });
        }

        #endregion

        #region Property Changed Event
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // A URL change also raises FullURL and ImageSource, because both are derived from it.
            switch (propertyName)
            {
                case "URL":
                    OnPropertyChanged("FullURL");
                    OnPropertyChanged("ImageSource");
                    break;
            }

            // The guard stops recursion: raising the download pair re-enters this method, which
            // then skips raising them again.
            if (propertyName != "FileDownloadState" &&
                propertyName != "FileDownloadProgress")
            {
                OnPropertyChanged("FileDownloadState");
                OnPropertyChanged("FileDownloadProgress");
            }
        }
        #endregion

        #region File Helpers
        [JsonIgnore]
        public double? FileDownloadProgress => IsLocal ? null : App.SessionManager.DownloadFileStatus(this);

        [JsonIgnore]
        public string FileDownloadState
        {
            get
            {
                if (IsLocal)
                    return "Tap to open file";

                // A remote file that is not cachable gets this text whatever its progress is.
                if (IsCachable == false)
                    return "Tap to download and open file";

                // null means no download has started and -1 means the download failed. Values
                // below 1 mean it is in progress, and 1 or more means it is done. For example, 0.4
                // gives "Downloading" and 1.0 falls through to "Tap to open file".
                double? downloadProgress = this.FileDownloadProgress;
                if (downloadProgress == null)
                    return "Tap to download file";
                else if (downloadProgress == -1)
                    return "Download failed";
                else if (downloadProgress < 1)
                    return "Downloading";

                return "Tap to open file";
            }
        }
        #endregion

        #region Converters
        public PhotoRecord GetAsPhotoRecord()
        {
            // The raw _url is copied rather than FullURL, so the photo record gets the unresolved
            // value.
            return new PhotoRecord
            {
                Source = this._url,
            };
        }
        #endregion
    }

}
