// Stand-in for Mono.Android: Android.Widget.Button; Android's button themes show capital letters until SetAllCaps(false).
namespace Android.Widget
{
    public class Button : TextView
    {
        public Button()
        {
            SetAllCaps(true);
        }
    }
}
