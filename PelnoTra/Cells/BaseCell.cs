/*
 * Builds one grid per cell. Column 0 is a 4-wide highlight bar, column 1 takes the rest for
 * content, and an auto column holds the ⋮ menu button. Rows below the content hold the comment,
 * photos, message, error and last-edited stamp. Row 0 receives the derived Content only when the
 * cell is first parented or bound. Each bindable property change goes through OnPropertyChanged to
 * the Update method for its section, and UpdateAll refreshes every section after placement or
 * rebinding. The cell follows PhotoRecords' CollectionChanged and the controller's IsActiveChanged
 * by moving its subscription from the old object to the new one. IIsActive either forwards to
 * IsActiveController or counts nested actions locally.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using PelnoTra.Controls;
using PelnoTra.Interfaces;
using PelnoTra.Models;
using Xamarin.Forms;

namespace PelnoTra.Cells
{
    /// <summary>
    /// Common frame of a form row: the derived cell's Content on top, then the alert, the comment
    /// entry, the photo buttons and thumbnails, the message and error texts and the last-edited
    /// stamp, with a side bar marking a required answer that is missing or a rejected one.
    /// </summary>
    public class BaseCell : ContentView, IIsActive
    {
        /// <summary>
        /// The editor writes this back only while the comment section is visible and the text
        /// differs.
        /// </summary>
        public static readonly BindableProperty CommentValueProperty =
            BindableProperty.Create(
                propertyName:           nameof(CommentValue),
                returnType:             typeof(string),
                declaringType:          typeof(BaseCell),
                defaultBindingMode:     BindingMode.TwoWay);

        /// <summary>
        /// Handed to the editor's DefaultValue; the constructor sets that editor's
        /// DefaultValueColor to grey at 35% alpha.
        /// </summary>
        public static readonly BindableProperty DefaultCommentValueProperty =
            BindableProperty.Create(
                propertyName:           nameof(DefaultCommentValue),
                returnType:             typeof(string),
                declaringType:          typeof(BaseCell),
                defaultBindingMode:     BindingMode.OneWay);

        public static readonly BindableProperty CommentPromptProperty =
            BindableProperty.Create(
                propertyName:           nameof(CommentPrompt),
                returnType:             typeof(string),
                declaringType:          typeof(BaseCell),
                defaultBindingMode:     BindingMode.OneWay);

        /// <summary>
        /// False hides the comment layout, and the TextChanged guard then keeps the editor from
        /// writing CommentValue.
        /// </summary>
        public static readonly BindableProperty ShowCommentProperty =
            BindableProperty.Create(
                propertyName:           nameof(ShowComment),
                returnType:             typeof(bool),
                declaringType:          typeof(BaseCell),
                defaultBindingMode:     BindingMode.OneWay,
                defaultValue:           false);

        public static readonly BindableProperty PhotoPromptProperty =
            BindableProperty.Create(
                propertyName:           nameof(PhotoPrompt),
                returnType:             typeof(string),
                declaringType:          typeof(BaseCell),
                defaultBindingMode:     BindingMode.OneWay);

        /// <summary>
        /// The photo section shows when this is true or when a derived cell's AlwaysShowPhotos is
        /// true.
        /// </summary>
        public static readonly BindableProperty ShowPhotoButtonProperty =
            BindableProperty.Create(
                propertyName:           nameof(ShowPhotoButton),
                returnType:             typeof(bool),
                declaringType:          typeof(BaseCell),
                defaultBindingMode:     BindingMode.OneWay,
                defaultValue:           false);

        public static readonly BindableProperty MessagePromptProperty =
            BindableProperty.Create(
                propertyName:           nameof(MessagePrompt),
                returnType:             typeof(string),
                declaringType:          typeof(BaseCell),
                defaultBindingMode:     BindingMode.OneWay);

        public static readonly BindableProperty ErrorTextProperty =
            BindableProperty.Create(
                propertyName:           nameof(ErrorText),
                returnType:             typeof(string),
                declaringType:          typeof(BaseCell),
                defaultBindingMode:     BindingMode.OneWay);

        /// <summary>
        /// Two-way, so SetLastEdited stamps the answer's ResponseDatestamp.
        /// </summary>
        public static readonly BindableProperty LastEditedProperty =
            BindableProperty.Create(
                propertyName:           nameof(LastEdited),
                returnType:             typeof(DateTime?),
                declaringType:          typeof(BaseCell),
                defaultBindingMode:     BindingMode.TwoWay);

        /// <summary>
        /// A red bar appears only when this, IsRequired and a false IsComplete all hold. IsRejected
        /// takes precedence with orange.
        /// </summary>
        public static readonly BindableProperty HighlightIfNotCompleteProperty =
            BindableProperty.Create(
                propertyName:           nameof(HighlightIfNotComplete),
                returnType:             typeof(bool),
                declaringType:          typeof(BaseCell),
                defaultBindingMode:     BindingMode.OneWay,
                defaultValue:           false);

        public static readonly BindableProperty IsCompleteProperty =
            BindableProperty.Create(
                propertyName:           nameof(IsComplete),
                returnType:             typeof(bool),
                declaringType:          typeof(BaseCell),
                defaultBindingMode:     BindingMode.OneWay,
                defaultValue:           false);

        public static readonly BindableProperty IsRejectedProperty =
            BindableProperty.Create(
                propertyName:           nameof(IsRejected),
                returnType:             typeof(bool),
                declaringType:          typeof(BaseCell),
                defaultBindingMode:     BindingMode.OneWay,
                defaultValue:           false);

        public static readonly BindableProperty IsRequiredProperty =
            BindableProperty.Create(
                propertyName:           nameof(IsRequired),
                returnType:             typeof(bool),
                declaringType:          typeof(BaseCell),
                defaultBindingMode:     BindingMode.OneWay,
                defaultValue:           false);

        /// <summary>
        /// The cell subscribes to this collection's CollectionChanged. Assigning another collection
        /// moves the subscription to the new one.
        /// </summary>
        public static readonly BindableProperty PhotoRecordsProperty =
            BindableProperty.Create(
                propertyName:           nameof(PhotoRecords),
                returnType:             typeof(ObservableCollection<PhotoRecord>),
                declaringType:          typeof(BaseCell),
                defaultBindingMode:     BindingMode.OneWay);

        /// <summary>
        /// Keys are the labels shown in the action sheet. A null or empty dictionary hides the menu
        /// button.
        /// </summary>
        public static readonly BindableProperty MenuOptionsProperty =
            BindableProperty.Create(
                propertyName:           nameof(MenuOptions),
                returnType:             typeof(Dictionary<string, Command>),
                declaringType:          typeof(BaseCell),
                defaultBindingMode:     BindingMode.OneWay);

        public static readonly BindableProperty AlertTitleProperty =
            BindableProperty.Create(
                propertyName:           nameof(AlertTitle),
                returnType:             typeof(string),
                declaringType:          typeof(BaseCell),
                defaultBindingMode:     BindingMode.OneWay);

        public static readonly BindableProperty AlertMessageProperty =
            BindableProperty.Create(
                propertyName:           nameof(AlertMessage),
                returnType:             typeof(string),
                declaringType:          typeof(BaseCell),
                defaultBindingMode:     BindingMode.OneWay);

        /// <summary>
        /// A prompt alone does not show the alert frame, which needs a title or a message.
        /// </summary>
        public static readonly BindableProperty AlertPromptProperty =
            BindableProperty.Create(
                propertyName:           nameof(AlertPrompt),
                returnType:             typeof(string),
                declaringType:          typeof(BaseCell),
                defaultBindingMode:     BindingMode.OneWay);

        public static readonly BindableProperty AlertDataProperty =
            BindableProperty.Create(
                propertyName:           nameof(AlertData),
                returnType:             typeof(FormResponseData),
                declaringType:          typeof(BaseCell),
                defaultBindingMode:     BindingMode.OneWay);

        /// <summary>
        /// The page view model; IsActive and SetIsActive go through it when it is an IIsActive.
        /// </summary>
        public static readonly BindableProperty IsActiveControllerProperty =
            BindableProperty.Create(
                propertyName:           nameof(IsActiveController),
                returnType:             typeof(object),
                declaringType:          typeof(BaseCell),
                defaultBindingMode:     BindingMode.OneWay);

        /// <summary>
        /// A null command disables its button. A set command runs only when CanExecute(null) is
        /// true.
        /// </summary>
        public static readonly BindableProperty TakePhotoCommandProperty =
            BindableProperty.Create(
                propertyName:           nameof(TakePhotoCommand),
                returnType:             typeof(Command),
                declaringType:          typeof(BaseCell),
                defaultBindingMode:     BindingMode.OneWay);

        public static readonly BindableProperty AddPhotoCommandProperty =
            BindableProperty.Create(
                propertyName:           nameof(AddPhotoCommand),
                returnType:             typeof(Command),
                declaringType:          typeof(BaseCell),
                defaultBindingMode:     BindingMode.OneWay);

        public string CommentValue
        {
            get => (string)GetValue(CommentValueProperty);
            set => SetValue(CommentValueProperty, value);
        }

        public string DefaultCommentValue
        {
            get => (string)GetValue(DefaultCommentValueProperty);
            set => SetValue(DefaultCommentValueProperty, value);
        }

        public string CommentPrompt
        {
            get => (string)GetValue(CommentPromptProperty);
            set => SetValue(CommentPromptProperty, value);
        }

        public bool ShowComment
        {
            get => (bool)GetValue(ShowCommentProperty);
            set => SetValue(ShowCommentProperty, value);
        }

        public string PhotoPrompt
        {
            get => (string)GetValue(PhotoPromptProperty);
            set => SetValue(PhotoPromptProperty, value);
        }

        public bool ShowPhotoButton
        {
            get => (bool)GetValue(ShowPhotoButtonProperty);
            set => SetValue(ShowPhotoButtonProperty, value);
        }

        public string MessagePrompt
        {
            get => (string)GetValue(MessagePromptProperty);
            set => SetValue(MessagePromptProperty, value);
        }

        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set => SetValue(ErrorTextProperty, value);
        }

        public DateTime? LastEdited
        {
            get => (DateTime?)GetValue(LastEditedProperty);
            set => SetValue(LastEditedProperty, value);
        }

        public bool HighlightIfNotComplete
        {
            get => (bool)GetValue(HighlightIfNotCompleteProperty);
            set => SetValue(HighlightIfNotCompleteProperty, value);
        }

        public bool IsComplete
        {
            get => (bool)GetValue(IsCompleteProperty);
            set => SetValue(IsCompleteProperty, value);
        }

        public bool IsRejected
        {
            get => (bool)GetValue(IsRejectedProperty);
            set => SetValue(IsRejectedProperty, value);
        }

        public bool IsRequired
        {
            get => (bool)GetValue(IsRequiredProperty);
            set => SetValue(IsRequiredProperty, value);
        }

        public ObservableCollection<PhotoRecord> PhotoRecords
        {
            get => (ObservableCollection<PhotoRecord>)GetValue(PhotoRecordsProperty);
            set => SetValue(PhotoRecordsProperty, value);
        }

        public Dictionary<string, Command> MenuOptions
        {
            get => (Dictionary<string, Command>)GetValue(MenuOptionsProperty);
            set => SetValue(MenuOptionsProperty, value);
        }

        public string AlertTitle
        {
            get => (string)GetValue(AlertTitleProperty);
            set => SetValue(AlertTitleProperty, value);
        }

        public string AlertMessage
        {
            get => (string)GetValue(AlertMessageProperty);
            set => SetValue(AlertMessageProperty, value);
        }

        public string AlertPrompt
        {
            get => (string)GetValue(AlertPromptProperty);
            set => SetValue(AlertPromptProperty, value);
        }

        public FormResponseData AlertData
        {
            get => (FormResponseData)GetValue(AlertDataProperty);
            set => SetValue(AlertDataProperty, value);
        }

        public object IsActiveController
        {
            get => GetValue(IsActiveControllerProperty);
            set => SetValue(IsActiveControllerProperty, value);
        }

        public Command TakePhotoCommand
        {
            get => (Command)GetValue(TakePhotoCommandProperty);
            set => SetValue(TakePhotoCommandProperty, value);
        }

        public Command AddPhotoCommand
        {
            get => (Command)GetValue(AddPhotoCommandProperty);
            set => SetValue(AddPhotoCommandProperty, value);
        }

        /// <summary>
        /// Derived cells return their input view here. It is read once, when the row is first
        /// bound or placed, and set into the first row of baseGrid.
        /// </summary>
        public new virtual View Content
        {
            get => _content;
            set
            {
                _content = value;
                // Before the first placement a new value is only stored. After it, the new value
                // replaces the view in row 0 at once.
                if (contentPlaced)
                    PlaceContent(value);
            }
        }

        /// <summary>
        /// Derived cells can add their own views to this grid.
        /// </summary>
        protected Grid baseGrid;
        protected View _alertFrame;

        readonly Label alertTitleLabel;
        readonly Label alertMessageLabel;
        readonly Label alertPromptLabel;
        readonly BoxView highlightBar;
        readonly Button menuButton;
        readonly ExtendedEditor commentEditor;
        readonly Label commentPromptLabel;
        readonly StackLayout commentLayout;
        readonly StackLayout photoLayout;
        readonly Label photoPromptLabel;
        readonly Button takePhotoButton;
        readonly Button addPhotoButton;
        readonly StackLayout thumbnailLayout;
        readonly Label messageLabel;
        readonly Label errorLabel;
        readonly Label lastEditedLabel;

        View _content;
        /// <summary>
        /// The view currently in row 0, kept so PlaceContent can remove it before adding another.
        /// </summary>
        View placedContent;
        /// <summary>
        /// Set once and never cleared, so EnsureContent places the content a single time.
        /// </summary>
        bool contentPlaced;
        /// <summary>
        /// The number of local actions running while no controller is set. It never goes below 0.
        /// </summary>
        int activeCount;
        /// <summary>
        /// The collection this cell is subscribed to, which may be older than the current
        /// PhotoRecords until WatchPhotoRecords runs.
        /// </summary>
        ObservableCollection<PhotoRecord> watchedPhotoRecords;
        IIsActive watchedController;

        /// <summary>
        /// Raised for local changes and relayed from the controller's own event.
        /// </summary>
        public event EventHandler IsActiveChanged;

        public BaseCell()
        {
            baseGrid = new Grid
            {
                Padding = new Thickness(16, 8, 8, 8),
                ColumnSpacing = 4,
                RowSpacing = 4
            };
            // The fixed 4-unit column 0 holds only the highlight bar.
            baseGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Absolute) });
            baseGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The auto-width column holds the menu button, which is 32 wide when shown.
            baseGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            alertTitleLabel = new Label { FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.WordWrap };
            alertMessageLabel = new Label { LineBreakMode = LineBreakMode.WordWrap };
            alertPromptLabel = new Label { FontAttributes = FontAttributes.Italic, FontSize = 12, LineBreakMode = LineBreakMode.WordWrap };
            _alertFrame = new Frame
            {
                Padding = 8,
                HasShadow = false,
                CornerRadius = 0,
                BorderColor = Color.Orange,
                IsVisible = false,
                Content = new StackLayout
                {
                    Spacing = 2,
                    Children = { alertTitleLabel, alertMessageLabel, alertPromptLabel }
                }
            };

            // The bar stays transparent until UpdateHighlight picks a colour.
            highlightBar = new BoxView { Color = Color.Transparent };

            menuButton = new Button
            {
                Text = "⋮",
                FontSize = 18,
                WidthRequest = 32,
                Padding = 0,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Start,
                IsVisible = false
            };
            menuButton.Clicked += async (sender, e) => await ShowMenu();

            commentPromptLabel = new Label { FontSize = 12, LineBreakMode = LineBreakMode.WordWrap };
            commentEditor = new ExtendedEditor
            {
                DefaultValueColor = Color.Gray.MultiplyAlpha(0.35)
            };
            // This guard skips the write when UpdateComment has just copied CommentValue into the
            // editor. It also keeps a hidden editor from changing CommentValue.
            commentEditor.TextChanged += (sender, e) =>
            {
                if (commentLayout.IsVisible && CommentValue != e.NewTextValue)
                    CommentValue = e.NewTextValue;
            };
            // Leaving the editor stamps LastEdited even when the text did not change.
            commentEditor.Unfocused += (sender, e) => SetLastEdited();
            commentLayout = new StackLayout
            {
                IsVisible = false,
                Spacing = 2,
                Children = { commentPromptLabel, commentEditor }
            };

            photoPromptLabel = new Label { LineBreakMode = LineBreakMode.WordWrap };
            takePhotoButton = new Button { Text = "Take photo" };
            takePhotoButton.Clicked += (sender, e) => ExecuteIfCan(TakePhotoCommand);
            addPhotoButton = new Button { Text = "Add photo" };
            addPhotoButton.Clicked += (sender, e) => ExecuteIfCan(AddPhotoCommand);
            thumbnailLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 4 };
            photoLayout = new StackLayout
            {
                IsVisible = false,
                Spacing = 4,
                Children =
                {
                    photoPromptLabel,
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { takePhotoButton, addPhotoButton } },
                    new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = thumbnailLayout }
                }
            };

            messageLabel = new Label { LineBreakMode = LineBreakMode.WordWrap, FontAttributes = FontAttributes.Italic, IsVisible = false };
            // A dynamic resource, so the message colour follows whatever NegativeRed the app's
            // resources hold at run time.
            messageLabel.SetDynamicResource(Label.TextColorProperty, "NegativeRed");
            errorLabel = new Label { LineBreakMode = LineBreakMode.WordWrap, TextColor = Color.Red, IsVisible = false };
            lastEditedLabel = new Label { FontSize = 12, TextColor = Color.Gray, IsVisible = false };

            // The bar covers column 0 across rows 0 through 6, so it runs down the whole row
            // whatever sections are showing.
            baseGrid.Children.Add(highlightBar, 0, 1, 0, 7);
            baseGrid.Children.Add(menuButton, 2, 0);
            // The lower sections span columns 1 and 2, so they also use the width under the menu
            // button.
            baseGrid.Children.Add(commentLayout, 1, 3, 1, 2);
            baseGrid.Children.Add(photoLayout, 1, 3, 2, 3);
            baseGrid.Children.Add(messageLabel, 1, 3, 3, 4);
            baseGrid.Children.Add(errorLabel, 1, 3, 4, 5);
            baseGrid.Children.Add(lastEditedLabel, 1, 3, 5, 6);

            // Content is hidden by the new property, so the grid has to be set through base for
            // ContentView to display it.
            base.Content = baseGrid;
        }

        #region IIsActive

        /// <summary>
        /// True while no action runs (idle), as on the page view model this reads through.
        /// </summary>
        public bool IsActive
        {
            get
            {
                // With a controller, its state is the cell's state, and local counting is not
                // used.
                if (IsActiveController is IIsActive controller)
                    return controller.IsActive;
                return activeCount == 0;
            }
        }

        /// <summary>
        /// True starts an action (IsActive turns false), false ends it.
        /// </summary>
        public bool SetIsActive(bool value)
        {
            if (IsActiveController is IIsActive controller)
                return controller.SetIsActive(value);

            var wasActive = IsActive;
            // Example: from count 0, SetIsActive(true) makes the count 1, IsActive goes from true
            // to false, the event fires, and the call returns true. A second true makes it 2 with
            // no change and returns false. Two falses bring it back to 0, and only the last one
            // returns true. A further false stays at 0.
            activeCount = value ? activeCount + 1 : Math.Max(activeCount - 1, 0);
            if (wasActive != IsActive)
                RaiseIsActiveChanged();
            // Returns whether the idle state flipped, not whether the count moved.
            return wasActive != IsActive;
        }

        void RaiseIsActiveChanged()
        {
            // The property change lets bindings on IsActive read the new value.
            OnPropertyChanged(nameof(IsActive));
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        void Controller_IsActiveChanged(object sender, EventArgs e)
        {
            RaiseIsActiveChanged();
        }

        #endregion

        /// <summary>
        /// The derived Content is placed the first time the cell is placed or bound, when the
        /// derived constructors have run.
        /// </summary>
        void EnsureContent()
        {
            if (contentPlaced)
                return;
            contentPlaced = true;
            // Content is virtual, so a derived override runs here. That override is why placement
            // waits until the derived constructors have finished rather than happening in the
            // constructor.
            PlaceContent(Content);
            // When reached from OnBindingContextChanged, UpdateAll runs again right after this;
            // each update only reapplies current values.
            UpdateAll();
        }

        void PlaceContent(View view)
        {
            // Removing the previous view keeps a single view in row 0.
            if (placedContent != null)
                baseGrid.Children.Remove(placedContent);
            placedContent = view;
            // A null view leaves row 0 empty.
            if (view != null)
                baseGrid.Children.Add(view, 1, 0);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            EnsureContent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            EnsureContent();
            // Runs on every rebinding so a recycled cell shows the new item's values in every
            // section.
            UpdateAll();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(IsEnabled):
                    UpdateIsEnabled();
                    break;
                case nameof(CommentValue):
                case nameof(DefaultCommentValue):
                case nameof(CommentPrompt):
                case nameof(ShowComment):
                    UpdateComment();
                    break;
                case nameof(PhotoPrompt):
                case nameof(ShowPhotoButton):
                case nameof(TakePhotoCommand):
                case nameof(AddPhotoCommand):
                    UpdatePhotoSection();
                    break;
                // The subscription moves to the new collection before the thumbnails are rebuilt
                // from it.
                case nameof(PhotoRecords):
                    WatchPhotoRecords();
                    UpdatePhotoRecords();
                    break;
                case nameof(MessagePrompt):
                case nameof(ErrorText):
                    UpdateTexts();
                    break;
                case nameof(LastEdited):
                    UpdateLastEdited();
                    break;
                case nameof(HighlightIfNotComplete):
                case nameof(IsComplete):
                case nameof(IsRejected):
                case nameof(IsRequired):
                    UpdateHighlight();
                    break;
                case nameof(MenuOptions):
                    UpdateMenu();
                    break;
                case nameof(AlertTitle):
                case nameof(AlertMessage):
                case nameof(AlertPrompt):
                case nameof(AlertData):
                    UpdateAlert();
                    break;
                // Only the subscription changes here; IsActive itself reads the controller on
                // every call.
                case nameof(IsActiveController):
                    WatchController();
                    break;
            }
        }

        void UpdateAll()
        {
            UpdateComment();
            UpdatePhotoSection();
            WatchPhotoRecords();
            UpdatePhotoRecords();
            UpdateTexts();
            UpdateLastEdited();
            UpdateHighlight();
            UpdateMenu();
            UpdateAlert();
            // Enabled state goes last, so a derived override sees the commands and other values
            // already applied.
            UpdateIsEnabled();
        }

        /// <summary>
        /// Runs whenever IsEnabled changes; derived cells pass the state on to their input.
        /// </summary>
        protected virtual void UpdateIsEnabled()
        {
            commentEditor.IsEnabled = IsEnabled;
            // A photo button stays disabled while its command is null, even when the cell is
            // enabled.
            takePhotoButton.IsEnabled = IsEnabled && TakePhotoCommand != null;
            addPhotoButton.IsEnabled = IsEnabled && AddPhotoCommand != null;
            menuButton.IsEnabled = IsEnabled;
        }

        /// <summary>
        /// Stamps the answer as edited now (LastEdited is bound two-way to ResponseDatestamp).
        /// </summary>
        protected void SetLastEdited()
        {
            // Local time. It is written through the two-way LastEdited binding, and
            // UpdateLastEdited shows it.
            LastEdited = DateTime.Now;
        }

        /// <summary>
        /// Asks the list to measure this row again after its content changed size.
        /// </summary>
        protected void ForceUpdateSize(bool animated, string reason)
        {
            // Invalidates this view's measure, asks the ViewCell parent, if there is one, to
            // resize, and sends CellSizeChanged with the bound item as sender.
            InvalidateMeasure();
            (Parent as ViewCell)?.ForceUpdateSize();
            // MessagingCenter needs a sender, so nothing is sent while the cell has no binding
            // context.
            if (BindingContext != null)
                MessagingCenter.Send<object>(BindingContext, "CellSizeChanged");
        }

        void UpdateComment()
        {
            commentLayout.IsVisible = ShowComment;
            commentPromptLabel.Text = CommentPrompt;
            commentPromptLabel.IsVisible = !string.IsNullOrEmpty(CommentPrompt);
            commentEditor.DefaultValue = DefaultCommentValue;
            // The editor is set only when its text differs, so writing the same text back does not
            // raise TextChanged.
            if (commentEditor.Text != CommentValue)
                commentEditor.Text = CommentValue;
        }

        /// <summary>
        /// True where the photos are the answer itself, so the photo section never hides.
        /// </summary>
        protected virtual bool AlwaysShowPhotos => false;

        void UpdatePhotoSection()
        {
            // Derived cells whose answer is the photos keep this section visible regardless of
            // ShowPhotoButton.
            photoLayout.IsVisible = ShowPhotoButton || AlwaysShowPhotos;
            photoPromptLabel.Text = PhotoPrompt;
            photoPromptLabel.IsVisible = !string.IsNullOrEmpty(PhotoPrompt);
            takePhotoButton.IsEnabled = IsEnabled && TakePhotoCommand != null;
            addPhotoButton.IsEnabled = IsEnabled && AddPhotoCommand != null;
        }

        void WatchPhotoRecords()
        {
            // Returning early for the same collection prevents a second subscription to it.
            if (watchedPhotoRecords == PhotoRecords)
                return;
            // Unsubscribing the old collection stops it from rebuilding this cell's thumbnails
            // after it has been replaced.
            if (watchedPhotoRecords != null)
                watchedPhotoRecords.CollectionChanged -= PhotoRecords_CollectionChanged;
            watchedPhotoRecords = PhotoRecords;
            if (watchedPhotoRecords != null)
                watchedPhotoRecords.CollectionChanged += PhotoRecords_CollectionChanged;
        }

        void PhotoRecords_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdatePhotoRecords();
        }

        /// <summary>
        /// Shows one thumbnail per photo not marked for deletion; tapping one offers to remove it.
        /// </summary>
        protected virtual void UpdatePhotoRecords()
        {
            // The strip is rebuilt from scratch on every change, so removed or re-added records
            // never leave stale images.
            thumbnailLayout.Children.Clear();
            if (PhotoRecords == null)
                return;

            // Records marked Delete stay in the collection and are only left out here. Example: of
            // three records with the second marked, two thumbnails appear.
            foreach (var record in PhotoRecords.Where(r => !r.Delete))
            {
                var image = new Image
                {
                    Source = record.ImageSource,
                    HeightRequest = 64,
                    WidthRequest = 64,
                    Aspect = Aspect.AspectFill
                };
                var tap = new TapGestureRecognizer();
                tap.Tapped += async (sender, e) =>
                {
                    // A disabled cell ignores taps, and with no main page there is nothing to show
                    // the prompt on.
                    if (!IsEnabled || Application.Current?.MainPage == null)
                        return;
                    if (await Application.Current.MainPage.DisplayAlert("Photo", "Remove this photo?", "Remove", "Cancel"))
                    {
                        // Setting Delete does not change which records the collection holds, so no
                        // CollectionChanged follows, and the strip is rebuilt here instead.
                        record.Delete = true;
                        UpdatePhotoRecords();
                    }
                };
                image.GestureRecognizers.Add(tap);
                thumbnailLayout.Children.Add(image);
            }
        }

        void UpdateTexts()
        {
            messageLabel.Text = MessagePrompt;
            messageLabel.IsVisible = !string.IsNullOrEmpty(MessagePrompt);
            errorLabel.Text = ErrorText;
            errorLabel.IsVisible = !string.IsNullOrEmpty(ErrorText);
        }

        void UpdateLastEdited()
        {
            lastEditedLabel.IsVisible = LastEdited.HasValue;
            // The current culture's short date pattern and short time pattern are joined with a
            // space, so the format follows the device language.
            lastEditedLabel.Text = LastEdited.HasValue
                ? "Last edited " + LastEdited.Value.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern)
                : null;
        }

        /// <summary>
        /// Red for a required answer still missing while the form asks for highlighting, orange
        /// for a rejected answer.
        /// </summary>
        void UpdateHighlight()
        {
            // Rejection wins. A rejected answer that is also required and incomplete still shows
            // orange, not red.
            if (IsRejected)
                highlightBar.Color = Color.Orange;
            else if (HighlightIfNotComplete && IsRequired && !IsComplete)
                highlightBar.Color = Color.Red;
            else
                highlightBar.Color = Color.Transparent;
        }

        void UpdateMenu()
        {
            // The button shows only when at least one menu entry exists.
            menuButton.IsVisible = MenuOptions != null && MenuOptions.Count > 0;
        }

        async System.Threading.Tasks.Task ShowMenu()
        {
            // Options can change while the button is visible, so they are checked again on every
            // click.
            if (MenuOptions == null || MenuOptions.Count == 0 || Application.Current?.MainPage == null)
                return;

            // The dictionary is held locally so the chosen label is looked up in the same
            // dictionary the sheet listed.
            var options = MenuOptions;
            string cancelText = "Cancel";
            // The sheet returns the chosen label, the cancel text, or null when it is dismissed.
            string choice = await Application.Current.MainPage.DisplayActionSheet("More options", cancelText, null, options.Keys.ToArray());
            // A menu key equal to "Cancel" is taken as cancelling and its command never runs.
            if (choice != null && choice != cancelText && options.TryGetValue(choice, out Command command))
                ExecuteIfCan(command);
        }

        void UpdateAlert()
        {
            alertTitleLabel.Text = AlertTitle;
            alertTitleLabel.IsVisible = !string.IsNullOrEmpty(AlertTitle);
            alertMessageLabel.Text = AlertMessage;
            alertMessageLabel.IsVisible = !string.IsNullOrEmpty(AlertMessage);
            alertPromptLabel.Text = AlertPrompt;
            alertPromptLabel.IsVisible = !string.IsNullOrEmpty(AlertPrompt);
            // The frame shows when it has a title or a message; a prompt alone leaves it hidden.
            _alertFrame.IsVisible = alertTitleLabel.IsVisible || alertMessageLabel.IsVisible;
        }

        void WatchController()
        {
            // Detaching from the old controller stops its events from reaching this cell.
            if (watchedController != null)
                watchedController.IsActiveChanged -= Controller_IsActiveChanged;
            watchedController = IsActiveController as IIsActive;
            if (watchedController != null)
                watchedController.IsActiveChanged += Controller_IsActiveChanged;
            // Raised unconditionally because IsActive may now read from a different source.
            RaiseIsActiveChanged();
        }

        static void ExecuteIfCan(Command command)
        {
            // A null command, or one that cannot execute, is skipped without any message.
            if (command != null && command.CanExecute(null))
                command.Execute(null);
        }
    }
}
