/*
 * Horizontal strip container, 40 units high with 4 padding and 8 spacing, that stretches across
 * the available width.
 */
using Xamarin.Forms;

namespace PelnoTra.Controls
{
    public class ActionBar : StackLayout
    {
        public ActionBar()
        {
            Padding = 4;
            Spacing = 8;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            HeightRequest = 40;
            Orientation = StackOrientation.Horizontal;
        }
    }
}
