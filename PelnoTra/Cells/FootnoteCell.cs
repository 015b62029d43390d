using Xamarin.Forms;

namespace PelnoTra.Cells
{
    public class FootnoteCell : BaseLabelCell
    {
        public FootnoteCell()
        {
            // The same size as comments, but bold instead of italic.
            strValLabel.FontSize = 18;
            strValLabel.FontAttributes = FontAttributes.Bold;
        }
    }
}
