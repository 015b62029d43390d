using Newtonsoft.Json;
using Realms;
using System;
using Xamarin.Forms;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using PelnoTra.Converters;
using System.Runtime.Serialization;

namespace PelnoTra.Models
{
    public class Form : BaseListItemModel
    {
        // Private variables
        private string _Name;
        private string _info;
        private bool? _isSample;
        private bool _highlightIncomplete = false;
        private bool _isSavable;
        private bool _isSubmittable = true;
        private bool _isReadOnly = false;
        private ObservableCollection<FormElement> _formElements;
        private FormResponse _formResponse;

        #region Properties

        // Public accessors
        [JsonProperty("Name")]
        public string Name { get { return this._Name; } set { SetProperty(ref this._Name, value); } }

        [JsonProperty("Info")]
        public string Info { get { return this._info; } set { SetProperty(ref this._info, value); } }

        [JsonProperty("isSample")]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool? IsSample { get { return this._isSample; } set { SetProperty(ref this._isSample, value); } }

        [JsonIgnore]
        public bool HighlightIncomplete
        {
            get { return this._highlightIncomplete; }
            set { SetProperty(ref this._highlightIncomplete, value); }
        }

        [JsonProperty("IsSavable")]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool IsSavable
        {
            get { return this._isSavable; }
            set { SetProperty(ref this._isSavable, value); }
        }

        [JsonProperty("IsSubmittable")]
        [DefaultValue(true)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool IsSubmittable
        {
            get { return this._isSubmittable; }
            set { SetProperty(ref this._isSubmittable, value); }
        }

        [JsonProperty("isReadOnly", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool IsReadOnly
        {
            get { return this._isReadOnly; }
            set { SetProperty(ref this._isReadOnly, value); }
        }

        [Obsolete("formElements is deprecated, please use formResponse.responseData instead.")]
        [JsonProperty("FormElements")]
        public ObservableCollection<FormElement> FormElements {
            get { return this._formElements; }
            set { SetProperty(ref this._formElements, value); } 
        }

        [JsonProperty("FormResponse")]
        public FormResponse FormResponse {
            get {
                if (this._formResponse != null)
                {
                    this._formResponse.Form = this;
                }
                
                return this._formResponse;
            }
            set
            {
                if(this._formResponse != null)
                {
                    this._formResponse.Form = this;
                }

                SetProperty(ref this._formResponse, value); 
            }
        }


        #endregion

        #region LocalFile handling
        public int NumLocalPhotos()
        {
            int numLocalPhotos = 0;
            if (FormResponse != null)
            {
                foreach (FormResponseData data in FormResponse.ResponseData)
                {
                    foreach (PhotoRecord file in data.MediaFilePaths)
                    {
                        if (file.IsLocal && !file.Delete)
                            numLocalPhotos++;

                    }
                }
            }

            return numLocalPhotos;
        }

        public int NumLocalPhotosSubmitted()
        {
            int numLocalPhotos = 0;
            if (FormResponse != null)
            {
                foreach (FormResponseData data in FormResponse.ResponseData)
                {
                    foreach (PhotoRecord file in data.MediaFilePaths)
                    {
                        if (file.IsLocal && file.Submitted)
                            numLocalPhotos++;

                    }
                }
            }

            return numLocalPhotos;
        }
        #endregion

        #region Constructors
        public Form()
        {
            this.Name = "";
            this.FormResponse = null;
        }

        public Form(Form form, UserCustomer userCustomer, Equipment equipment)
        {
            this.Name = form?.Name;
            this.Info = form?.Info;
            this.MajorName = form?.MajorName;
            this.MinorName = form?.MinorName;
            this.ID = form?.ID;
            this.IsSavable = form?.IsSavable ?? true;
            this.IsSubmittable = form?.IsSubmittable ?? false;
            this.IsReadOnly = form?.IsReadOnly ?? true;

            FormResponse formResponse = new FormResponse(userCustomer, equipment, this);

            if(form?.FormResponse != null)
            {
                this.FormResponse = form.FormResponse;

                if (form.ID != null)
                {
                    this.FormResponse.FormID = (long)form.ID;
                }
                if (form.IsReadOnly)
                {
                    this.FormResponse.IsReadOnly = form.IsReadOnly;
                }
                this.FormResponse.EditingUserCustomer = userCustomer;
                this.FormResponse.CommencedDatestamp = DateTime.Now;
            }
            else
            {
                this.FormResponse = formResponse;
            }
        }
        #endregion

        #region Serialization
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            if (this.FormResponse != null)
            {
                this.FormResponse.Form = null;
            }
        }

        [OnSerialized]
        internal void OnSerializedMethod(StreamingContext context)
        {
            if (this.FormResponse != null)
            {
                this.FormResponse.Form = this;
            }
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            if(this.FormResponse != null)
            {
                this.FormResponse.Form = this;

                if (this.FormElements != null && this.FormElements.Any() == true)
                {
                    this.FormResponse.ResponseData = new List<FormResponseData>(this.FormElements.Select(c => c.formResponseData));
                }
            }
        }
        #endregion

    }

}
