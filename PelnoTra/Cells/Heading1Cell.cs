/*
 * Top-level heading cell: fills its background from the PrimaryColor resource, adds 8 to the
 * inherited grid's top padding, pads the cell by 8 on the left, top and right, and shows a bold
 * white title at size 22.
 */
using Xamarin.Forms;

namespace PelnoTra.Cells
{
    public class Heading1Cell : BaseLabelCell
    {
        public Heading1Cell()
        {
            SetDynamicResource(BackgroundColorProperty, "PrimaryColor");
            baseGrid.Padding = new Thickness(
                baseGrid.Padding.Left,
                baseGrid.Padding.Top + 8,
                baseGrid.Padding.Right,
                baseGrid.Padding.Bottom);
            Padding = new Thickness(8, 8, 8, 0);
            titleLabel.FontSize = 22;
            titleLabel.FontAttributes = FontAttributes.Bold;
            titleLabel.TextColor = Color.White;
        }
    }
}
