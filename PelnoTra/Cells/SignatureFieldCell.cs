/*
 * Shows a saved signature image on top of a signature pad that takes no input, and hands editing
 * off to a bound command when the image area is tapped. The image comes from the first media entry
 * of a FormResponseData binding context that is not flagged for deletion. It is refreshed when
 * that collection changes or is replaced. An activity indicator follows the image's loading state.
 * The pad itself only supplies the backdrop, prompt text and the caption that signals whether the
 * field can be edited.
 */
using System.Windows.Input;
using PelnoTra.Controls;
using PelnoTra.Models;
using Xamarin.Forms;
using System.Linq;
using SignaturePad.Forms;

namespace PelnoTra.Cells
{
    public class SignatureFieldCell : BaseCell
    {
        #region Properties
        public ICommand SignatureTappedCommand
        {
            get { return (ICommand)GetValue(SignatureTappedCommandProperty); }
            set { SetValue(SignatureTappedCommandProperty, value); }
        }

        /// <summary>
        /// Executed with the cell's binding context as the parameter when the image area is tapped;
        /// see SignatureFieldTapped.
        /// </summary>
        public static readonly BindableProperty SignatureTappedCommandProperty =
            BindableProperty.Create(nameof(SignatureTappedCommand), typeof(ICommand), typeof(SignatureFieldCell),
                                    default(ICommand), BindingMode.OneWay);

        public string PromptText
        {
            get { return (string)GetValue(PromptTextProperty); }
            set { SetValue(PromptTextProperty, value); }
        }

        public static readonly BindableProperty PromptTextProperty =
            BindableProperty.Create(nameof(PromptText), typeof(string), typeof(SignatureFieldCell),
                                    default(string), propertyChanged: null);

        /// <summary>
        /// Padding around the signature image inside its container; the 50-unit bottom inset keeps
        /// the image clear of the lower part of the pad.
        /// </summary>
        static readonly double _leftSpace = 10;
        static readonly double _rightSpace = 10;
        static readonly double _topSpace = 5;
        static readonly double _bottomSpace = 50;

        readonly SignaturePadView _pad;
        readonly ContentView _signatureImageSpacing;
        readonly Image _signatureImage;
        readonly ActivityIndicator indicator;

        /// <summary>
        /// Content
        /// </summary>
        /// <value>The content.</value>
        public override View Content
        {
            get
            {
                // Each of the three children is given proportional bounds of 0,0,1,1 with all
                // flags set, so all three fill the layout and stack in insertion order: pad at the
                // back, image container in the middle, indicator on top.
                _signatureImageSpacing.Content = _signatureImage;
                AbsoluteLayout.SetLayoutBounds(_pad, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(_pad, AbsoluteLayoutFlags.All);
                padView.Children.Add(_pad);
                AbsoluteLayout.SetLayoutBounds(_signatureImageSpacing, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(_signatureImageSpacing, AbsoluteLayoutFlags.All);
                padView.Children.Add(_signatureImageSpacing);
                AbsoluteLayout.SetLayoutBounds(indicator, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(indicator, AbsoluteLayoutFlags.All);
                padView.Children.Add(indicator);
                return padView;
            }
        }

        readonly AbsoluteLayout padView;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SignatureFieldCell"/> class.
        /// </summary>
        public SignatureFieldCell()
        {
            _pad = new SignaturePadView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ClearTextColor = Color.Transparent,
                BackgroundColor = Color.White,
                SignatureLineColor = Color.Black,
                StrokeColor = Color.Black,
                StrokeWidth = 2,
                PromptTextColor = Color.Gray,
                IsEnabled = false,
            };

            _signatureImageSpacing = new ContentView()
            {
                HeightRequest = 100,
                Padding = new Thickness(_leftSpace, _topSpace, _rightSpace, _bottomSpace),
                InputTransparent = false,
            };

            _signatureImage = new Image()
            {
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };

            indicator = new ActivityIndicator()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                InputTransparent = true,
                Color = Color.Black,
            };

            padView = new AbsoluteLayout();

            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => { SignatureFieldTapped(); };
            _signatureImageSpacing.GestureRecognizers.Add(tap);

            // The indicator binds to the image itself, so it spins while the image's IsLoading is
            // true, for example while a file-based source is being loaded.
            indicator.BindingContext = _signatureImage;
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading", BindingMode.Default);
        }

        #region Overrides

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Every non-null context refreshes the image, but only a FormResponseData context gets
            // the change handlers that keep it current later.
            if (BindingContext != null)
            {
                SetSignatureImageSource();
                var frd = BindingContext as FormResponseData;
                if (frd != null)
                {
                    // Covers entries being added or removed in the existing collection.
                    frd.MediaFilePaths.CollectionChanged += (sender, e) =>
                    {
                        SetSignatureImageSource();
                    };
                    // Covers the whole MediaFilePaths collection being replaced; the new
                    // collection has no CollectionChanged handler from this cell.
                    frd.PropertyChanged += (sender, e) =>
                    {
                        if (e.PropertyName == nameof(FormResponseData.MediaFilePaths))
                            SetSignatureImageSource();
                    };
                }
            }
            else
                SetSignatureImageSource();
                
            SetPromptText();
        }

        protected override void UpdatePhotoRecords()
        {
            //We don't update the media file record on the cell
        }

        void SetSignatureImageSource()
        {
            var frd = BindingContext as FormResponseData;
            if (frd != null)
            {
                // Entries flagged Delete are skipped, so a signature marked for removal is hidden
                // while an older, kept entry, if any, is shown instead.
                var media = frd.MediaFilePaths.FirstOrDefault(r => !r.Delete);
                if (media != null)
                {
                    _signatureImage.Source = media.ImageSource;
                }
                else
                    _signatureImage.Source = null;
            }
            else
                _signatureImage.Source = null;
            // Hiding the image when there is no source leaves only the pad with its prompt
            // visible.
            _signatureImage.IsVisible = _signatureImage.Source != null;
        }



        void SignatureFieldTapped()
        {
            // Execution is skipped when no command is bound or when it refuses the current binding
            // context.
            if (SignatureTappedCommand != null && SignatureTappedCommand.CanExecute(BindingContext))
                SignatureTappedCommand.Execute(BindingContext);
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(PromptText))
                SetPromptText();
        }

        void SetPromptText()
        {
            // Pushed straight to the pad, which draws it as its prompt.
            _pad.PromptText = PromptText;
        }

        /// <summary>
        /// Updates the enabled state of the input.
        /// </summary>
        protected override void UpdateIsEnabled()
        {
            base.UpdateIsEnabled();
            // Disabling the container stops the tap from reaching SignatureFieldTapped, so a
            // disabled cell cannot start editing.
            _signatureImageSpacing.IsEnabled = IsEnabled;
            // An empty caption on a disabled cell removes the hint to tap.
            _pad.CaptionText = IsEnabled ? "Tap to edit signature" : "";
        }
        #endregion
    }
}
