/*
 * A row for a file record. It shows a title and a right-aligned detail label, with an optional
 * download progress bar and status text below them and a red-tinted delete icon on the right. Each
 * bindable property is copied into its control by an Update method. That method runs when
 * OnPropertyChanged reports that property, and all of them run again when the binding context
 * changes. Taps and long taps on the content area go through XamEffects commands. The delete icon
 * has its own tap recognizer. Both paths pass the BindingContext as the command parameter, and the
 * commands are typed Command<FileRecord>.
 */
using System;
using FFImageLoading.Transformations;
using PelnoTra.Models;
using XamEffects;
using Xamarin.Forms;

namespace PelnoTra.CustomViews
{
    public class FileRecordView : ContentView
    {
        public static readonly BindableProperty ShowDeleteButtonProperty = BindableProperty.Create("ShowDeleteButton", typeof(bool), typeof(FileRecordView), false, BindingMode.OneWay);
        public bool ShowDeleteButton
        {
            get { return (bool)GetValue(ShowDeleteButtonProperty); }
            set
            {
                SetValue(ShowDeleteButtonProperty, value);
            }
        }

        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(FileRecordView), null, BindingMode.OneWay);
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        public static readonly BindableProperty DetailTextProperty = BindableProperty.Create("DetailText", typeof(string), typeof(FileRecordView), null, BindingMode.OneWay);
        public string DetailText
        {
            get { return (string)GetValue(DetailTextProperty); }
            set
            {
                SetValue(DetailTextProperty, value);
            }
        }

        /// <summary>
        /// DownloadProgress is nullable so that "no download" can be told apart from "zero
        /// progress". Null or a negative value hides the bar.
        /// </summary>
        public static readonly BindableProperty DownloadProgressProperty = BindableProperty.Create("DownloadProgress", typeof(double?), typeof(FileRecordView), null, BindingMode.OneWay);
        public double? DownloadProgress
        {
            get { return (double?)GetValue(DownloadProgressProperty); }
            set
            {
                SetValue(DownloadProgressProperty, value);
            }
        }

        public static readonly BindableProperty DownloadDetailTextProperty = BindableProperty.Create("DownloadDetailText", typeof(string), typeof(FileRecordView), null, BindingMode.OneWay);
        public string DownloadDetailText
        {
            get { return (string)GetValue(DownloadDetailTextProperty); }
            set
            {
                SetValue(DownloadDetailTextProperty, value);
            }
        }

        /// <summary>
        /// All three commands are typed on FileRecord and take the row's BindingContext as their
        /// parameter, so the context is expected to be a FileRecord.
        /// </summary>
        public static readonly BindableProperty DeleteClickedProperty = BindableProperty.Create("DeleteClicked", typeof(Command<FileRecord>), typeof(FileRecordView), null, BindingMode.OneWay);
        public Command<FileRecord> DeleteClicked
        {
            get { return (Command<FileRecord>)GetValue(DeleteClickedProperty); }
            set
            {
                SetValue(DeleteClickedProperty, value);
            }
        }

        public static readonly BindableProperty ClickedProperty = BindableProperty.Create("Clicked", typeof(Command<FileRecord>), typeof(FileRecordView), null, BindingMode.OneWay);
        public Command<FileRecord> Clicked
        {
            get { return (Command<FileRecord>)GetValue(ClickedProperty); }
            set
            {
                SetValue(ClickedProperty, value);
            }
        }

        public static readonly BindableProperty LongClickedProperty = BindableProperty.Create("LongClicked", typeof(Command<FileRecord>), typeof(FileRecordView), null, BindingMode.OneWay);
        public Command<FileRecord> LongClicked
        {
            get { return (Command<FileRecord>)GetValue(LongClickedProperty); }
            set
            {
                SetValue(LongClickedProperty, value);
            }
        }

        public FileRecordView()
        {
            // A 24 by 24 cached image used as a button. Its taps come from the gesture recognizer
            // added below.
            deleteImageButton = new FFImageLoading.Forms.CachedImage() { Margin = new Thickness(4), HeightRequest = 24, WidthRequest = 24, HorizontalOptions = LayoutOptions.End };
            // Only iOS and Android are given an image source. On any other platform the icon has
            // no image.
            if(Device.RuntimePlatform == Device.iOS)
            {
                deleteImageButton.Source = "ic_remove_circle_outline.png";
            }
            else if(Device.RuntimePlatform == Device.Android)
            {
                deleteImageButton.Source = "ic_remove_circle_outline_black_24dp.png";
            }

            // EnableSolidColor paints every opaque pixel of the icon solid red rather than
            // blending the colour in.
            var tint = new FFImageLoading.Transformations.TintTransformation("#ff0000") { EnableSolidColor = true };

            deleteImageButton.Transformations = new System.Collections.Generic.List<FFImageLoading.Work.ITransformation>
            {
                tint
            };

            var deleteButtonTapGestureRecognized = new TapGestureRecognizer();
            // DeleteClicked is read at tap time, so a command bound after construction is still
            // used, and a tap does nothing while it is null. If the BindingContext is not a
            // FileRecord, the parameter is null and the command's CanExecute decides whether it
            // runs.
            deleteButtonTapGestureRecognized.Tapped += (s, e) =>
            {
                if(DeleteClicked == null)
                {
                    return;
                }
                var parameter = BindingContext as FileRecord;
                if (DeleteClicked.CanExecute(parameter))
                {
                    DeleteClicked?.Execute(parameter);
                }
            };
            deleteImageButton.GestureRecognizers.Add(deleteButtonTapGestureRecognized);

            textLabel = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.WordWrap, Margin = new Thickness(8), VerticalTextAlignment = TextAlignment.Center };
            detailTextLabel = new Label { HorizontalOptions = LayoutOptions.End, LineBreakMode = LineBreakMode.NoWrap, Margin = new Thickness(8), MinimumWidthRequest = 1000, VerticalTextAlignment = TextAlignment.Center };
            downloadProgressBar = new ProgressBar { Margin = new Thickness(0, 0, 0, 8) };
            downloadDetailTextLabel = new Label { LineBreakMode = LineBreakMode.WordWrap, FontSize = 12, Margin = new Thickness(8, 0, 8, 8), VerticalTextAlignment = TextAlignment.Center };

