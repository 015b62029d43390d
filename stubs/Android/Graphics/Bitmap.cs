// Stand-in for Mono.Android: Android.Graphics.Bitmap, an image in memory; SkiaSharp holds its pixels.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap
    {
        readonly SKBitmap pixels;

        internal Bitmap(SKBitmap pixels)
        {
            this.pixels = pixels;
        }

        public int Width
        {
            get { return pixels.Width; }
        }

        public int Height
        {
            get { return pixels.Height; }
        }

        public int GetPixel(int x, int y)
        {
            var color = pixels.GetPixel(x, y);
            return (color.Alpha << 24) | (color.Red << 16) | (color.Green << 8) | color.Blue;
        }

        /// <summary>
        /// Android throws when the rectangle reaches past the source; here that part stays
        /// transparent.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
        {
            var part = new SKBitmap(width, height, source.pixels.ColorType, source.pixels.AlphaType);
            using (var canvas = new SKCanvas(part))
            {
                canvas.Clear(SKColors.Transparent);
                canvas.DrawBitmap(source.pixels, SKRect.Create(x, y, width, height), SKRect.Create(0, 0, width, height));
            }
            return new Bitmap(part);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var data = pixels.Encode(format.Format, quality))
            {
                if (data == null)
                    return false;
                data.SaveTo(stream);
                return true;
            }
        }

        public sealed class CompressFormat
        {
            public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);

            CompressFormat(SKEncodedImageFormat format)
            {
                Format = format;
            }

            internal SKEncodedImageFormat Format { get; }
        }
    }
}
