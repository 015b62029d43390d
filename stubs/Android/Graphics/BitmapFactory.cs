// Stand-in for Mono.Android: Android.Graphics.BitmapFactory decodes an encoded image (PNG, JPEG ...) with SkiaSharp.
using SkiaSharp;

namespace Android.Graphics
{
    public static class BitmapFactory
    {
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var pixels = SKBitmap.Decode(new System.ReadOnlySpan<byte>(data, offset, length));
            return pixels == null ? null : new Bitmap(pixels);
        }
    }
}
