// Stand-in for Mono.Android: Android.Widget.EditText, the editable text field of entries and pickers.
using Android.Content;

namespace Android.Widget
{
    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }
}
