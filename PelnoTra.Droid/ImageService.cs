using System;
using System.IO;
using Android.Graphics;
using PelnoTra.Droid;
using PelnoTra.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(ImageService))]
namespace PelnoTra.Droid
{
    public class ImageService : IImageService
    {
        public byte[] RemoveImageOrientation(string _path, byte[] imageData)
        {
            // No caller in the app.
            throw new NotImplementedException();
        }

        public byte[] ResizeTheImage(byte[] imageData, float width, float height)
        {
            // No caller in the app.
            throw new NotImplementedException();
        }

        public Tuple<int, int> ImageDimensions(byte[] imageData)
        {
            // No caller in the app.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Crops the white (or transparent) margins of an image and returns it as PNG. Returns null
        /// when the data is not an image or the image is blank.
        /// </summary>
        public byte[] CropWhiteSpace(byte[] data)
        {
            Bitmap bitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length);
            if (bitmap == null)
                return null;

            int white = Color.White.ToArgb();
            int left = bitmap.Width, top = bitmap.Height, right = -1, bottom = -1;
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    int pixel = bitmap.GetPixel(x, y);
                    if (pixel == white || Color.GetAlphaComponent(pixel) == 0)
                        continue;
                    left = Math.Min(left, x);
                    right = Math.Max(right, x);
                    top = Math.Min(top, y);
                    bottom = Math.Max(bottom, y);
                }
            }
            if (right < 0)
                return null;

            Bitmap cropped = Bitmap.CreateBitmap(bitmap, left, top, right - left + 1, bottom - top + 1);
            using (var stream = new MemoryStream())
            {
                cropped.Compress(Bitmap.CompressFormat.Png, 100, stream);
                return stream.ToArray();
            }
        }
    }
}
