using Xamarin.Forms;

namespace PelnoTra.Cells
{
    public class TitleHeadingCell : BaseLabelCell
    {
        public TitleHeadingCell()
        {
            // The largest heading, in the primary colour, heading the whole form.
            titleLabel.FontSize = 26;
            titleLabel.FontAttributes = FontAttributes.Bold;
            titleLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
        }
    }
}
