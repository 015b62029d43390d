// Stand-in for Mono.Android: Android.Views.View keeps the state a renderer sets on it, for the text screen.
using Android.Content;

namespace Android.Views
{
    public class View
    {
        public View(Context context)
        {
        }

        public bool Enabled { get; set; } = true;

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }
    }
}
