/*
 * Shows an image from a string source using FFImageLoading's CachedImage, with a loading spinner
 * on top, and sizes the cell to fit the image. When Source or the binding context changes,
 * UpdateSource passes the string to the image. The Success or Error handler then stores the
 * image's original size and calls SetCellHeight, which also runs when Width changes. SetCellHeight
 * acts only when the binding context is a FormResponseData with a FormElement, and it applies the
 * new size on the main thread. Tapping the image opens it through Files.ViewCachedImage while an
 * IsActionHandler is held.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using FFImageLoading.Args;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using PelnoTra.CustomViews;
using PelnoTra.Helpers;
using PelnoTra.Models;
using Xamarin.Forms;
using SuccessEventArgs = FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs;
using ErrorEventArgs = FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs;

namespace PelnoTra.Cells
{
    /// <summary>
    /// Renders an image received from a source.
    /// </summary>
    public class ImageCell : BaseCell
    {
        /// <summary>
        /// Backing property for <see cref="Source" />
        /// </summary>
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(
                    nameof(Source),
                    typeof(string),
                    typeof(ImageCell),
                    default,
                    BindingMode.TwoWay);

        /// <summary>
        /// Gets or sets the source of the image.
        /// </summary>
        /// <value>The source.</value>
        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// Returns the cell width minus 64 units of margin. A width of -1 means the cell is not
        /// laid out yet and is returned unchanged so SetCellHeight can detect it; for example,
        /// Width 400 gives 336.
        /// </summary>
        private double GetCellWidth()
        {
            if (!(System.Math.Abs(Width - -1d) < double.Epsilon))
            {
                return (Width - 64);
            }
            else
            {
                return Width;
            }
        }

        private readonly Grid _layoutGrid;
        
        public override View Content
        {
            // Each read adds the image and the spinner to the grid built in the constructor, then
            // returns that grid.
            get
            {
                _layoutGrid.Children.Add(_image);
                _layoutGrid.Children.Add(activityIndicator);
                return _layoutGrid;
            }
        }

        private readonly CachedImage _image;
        private readonly ActivityIndicator activityIndicator;

        /// <summary>
        /// Original pixel size of the last loaded image, or 40 by 40 after a load error; both stay
        /// 0 until a load finishes.
        /// </summary>
        private double _cachedImageOriginalHeight;
        private double _cachedImageOriginalWidth;
        /// <summary>
        /// Upper limit on the displayed image width, used by SetCellHeight.
        /// </summary>
        private const double MaxWidth = 300;

        /// <summary>
        /// Height divided by width, or 0 while either size is unknown; an 800 wide, 600 high image
        /// gives 0.75.
        /// </summary>
        private double AspectRatio
        {
            get
            {
                if (_cachedImageOriginalHeight.Equals(0) || _cachedImageOriginalWidth.Equals(0))
                {
                    return 0;
                }

                return _cachedImageOriginalHeight / _cachedImageOriginalWidth;
            }
        }

        public ImageCell()
        {
            _layoutGrid = new Grid { VerticalOptions = LayoutOptions.Start };

            _image = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };

            activityIndicator = new ActivityIndicator
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Start,
                Color = Color.Black,
                HeightRequest = 40,
                WidthRequest = 40,
            };

            BackgroundColor = Color.Transparent;

            // The IsActionHandler stays in place across the await and is disposed once the image
            // viewer call returns.
            Command tapped = new Command(async obj =>
            {
                using (new IsActionHandler(this, true, false))
                {
                    await Files.ViewCachedImage(Source, _image);
                }
            });

            _image.GestureRecognizers.Add(new TapGestureRecognizer() { Command = tapped });

          // Each platform gets its own error icon; other platforms get no error placeholder.
          if (Device.RuntimePlatform == Device.iOS) {
             _image.ErrorPlaceholder = "ic_error_outline.png";
          } else if (Device.RuntimePlatform == Device.Android) {
             _image.ErrorPlaceholder = "ic_error_outline_black_24dp.png";
          }

            // On a failed load the cell sizes itself for a 40 by 40 box so the error icon fits.
            _image.Error += (sender, e) =>
            {
                _cachedImageOriginalHeight = 40;
                _cachedImageOriginalWidth = 40;
                SetCellHeight();
            };

            _image.Transformations = new List<ITransformation> { new CustomTransformationSelector() };

            _image.Success += (sender, e) =>
            {
                _cachedImageOriginalHeight = e.ImageInformation.OriginalHeight;
                _cachedImageOriginalWidth = e.ImageInformation.OriginalWidth;
                SetCellHeight();
            };

            // The spinner's binding source is the image, so it runs while CachedImage.IsLoading is
            // true.
            activityIndicator.BindingContext = _image;
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
        }

        private void SetCellHeight()
        {
            if (!(BindingContext is FormResponseData response)) return;
            if (response.FormElement == null) return;
            
            // If the cell width is still -1, these -1 values are applied unchanged as the size
            // requests.
            double newHeight = -1;
            double newWidth = -1;
            double cellWidth = GetCellWidth();

            if ((System.Math.Abs(cellWidth - -1d) > double.Epsilon))
            {
                // An image no wider than the cell keeps its original height; a wider one is scaled
                // to the cell width. Example: cell width 336 and an 800 by 600 image give height
                // 252 and width 336. The 300 limit then cuts this to 300 by 225.
                if (cellWidth >= _cachedImageOriginalWidth)
                { 
                    newHeight = _cachedImageOriginalHeight;
                }
                else
                {
                    newHeight = cellWidth * AspectRatio; 
                }

                newWidth = newHeight / AspectRatio;
                
                if (newWidth > MaxWidth)
                {
                    newWidth = MaxWidth;
                    newHeight = newWidth * AspectRatio;
                }

                // Final clamp to the cell width; the height is not rescaled at this step.
                if (newWidth > cellWidth)
                {
                    newWidth = cellWidth;
                }

                // NaN comes from 0 divided by 0 when no image size is known yet (AspectRatio 0,
                // height 0).
                if (double.IsNaN(newWidth) || double.IsNaN(newHeight))
                {
                    newWidth = 0d;
                    newHeight = 0d;
                }

            }

            // The update is queued only when the size actually changed, so unchanged sizes cause
            // no ForceUpdateSize call.
            if (System.Math.Abs(_image.WidthRequest - newWidth) > double.Epsilon || System.Math.Abs(_image.HeightRequest - newHeight) > double.Epsilon)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    //These are the image size
                    _image.WidthRequest = newWidth;
                    _image.HeightRequest = newHeight;

                    //These updates the cell size. 
                    ForceUpdateSize(false, "SetCellHeight");
                });
            }
        }

        protected override void OnBindingContextChanged()
        {
            // Reloads the image so it matches the Source under the new binding context.
            UpdateSource();
            base.OnBindingContextChanged();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(Source))
            {
                UpdateSource();
            }

            // A width change reruns sizing, because GetCellWidth depends on Width.
            if (propertyName == nameof(Width))
            {
                SetCellHeight();
            }
        }

        /// <summary>
        /// Apply the associated image to the cell.
        /// </summary>
        private void UpdateSource()
        {
            _image.Source = Source;
        }
    }

    /// <summary>
    /// Customized transformations for `ImageCell' widget.
    /// </summary>
    public class CustomTransformationSelector : ITransformation
    {
        /// <summary>
        /// Tints placeholder bitmaps with a solid color.
        /// </summary>
        private readonly ITransformation _placeholderTransformation = new TintTransformation("#ff0000") { EnableSolidColor = true };
        public string Key => nameof(CustomTransformationSelector);


        public IBitmap Transform(IBitmap sourceBitmap, string path, FFImageLoading.Work.ImageSource source, bool isPlaceholder, string key)
        {
            // Real images pass through unchanged; only placeholders are tinted.
            return isPlaceholder
                ? _placeholderTransformation.Transform(sourceBitmap, path, source, isPlaceholder, key)
                : sourceBitmap;
        }
    }
}
