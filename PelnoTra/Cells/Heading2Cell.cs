/*
 * Second-level heading whose bold size-18 title is coloured by the PrimaryColor dynamic resource.
 */
using Xamarin.Forms;

namespace PelnoTra.Cells
{
    public class Heading2Cell : BaseLabelCell
    {
        public Heading2Cell()
        {
            titleLabel.FontSize = 18;
            titleLabel.FontAttributes = FontAttributes.Bold;
            titleLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
        }
    }
}
