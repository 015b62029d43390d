// Stand-in for Mono.Android: Android.Views.Window keeps the status bar colour an activity sets.
using Android.Graphics;

namespace Android.Views
{
    public class Window
    {
        public Color StatusBarColor { get; private set; }

        public void SetStatusBarColor(Color color)
        {
            StatusBarColor = color;
        }
    }
}
