/*
 * Holds one form response as change-notifying, JSON-mapped properties, and derives from its
 * answers the list that the page shows. ResponseDataFiltered is rebuilt from ResponseData on every
 * read and on each BranchIsTriggered change of an answer. It edits one kept ObservableCollection
 * in place instead of replacing it, so a bound list sees only row inserts and removals. The
 * constructor that takes a form, user-customer and equipment fills in the identifiers of a new
 * response. UpdateIdentifiers pushes the response and element IDs down into each answer before
 * saving, and the photo counts and GetPhotoRecordDataContent serve the upload of the answers'
 * local photos.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PelnoTra.Converters;

namespace PelnoTra.Models
{
    /// <summary>
    /// One filled-in instance of a Form: an answer (FormResponseData) per form element, and the
    /// customer, equipment, site and job it was filled in for.
    /// </summary>
    public class FormResponse : EditableModel
    {
        private Form _form;
        /// <summary>
        /// The form this response answers. Form clears it while it serializes itself, so the two
        /// do not write each other in a loop.
        /// </summary>
        [JsonProperty("Form")]
        public Form Form
        {
            get { return _form; }
            set { SetProperty(ref _form, value, nameof(Form)); }
        }

        private long _formID;
        [JsonProperty("formID")]
        public long FormID
        {
            get { return _formID; }
            set { SetProperty(ref _formID, value, nameof(FormID)); }
        }

        private long? _userCustomerID;
        [JsonProperty("userCustomerID")]
        public long? UserCustomerID
        {
            get { return _userCustomerID; }
            set { SetProperty(ref _userCustomerID, value, nameof(UserCustomerID)); }
        }

        private long? _equipmentSiteID;
        [JsonProperty("equipmentSiteID")]
        public long? EquipmentSiteID
        {
            get { return _equipmentSiteID; }
            set { SetProperty(ref _equipmentSiteID, value, nameof(EquipmentSiteID)); }
        }

        private long? _customerClientID;
        [JsonProperty("customerClientID")]
        public long? CustomerClientID
        {
            get { return _customerClientID; }
            set { SetProperty(ref _customerClientID, value, nameof(CustomerClientID)); }
        }

        private long? _customerJobID;
        [JsonProperty("customerJobID")]
        public long? CustomerJobID
        {
            get { return _customerJobID; }
            set { SetProperty(ref _customerJobID, value, nameof(CustomerJobID)); }
        }

        private bool _isReadOnly;
        /// <summary>
        /// When the JSON has no isReadOnly key, Populate writes the DefaultValue, false, into the
        /// property. The same holds for isPresubmitted and isUploading below.
        /// </summary>
        [JsonProperty("isReadOnly", DefaultValueHandling = DefaultValueHandling.Populate)]
        [System.ComponentModel.DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set { SetProperty(ref _isReadOnly, value, nameof(IsReadOnly)); }
        }

        private bool _isPresubmitted;
        /// <summary>
        /// True for a draft saved for later, false once submitted.
        /// </summary>
        [JsonProperty("isPresubmitted", DefaultValueHandling = DefaultValueHandling.Populate)]
        [System.ComponentModel.DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool IsPresubmitted
        {
            get { return _isPresubmitted; }
            set { SetProperty(ref _isPresubmitted, value, nameof(IsPresubmitted)); }
        }

        private bool _isUploading;
        [JsonProperty("isUploading", DefaultValueHandling = DefaultValueHandling.Populate)]
        [System.ComponentModel.DefaultValue(false)]
        [JsonConverter(typeof(IntToBoolJsonConverter))]
        public bool IsUploading
        {
            get { return _isUploading; }
            set { SetProperty(ref _isUploading, value, nameof(IsUploading)); }
        }

        private DateTime? _commencedDatestamp;
        [JsonProperty("CommencedDatestamp")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? CommencedDatestamp
        {
            get { return _commencedDatestamp; }
            set { SetProperty(ref _commencedDatestamp, value, nameof(CommencedDatestamp)); }
        }

        private DateTime? _responseDatestamp;
        [JsonProperty("ResponseDatestamp")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? ResponseDatestamp
        {
            get { return _responseDatestamp; }
            set { SetProperty(ref _responseDatestamp, value, nameof(ResponseDatestamp)); }
        }

        private List<FormResponseData> _responseData;
        [JsonProperty("responseData")]
        public List<FormResponseData> ResponseData
        {
            get { return _responseData; }
            set
            {
                SetProperty(ref _responseData, value, nameof(ResponseData));
                // This is raised after each set, whatever SetProperty did, so a binding re-reads
                // ResponseDataFiltered, whose getter rebuilds the shown rows from the new list.
                OnPropertyChanged(nameof(ResponseDataFiltered));
            }
        }

        // A question that opens or closes its branch updates the shown rows in place, so that a
        // list bound to ResponseDataFiltered shows or hides the branch.
        private void ResponseData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of BranchIsTriggered rebuilds the rows; other edits of an answer leave
            // the shown list as it is.
            if (e.PropertyName == nameof(FormResponseData.BranchIsTriggered))
            {
                UpdateResponseDataFiltered();
                // The notice makes bindings read the getter, which rebuilds again; that second
                // pass changes nothing because the collection already matches.
                OnPropertyChanged(nameof(ResponseDataFiltered));
            }
        }

        /// <summary>
        /// This is one instance for the object's whole life: the getter always hands out this same
        /// collection, so a list bound to it keeps receiving its Insert and RemoveAt notices.
        /// </summary>
        private readonly ObservableCollection<FormResponseData> _responseDataFiltered = new ObservableCollection<FormResponseData>();

        /// <summary>
        /// The answers shown and sent: ResponseData without the branch markers, and without the
        /// rows of a branch whose trigger question is not triggered. A branch is the rows between
        /// the markers named by the trigger question's BranchBeginMarkerName and
        /// BranchEndMarkerName (a marker's name is its StringValue).
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<FormResponseData> ResponseDataFiltered
        {
            get
            {
                // Rebuilt on each read, so rows added straight to the ResponseData list, which
                // raises no notice of its own, appear the next time this is read.
                UpdateResponseDataFiltered();
                return _responseDataFiltered;
            }
        }

        private void UpdateResponseDataFiltered()
        {
            // A null ResponseData counts as empty, which ends with every shown row removed.
            var rows = ResponseData ?? new List<FormResponseData>();
            // These are indexes into rows of everything to leave out; a row hidden by more than
            // one branch is still listed once.
            var hidden = new HashSet<int>();

            for (int i = 0; i < rows.Count; i++)
            {
                if (IsBranchMarker(rows[i]))
                {
                    // Markers are never shown, whatever the state of their branch.
                    hidden.Add(i);
                }
                if (rows[i] != null)
                {
                    // Removing before adding keeps one subscription per row from this object,
                    // however often the rows are rebuilt, so a change does not trigger several
                    // rebuilds.
                    rows[i].PropertyChanged -= ResponseData_PropertyChanged;
                    rows[i].PropertyChanged += ResponseData_PropertyChanged;
                }
            }

            for (int i = 0; i < rows.Count; i++)
            {
                var element = rows[i]?.FormElement;
                // Only a question that is not triggered hides anything; a triggered question, or a
                // row with no element, hides nothing. Its branch can still be hidden by another
                // untriggered question that names the same markers.
                if (element == null || rows[i].BranchIsTriggered)
                {
                    continue;
                }
                // A question that names only one of the two markers hides nothing.
                if (string.IsNullOrEmpty(element.BranchBeginMarkerName) || string.IsNullOrEmpty(element.BranchEndMarkerName))
                {
                    continue;
                }

                // FindMarker takes the first marker with the name; if either marker is missing,
                // the branch is left shown.
                int begin = FindMarker(rows, element.BranchBeginMarkerName);
                int end = FindMarker(rows, element.BranchEndMarkerName);
                if (begin < 0 || end < 0)
                {
                    continue;
                }

                // Rows strictly between the markers are hidden, whichever of the two comes first.
                // For example, with an untriggered question at 0 naming a begin marker at 1 and an
                // end marker at 4, rows 2 and 3 are hidden, 1 and 4 are hidden as markers, and
                // rows 0 and 5 are shown.
                for (int j = Math.Min(begin, end) + 1; j < Math.Max(begin, end); j++)
                {
                    // A question that sits inside its own branch is not hidden by that branch, so
                    // it stays shown where it can still be answered.
                    if (j != i)
                    {
                        hidden.Add(j);
                    }
                }
            }

            // Null rows are dropped here as well, so result keeps ResponseData's order minus the
            // hidden and null rows.
            var result = new List<FormResponseData>();
            for (int i = 0; i < rows.Count; i++)
            {
                if (rows[i] != null && !hidden.Contains(i))
                {
                    result.Add(rows[i]);
                }
            }

            // The collection is kept and changed in place, row by row.
            for (int i = _responseDataFiltered.Count - 1; i >= 0; i--)
            {
                // Walking from the end lets RemoveAt run without shifting rows not yet checked.
                // Contains compares with Equals, so a row stays only while result still holds it.
                if (!result.Contains(_responseDataFiltered[i]))
                {
                    _responseDataFiltered.RemoveAt(i);
                }
            }
            for (int i = 0; i < result.Count; i++)
            {
                // After the removals, the kept rows stand in list order, so each position either
                // already holds result[i] or needs it inserted. For example, with shown [q0, q5]
                // and result [q0, q2, q3, q5], q2 is inserted at 1, q3 at 2, and q5 then matches
                // at 3.
                if (i >= _responseDataFiltered.Count || _responseDataFiltered[i] != result[i])
                {
                    _responseDataFiltered.Insert(i, result[i]);
                }
            }
        }

        private static bool IsBranchMarker(FormResponseData data)
        {
            // A null row, or a row without an element, gives a null type, which equals neither
            // marker type.
            var type = data?.FormElement?.formElementTypeID;
            return type == FormElementType.BranchBeginMarker || type == FormElementType.BranchEndMarker;
        }

        private static int FindMarker(List<FormResponseData> rows, string name)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                // FormElement is not null here because IsBranchMarker returned true; the name must
                // match StringValue exactly, case included.
                if (IsBranchMarker(rows[i]) && rows[i].FormElement.StringValue == name)
                {
                    return i;
                }
            }
            // A return of -1 tells the caller that no marker with this name exists.
            return -1;
        }

        #region Constructors
        public FormResponse() : base()
        {
            // A new response has an empty answer list rather than null, and going through the
            // setter also raises the ResponseDataFiltered notice.
            ResponseData = new List<FormResponseData>();
        }

        /// <summary>
        /// A new response to form, filled in by the user-customer for the equipment (either may be
        /// null).
        /// </summary>
        public FormResponse(UserCustomer userCustomer, Equipment equipment, Form form) : this()
        {
            Form = form;
            // A form without an ID leaves FormID at its default.
            if (form?.ID != null)
            {
                FormID = (long)form.ID;
            }
            // A response is read-only exactly when its form is, and a null form gives false.
            // IsEditable is set afterwards from IsReadOnly, so the two start opposite.
            IsReadOnly = form?.IsReadOnly ?? false;
            IsEditable = !IsReadOnly;
            // Each of these IDs is null when its source object is null.
            UserCustomerID = userCustomer?.ID;
            CustomerID = userCustomer?.CustomerID;
            EditingUserCustomer = userCustomer;
            EquipmentID = equipment?.ID;
            EquipmentSiteID = equipment?.EquipmentSiteID;
            // This is the device's local time when the response is made, not when it is submitted.
            CommencedDatestamp = DateTime.Now;
        }
        #endregion

        /// <summary>
        /// Copies the response's ID, and each answer's element ID and prefix, into the answers
        /// before they are saved or submitted.
        /// </summary>
        public void UpdateIdentifiers()
        {
            if (ResponseData == null)
            {
                return;
            }

            foreach (var data in ResponseData)
            {
                if (data == null)
                {
                    continue;
                }
                // Every non-null answer gets this response's ID, even a null one, so the answers
                // of a response not yet saved carry no response ID.
                data.FormResponseID = ID;
                // Answers whose element has no ID keep the element ID and prefix they already had.
                if (data.FormElement?.ID != null)
                {
                    data.FormElementID = data.FormElement.ID.Value;
                    data.FormElementIDPrefix = data.FormElement.IDPrefix;
                }
            }
        }

        #region LocalFile handling
        /// <summary>
        /// Counts local photos over all answers that are not marked for deletion. Together with
        /// NumLocalPhotosSubmitted, it gives the outbox row's "n of m files sent".
        /// </summary>
        public int NumLocalPhotos()
        {
            int numLocalPhotos = 0;
            if (ResponseData != null)
            {
                foreach (FormResponseData data in ResponseData)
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

        /// <summary>
        /// Counts the local photos already marked Submitted, across all answers.
        /// </summary>
        public int NumLocalPhotosSubmitted()
        {
            int numLocalPhotos = 0;
            if (ResponseData != null)
            {
                foreach (FormResponseData data in ResponseData)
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

        /// <summary>
        /// Adds one photo of an answer to the body of putCheckFormPhoto: the answer's identifiers
        /// as fields and the photo file as the part "file".
        /// </summary>
        public async Task<MultipartFormDataContent> GetPhotoRecordDataContent(FormResponseData data, PhotoRecord photo, MultipartFormDataContent content)
        {
            // Passing an existing content adds this photo's fields and file to it; null starts a
            // new body.
            if (content == null)
            {
                content = new MultipartFormDataContent();
            }

            // The response and answer IDs are sent only once they exist; formElementID is always
            // sent.
            if (ID != null)
            {
                content.Add(new StringContent(ID.ToString()), "formResponseID");
            }
            if (data.ID != null)
            {
                content.Add(new StringContent(data.ID.ToString()), "formResponseDataID");
            }
            content.Add(new StringContent(data.FormElementID.ToString()), "formElementID");
            if (data.FormElementIDPrefix != null)
            {
                content.Add(new StringContent(data.FormElementIDPrefix), "formElementIDPrefix");
            }

            string path = photo.FullSource;
            // Reads the whole file into memory on a pool thread, so the calling thread is not
            // blocked; a missing or unreadable file makes the await throw.
            byte[] bytes = await Task.Run(() => File.ReadAllBytes(path));
            var fileContent = new ByteArrayContent(bytes);
            fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            // The part's file name is the last segment of the local path.
            content.Add(fileContent, "file", Path.GetFileName(path));

            // Returns the content that was passed in, or the new one, now holding this photo.
            return content;
        }
        #endregion
    }
}