            // A horizontal row in which the title stretches and the detail label stays at its end.
            var innerTapLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 0,
                Children = { textLabel, detailTextLabel }
            };

            // viewLayout is the target for taps and long taps. It covers the text row and the
            // download elements, but not the delete icon, so delete taps never also fire Clicked.
            viewLayout = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 0,
                Children = { innerTapLayout, downloadProgressBar, downloadDetailTextLabel }
            };

            var rootLayout = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal, Spacing = 0,
                Children = { viewLayout, deleteImageButton }
            };
            // The background follows the "CloudyGrey" resource.
            rootLayout.SetDynamicResource(BackgroundColorProperty, "CloudyGrey");

            Content = rootLayout;
        }

        private Label textLabel;
        private Label detailTextLabel;
        private ProgressBar downloadProgressBar;
        private Label downloadDetailTextLabel;
        private FFImageLoading.Forms.CachedImage deleteImageButton;
        private StackLayout viewLayout;

        /// <summary>
        /// Runs every Update. Clicked and LongClicked need this because their tap parameters are
        /// the BindingContext captured when they were last set.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            UpdateText();
            UpdateDetailText();
            UpdateDeleteButton();
            UpdateDownloadProgress();
            UpdateDownloadDetailText();
            UpdateDeleteClicked();
            UpdateClicked();
            UpdateLongClicked();
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(Text))
            {
                UpdateText();
            }

            if (propertyName == nameof(DetailText))
            {
                UpdateDetailText();
            }

            if (propertyName == nameof(ShowDeleteButton))
            {
                UpdateDeleteButton();
            }

            if (propertyName == nameof(DownloadProgress))
            {
                UpdateDownloadProgress();
            }

            if (propertyName == nameof(DownloadDetailText))
            {
                UpdateDownloadDetailText();
            }

            if(propertyName == nameof(DeleteClicked))
            {
                UpdateDeleteClicked();
            }

            if(propertyName == nameof(Clicked))
            {
                UpdateClicked();
            }

            if(propertyName == nameof(LongClicked))
            {
                UpdateLongClicked();
            }
        }

        protected void UpdateText()
        {
            textLabel.Text = Text;
        }

        protected void UpdateDetailText()
        {
            detailTextLabel.Text = DetailText;
        }

        protected void UpdateDownloadProgress()
        {
            // Example: 0.25 shows a quarter-filled bar, and -1 hides it and resets it to 0. Values
            // above 1 are clamped by ProgressBar.
            if(DownloadProgress != null && DownloadProgress.Value >= 0)
            {
                downloadProgressBar.Progress = DownloadProgress.Value;
                downloadProgressBar.IsVisible = true;
            }
            else
            {
                downloadProgressBar.IsVisible = false;
                downloadProgressBar.Progress = 0;
            }
        }

        protected void UpdateDownloadDetailText()
        {
            // Null or empty text hides the label, so it takes no space under the progress bar.
            if(!string.IsNullOrEmpty(DownloadDetailText))
            {
                downloadDetailTextLabel.Text = DownloadDetailText;
                downloadDetailTextLabel.IsVisible = true;
            }
            else
            {
                downloadDetailTextLabel.IsVisible = false;
                downloadDetailTextLabel.Text = "";
            }
        }

        protected void UpdateDeleteButton()
        {
            deleteImageButton.IsVisible = ShowDeleteButton;
        }

        protected void UpdateDeleteClicked()
        {
        }

        protected void UpdateClicked()
        {
            // The tap parameter is whatever BindingContext holds at this moment. A context change
            // refreshes it through OnBindingContextChanged.
            Commands.SetTap(viewLayout, Clicked);
            Commands.SetTapParameter(viewLayout, BindingContext);
            // UpdateClicked and UpdateLongClicked set the same touch colour, so the order they run
            // in does not matter.
            TouchEffect.SetColor(viewLayout, Color.FromHex("3C5267"));
        }

        protected void UpdateLongClicked()
        {
            // Long taps use the same target and the same parameter rules as taps, with the
            // LongClicked command.
            Commands.SetLongTap(viewLayout, LongClicked);
            Commands.SetLongTapParameter(viewLayout, BindingContext);
            TouchEffect.SetColor(viewLayout, Color.FromHex("3C5267"));
        }
    }
}
