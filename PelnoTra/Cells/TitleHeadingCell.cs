using Xamarin.Forms;

namespace PelnoTra.Cells
{
    public class TitleHeadingCell : BaseLabelCell
    {
        public TitleHeadingCell()
        {
            // The largest heading, in the primary colour, heading the whole form.
            strValLabel.FontSize = 26;
            strValLabel.FontAttributes = FontAttributes.Bold;
            strValLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
        }
    }
}
