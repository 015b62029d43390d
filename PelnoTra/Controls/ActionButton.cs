/*
 * Flat, borderless, transparent button with square corners and 18-point text.
 */
using Xamarin.Forms;

namespace PelnoTra.Controls
{
    public class ActionButton : ZeroPaddingButton
    {
        public ActionButton()
        {
            CornerRadius = 0;
            BorderWidth = 0;
            BorderColor = Color.Transparent;
            BackgroundColor = Color.Transparent;
            // Text color tracks the ButtonTextColor resource and updates whenever that resource
            // changes.
            SetDynamicResource(Button.TextColorProperty, "ButtonTextColor");
            FontSize = 18;
        }
    }
}
