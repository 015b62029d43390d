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

        string text = string.Empty;

        // Text set from outside is what the user typed, so it goes through the key listener;
        // the renderers show their element's text as it is.
        public string Text
        {
            get { return text; }
            set { text = KeyListener == null || value == null ? (value ?? string.Empty) : KeyListener.Filter(value); }
        }

        internal void ShowText(string value)
        {
            text = value ?? string.Empty;
        }

        public string Hint { get; set; }

        public GravityFlags Gravity { get; set; } = GravityFlags.Start;

        public Color? TextColor { get; private set; }

        public Color? HintTextColor { get; private set; }

        public bool IsAllCaps { get; private set; }

        IKeyListener keyListener;
        InputTypes inputType = InputTypes.ClassText;

        // As on the phone, a key listener sets the input type it asks for, and an input type brings its
        // own key listener (digits for the number class), in place of the one set before.
        public IKeyListener KeyListener
        {
            get { return keyListener; }
            set
            {
                keyListener = value;
                if (value != null)
                    inputType = value.InputType;
            }
        }

        public InputTypes InputType
        {
            get { return inputType; }
            set
            {
                inputType = value;
                keyListener = value.HasFlag(InputTypes.ClassNumber)
                    ? DigitsKeyListener.GetInstance(value.HasFlag(InputTypes.NumberFlagSigned), value.HasFlag(InputTypes.NumberFlagDecimal))
                    : null;
            }
        }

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
