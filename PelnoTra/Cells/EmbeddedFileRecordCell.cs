/*
 * Shows a single file record as a FileRecordView inside a cell, instead of the labelled layout the
 * other cells use. The URL, Filename and IsCachable bindable properties are copied into one
 * private FileRecord whenever they or the binding context change, and the view binds to that
 * record's Filename, FileDownloadProgress and FileDownloadState. A long click hands the record to
 * FileRecordSelector.DownloadFileRecord, and a click hands it to FileRecordSelector.ViewFileRecord
 * together with this cell.
 */
using Xamarin.Forms;
using PelnoTra.Controls;
using PelnoTra.Models;
using PelnoTra.CustomViews;
using System.Runtime.CompilerServices;

namespace PelnoTra.Cells
{
    public class EmbeddedFileRecordCell : BaseCell
    {
        public static readonly BindableProperty URLProperty =
            BindableProperty.Create(
                propertyName:           nameof(URL),
                returnType:             typeof(string),
                declaringType:          typeof(EmbeddedFileRecordCell),
                defaultBindingMode:     BindingMode.OneWay);
        
        public static readonly BindableProperty FilenameProperty =
            BindableProperty.Create(
                propertyName:           nameof(Filename),
                returnType:             typeof(string),
                declaringType:          typeof(EmbeddedFileRecordCell),
                defaultBindingMode:     BindingMode.OneWay);

        /// <summary>
        /// Defaults to true, and that value reaches the FileRecord on the first binding-context
        /// change.
        /// </summary>
        public static readonly BindableProperty IsCachableProperty =
            BindableProperty.Create(
                propertyName:           nameof(IsCachable),
                returnType:             typeof(bool),
                declaringType:          typeof(EmbeddedFileRecordCell),
                defaultBindingMode:     BindingMode.OneWay,
                defaultValue:           true);

        public string URL
        {
            get => (string)GetValue(URLProperty);
            set => SetValue(URLProperty, value);
        }

        public string Filename
        {
            get => (string)GetValue(FilenameProperty);
            set => SetValue(FilenameProperty, value);
        }

        public bool IsCachable
        {
            get => (bool)GetValue(IsCachableProperty);
            set => SetValue(IsCachableProperty, value);
        }

        /// <summary>
        /// One record and one view per cell for its whole life; the property setters update this
        /// record in place rather than replacing it.
        /// </summary>
        readonly FileRecord _fileRecord = new FileRecord();
        readonly FileRecordView _fileRecordView = new FileRecordView();

        /// <summary>
        /// Each read reapplies the bindings and commands but returns the same view instance.
        /// </summary>
        public override View Content
        {
            get
            {
                _fileRecordView
                    .SetBinding(FileRecordView.TextProperty, "Filename");
                _fileRecordView
                    .SetBinding(FileRecordView.DownloadProgressProperty, "FileDownloadProgress");
                _fileRecordView
                    .SetBinding(FileRecordView.DownloadDetailTextProperty, "FileDownloadState");

                _fileRecordView.LongClicked = new Command<FileRecord>(FileRecordSelector.DownloadFileRecord);

                // The lambda captures this so ViewFileRecord receives the cell along with the
                // record.
                _fileRecordView.Clicked = new Command<FileRecord>(arg => {
                    FileRecordSelector.ViewFileRecord(arg, this);
                });

                // Setting the view's BindingContext explicitly makes its bindings resolve against
                // _fileRecord instead of inheriting the cell's context.
                _fileRecordView.BindingContext = _fileRecord;

                return _fileRecordView;
            }
        }

        public EmbeddedFileRecordCell()
        {
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            UpdateURL();
            UpdateFilename();
            UpdateIsCachable();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if(propertyName == "URL")
                UpdateURL();

            if(propertyName == "Filename")
                UpdateFilename();

            if(propertyName == "IsCachable")
                UpdateIsCachable();
        }

        void UpdateURL()
        {
            _fileRecord.URL = URL;
        }

        void UpdateFilename()
        {
            _fileRecord.Filename = Filename;
        }

        void UpdateIsCachable()
        {
            _fileRecord.IsCachable = IsCachable;
        }
    }
}
