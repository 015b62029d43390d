// Stand-in for FFImageLoading.Transformations.TintTransformation: tints a bitmap with a hex colour using
// SkiaSharp; with EnableSolidColor every visible pixel takes the colour, keeping the image's transparency.
using FFImageLoading.Work;
using SkiaSharp;

namespace FFImageLoading.Transformations
{
    public class TintTransformation : ITransformation
    {
        readonly string hexColor;
        readonly SKColor color;

        public TintTransformation(string hexColor)
        {
            this.hexColor = hexColor;
            color = SKColor.Parse(hexColor);
        }

        public bool EnableSolidColor { get; set; }

        public string Key => "TintTransformation," + hexColor + "," + EnableSolidColor;

        public IBitmap Transform(IBitmap sourceBitmap, string path, ImageSource source, bool isPlaceholder, string key)
        {
            var original = ((SkiaBitmap)sourceBitmap).Bitmap;
            var tinted = new SKBitmap(original.Width, original.Height, SKColorType.Rgba8888, SKAlphaType.Premul);
            using (var canvas = new SKCanvas(tinted))
            using (var paint = new SKPaint())
            {
                canvas.Clear(SKColors.Transparent);
                if (EnableSolidColor)
                {
                    // The colour replaces every pixel; the image's alpha is kept.
                    paint.ColorFilter = SKColorFilter.CreateBlendMode(color.WithAlpha(255), SKBlendMode.SrcIn);
                    canvas.DrawBitmap(original, 0, 0, paint);
                }
                else
                {
                    // The colour is laid over the visible pixels with its own alpha.
                    canvas.DrawBitmap(original, 0, 0);
                    paint.Color = color;
                    paint.BlendMode = SKBlendMode.SrcATop;
                    canvas.DrawRect(0, 0, original.Width, original.Height, paint);
                }
            }
            return new SkiaBitmap(tinted);
        }
    }
}
