// Stand-in for Mono.Android: Android.Widget.TextView keeps its text, hint, gravity, colours, caps,
// key listener and input type, so that the text screen shows what a renderer set.
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; } = string.Empty;

        public string Hint { get; set; }

        public GravityFlags Gravity { get; set; } = GravityFlags.Start;

        public Color? TextColor { get; private set; }

        public Color? HintTextColor { get; private set; }

        public bool IsAllCaps { get; private set; }

        public IKeyListener KeyListener { get; set; }

        public InputTypes InputType { get; set; } = InputTypes.ClassText;

        public void SetTextColor(Color color)
        {
            TextColor = color;
        }

        public void SetHintTextColor(Color color)
        {
            HintTextColor = color;
        }

        public void SetAllCaps(bool allCaps)
        {
            IsAllCaps = allCaps;
        }
    }
}
