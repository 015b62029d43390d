// Stand-in for Xamarin.Forms.Platform.Android: turns a Xamarin.Forms colour into an Android colour.
namespace Xamarin.Forms.Platform.Android
{
    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            // Color.Default has no channels of its own; the theme's text colour (black) stands for it.
            if (self.IsDefault)
                return new global::Android.Graphics.Color(0, 0, 0, 255);
            return new global::Android.Graphics.Color((int)(255 * self.R), (int)(255 * self.G), (int)(255 * self.B), (int)(255 * self.A));
        }
    }
}
