// Stand-in for XamEffects: the tap and long-tap commands, their parameters and the touch colour
// are kept on the view as attached properties, so that whoever taps the view (the phone's screen)
// reads them with GetTap/GetTapParameter (GetLongTap/GetLongTapParameter) and runs the command.
using System.Windows.Input;
using Xamarin.Forms;

namespace XamEffects
{
    public static class Commands
    {
        /// <summary>
        /// Setting Tap here only stores the command. In the library, setting it also attaches an
        /// effect to the view so that the platform runs the command on a tap. LongTap works the
        /// same way.
        /// </summary>
        public static readonly BindableProperty TapProperty =
            BindableProperty.CreateAttached("Tap", typeof(ICommand), typeof(Commands), null);

        public static readonly BindableProperty TapParameterProperty =
            BindableProperty.CreateAttached("TapParameter", typeof(object), typeof(Commands), null);

        public static readonly BindableProperty LongTapProperty =
            BindableProperty.CreateAttached("LongTap", typeof(ICommand), typeof(Commands), null);

        public static readonly BindableProperty LongTapParameterProperty =
            BindableProperty.CreateAttached("LongTapParameter", typeof(object), typeof(Commands), null);

        public static void SetTap(BindableObject view, ICommand value) => view.SetValue(TapProperty, value);

        public static ICommand GetTap(BindableObject view) => (ICommand)view.GetValue(TapProperty);

        public static void SetTapParameter(BindableObject view, object value) => view.SetValue(TapParameterProperty, value);

        public static object GetTapParameter(BindableObject view) => view.GetValue(TapParameterProperty);

        public static void SetLongTap(BindableObject view, ICommand value) => view.SetValue(LongTapProperty, value);

        public static ICommand GetLongTap(BindableObject view) => (ICommand)view.GetValue(LongTapProperty);

        public static void SetLongTapParameter(BindableObject view, object value) => view.SetValue(LongTapParameterProperty, value);

        public static object GetLongTapParameter(BindableObject view) => view.GetValue(LongTapParameterProperty);
    }

    public static class TouchEffect
    {
        /// <summary>
        /// The colour is only stored here, whereas the library attaches a touch effect that shows
        /// it when the view is touched.
        /// </summary>
        public static readonly BindableProperty ColorProperty =
            BindableProperty.CreateAttached("Color", typeof(Color), typeof(TouchEffect), Color.Default);

        public static void SetColor(BindableObject view, Color value) => view.SetValue(ColorProperty, value);

        public static Color GetColor(BindableObject view) => (Color)view.GetValue(ColorProperty);
    }
}
