// Stand-in for Mono.Android: Android.Widget.EditText, the editable text field of entries and pickers.
namespace Android.Widget
{
    public class EditText : TextView
    {
    }
}
