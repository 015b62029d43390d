// Stand-in for Mono.Android: Android.Widget.Button; Android's button themes show capital letters until SetAllCaps(false).
using Android.Content;

namespace Android.Widget
{
    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            SetAllCaps(true);
            SetPadding(16, 10, 16, 10);
        }
    }
}
