using Xamarin.Forms;

namespace PelnoTra.Cells
{
    public class Heading2Cell : BaseLabelCell
    {
        public Heading2Cell()
        {
            strValLabel.FontSize = 18;
            strValLabel.FontAttributes = FontAttributes.Bold;
            // A dynamic resource, so the text color follows changes to PrimaryColor.
            strValLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
        }
    }
}
