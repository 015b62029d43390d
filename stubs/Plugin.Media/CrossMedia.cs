// Stand-in for Plugin.Media (Xam.Plugin.Media): the camera and the photo library take the picture
// file whose path the user types when asked through DisplayPromptAsync on the main page (null when
// the user gives none). The photo is turned upright, scaled to MaxWidthHeight and saved as JPEG at
// CompressionQuality with SkiaSharp, in the app's cache folder; a camera photo marked SaveToAlbum is
// also copied into the folder Album of the app's data folder.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Full,
        MaxWidthHeight
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;

        public int? MaxWidthHeight { get; set; }

        public int CompressionQuality { get; set; } = 100;

        public bool RotateImage { get; set; } = true;

        public bool SaveMetaData { get; set; } = true;
    }

    public class StoreCameraMediaOptions : PickMediaOptions
    {
        public bool SaveToAlbum { get; set; }

        public string Directory { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);

        /// <summary>The photo is already upright (turned when it was taken), so this is the file itself.</summary>
        public Stream GetStreamWithImageRotatedForExternalStorage() => File.OpenRead(Path);

        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();
    }

    class MediaImplementation : IMedia
    {
        // The phone's camera is the file path typed on its screen, so there always is one.
        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            string source = await AskPath("Camera", "Path of the photo to take (empty to cancel)");
            if (source == null)
            {
                return null;
            }
            string folder = Path.Combine(FileSystem.CacheDirectory, "Pictures", options.Directory ?? "");
            string photo = Save(source, options, folder, $"IMG_{DateTime.Now:yyyyMMdd_HHmmss}.jpg");
            if (photo != null && options.SaveToAlbum)
            {
                string album = Path.Combine(FileSystem.AppDataDirectory, "Album");
                Directory.CreateDirectory(album);
                File.Copy(photo, Path.Combine(album, Path.GetFileName(photo)), true);
            }
            return photo == null ? null : new MediaFile(photo);
        }

        public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            string source = await AskPath("Photo library", "Path of the photo to pick (empty to cancel)");
            if (source == null)
            {
                return null;
            }
            string folder = Path.Combine(FileSystem.CacheDirectory, "Pictures");
            string photo = Save(source, options ?? new PickMediaOptions(), folder, Path.GetFileNameWithoutExtension(source) + ".jpg");
            return photo == null ? null : new MediaFile(photo);
        }

        static async Task<string> AskPath(string title, string message)
        {
            string path = await Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.DisplayPromptAsync(title, message));
            path = path?.Trim();
            return string.IsNullOrEmpty(path) || !File.Exists(path) ? null : path;
        }

        // Writes the picture at source as an upright, scaled JPEG into folder; null when it is not a picture.
        static string Save(string source, PickMediaOptions options, string folder, string name)
        {
            using (SKCodec codec = SKCodec.Create(source))
            {
                if (codec == null)
                {
                    return null;
                }
                SKBitmap bitmap = SKBitmap.Decode(codec);
                if (options.RotateImage)
                {
                    bitmap = Upright(bitmap, codec.EncodedOrigin);
                }
                int longest = Math.Max(bitmap.Width, bitmap.Height);
                if (options.PhotoSize == PhotoSize.MaxWidthHeight && options.MaxWidthHeight is int max && max > 0 && longest > max)
                {
                    double scale = (double)max / longest;
                    var size = new SKImageInfo(Math.Max(1, (int)Math.Round(bitmap.Width * scale)), Math.Max(1, (int)Math.Round(bitmap.Height * scale)));
                    SKBitmap scaled = bitmap.Resize(size, new SKSamplingOptions(SKCubicResampler.Mitchell));
                    bitmap.Dispose();
                    bitmap = scaled;
                }
                Directory.CreateDirectory(folder);
                string target = Path.Combine(folder, name);
                using (bitmap)
                using (SKData data = bitmap.Encode(SKEncodedImageFormat.Jpeg, options.CompressionQuality))
                {
                    File.WriteAllBytes(target, data.ToArray());
                }
                return target;
            }
        }

        // Turns a photo whose camera stored it sideways or upside down (its EXIF orientation).
        static SKBitmap Upright(SKBitmap bitmap, SKEncodedOrigin origin)
        {
            float degrees;
            switch (origin)
            {
                case SKEncodedOrigin.RightTop:
                    degrees = 90;
                    break;
                case SKEncodedOrigin.BottomRight:
                    degrees = 180;
                    break;
                case SKEncodedOrigin.LeftBottom:
                    degrees = 270;
                    break;
                default:
                    return bitmap;
            }
            bool sideways = degrees != 180;
            var turned = new SKBitmap(sideways ? bitmap.Height : bitmap.Width, sideways ? bitmap.Width : bitmap.Height);
            using (var canvas = new SKCanvas(turned))
            {
                canvas.Translate(turned.Width / 2f, turned.Height / 2f);
                canvas.RotateDegrees(degrees);
                canvas.DrawBitmap(bitmap, -bitmap.Width / 2f, -bitmap.Height / 2f);
            }
            bitmap.Dispose();
            return turned;
        }
    }
}
