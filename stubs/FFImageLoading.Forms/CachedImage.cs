// Stand-in for FFImageLoading.Forms.CachedImage: a Xamarin.Forms view that loads its Source (a file, or a URL
// through the app's image cache), decodes it with SkiaSharp, runs its transformations, raises Success with
// the image's size or Error, and encodes the loaded image as PNG or JPEG.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using FFImageLoading.Args;
using FFImageLoading.Work;
using SkiaSharp;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(Xamarin.Forms.ImageSource), typeof(CachedImage), null,
            propertyChanged: (bindable, oldValue, newValue) => ((CachedImage)bindable).StartLoading());

        /// <summary>
        /// This value is only stored, unlike FFImageLoading, which shows the placeholder when
        /// loading fails.
        /// </summary>
        public static readonly BindableProperty ErrorPlaceholderProperty = BindableProperty.Create(nameof(ErrorPlaceholder), typeof(Xamarin.Forms.ImageSource), typeof(CachedImage), null);

        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        public static readonly BindableProperty IsLoadingProperty = BindableProperty.Create(nameof(IsLoading), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty TransformationsProperty = BindableProperty.Create(nameof(Transformations), typeof(List<ITransformation>), typeof(CachedImage), null);

        SKBitmap image;
        Task loading = Task.CompletedTask;
        int generation;

        public event EventHandler<CachedImageEvents.SuccessEventArgs> Success;

        public event EventHandler<CachedImageEvents.ErrorEventArgs> Error;

        public Xamarin.Forms.ImageSource Source
        {
            get => (Xamarin.Forms.ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Xamarin.Forms.ImageSource ErrorPlaceholder
        {
            get => (Xamarin.Forms.ImageSource)GetValue(ErrorPlaceholderProperty);
            set => SetValue(ErrorPlaceholderProperty, value);
        }

        public Aspect Aspect
        {
            get => (Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }

        public bool IsLoading
        {
            get => (bool)GetValue(IsLoadingProperty);
            private set => SetValue(IsLoadingProperty, value);
        }

        public List<ITransformation> Transformations
        {
            get => (List<ITransformation>)GetValue(TransformationsProperty);
            set => SetValue(TransformationsProperty, value);
        }

        /// <summary>
        /// FFImageLoading's method takes an optional desired width and height, whereas this one
        /// always encodes the image at full size.
        /// </summary>
        public async Task<byte[]> GetImageAsPngAsync()
        {
            return await EncodeAsync(SKEncodedImageFormat.Png, 100);
        }

        /// <summary>
        /// Quality is fixed at 90 here, whereas FFImageLoading's method takes it as an optional
        /// argument.
        /// </summary>
        public async Task<byte[]> GetImageAsJpgAsync()
        {
            return await EncodeAsync(SKEncodedImageFormat.Jpeg, 90);
        }

        async Task<byte[]> EncodeAsync(SKEncodedImageFormat format, int quality)
        {
            await loading;
            var current = image;
            if (current == null)
            {
                return null;
            }
            using (var data = current.Encode(format, quality))
            {
                return data?.ToArray();
            }
        }

        void StartLoading()
        {
            var source = Source;
            var current = ++generation;
            image = null;
            if (source == null)
            {
                IsLoading = false;
                return;
            }
            IsLoading = true;
            loading = LoadAsync(source, current);
        }

        /// <summary>
        /// Each load decodes the file again, whereas FFImageLoading also keeps decoded images in a
        /// memory cache.
        /// </summary>
        async Task LoadAsync(Xamarin.Forms.ImageSource source, int current)
        {
            SKBitmap loaded = null;
            Exception failure = null;
            try
            {
                string path;
                Work.ImageSource kind;
                if (source is UriImageSource uriSource && !uriSource.Uri.IsFile)
                {
                    kind = Work.ImageSource.Url;
                    path = uriSource.Uri.AbsoluteUri;
                    loaded = Decode(await ImageService.Instance.GetCachedFileAsync(path));
                }
                else
                {
                    kind = Work.ImageSource.Filepath;
                    path = source is UriImageSource fileUri ? fileUri.Uri.LocalPath : ((FileImageSource)source).File;
                    loaded = await Task.Run(() => Decode(path));
                }
                var information = new ImageInformation(loaded.Width, loaded.Height);

                IBitmap bitmap = new SkiaBitmap(loaded);
                foreach (var transformation in Transformations ?? new List<ITransformation>())
                {
                    bitmap = transformation.Transform(bitmap, path, kind, false, transformation.Key);
                }
                if (current != generation)
                {
                    return;
                }
                image = ((SkiaBitmap)bitmap).Bitmap;
                IsLoading = false;
                Success?.Invoke(this, new CachedImageEvents.SuccessEventArgs(information));
            }
            catch (Exception e)
            {
                failure = e;
            }
            if (failure != null && current == generation)
            {
                IsLoading = false;
                Error?.Invoke(this, new CachedImageEvents.ErrorEventArgs(failure));
            }
        }

        static SKBitmap Decode(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Image not found", path);
            }
            var bitmap = SKBitmap.Decode(path);
            if (bitmap == null)
            {
                throw new InvalidDataException("Not an image: " + path);
            }
            return bitmap;
        }
    }

    public class CachedImageEvents
    {
        public class SuccessEventArgs : EventArgs
        {
            public SuccessEventArgs(ImageInformation imageInformation)
            {
                ImageInformation = imageInformation;
            }

            public ImageInformation ImageInformation { get; }
        }

        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(Exception exception)
            {
                Exception = exception;
            }

            public Exception Exception { get; }
        }
    }
}
