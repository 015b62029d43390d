/*
 * Label-only cell that shows its title bold at size 18.
 */
using Xamarin.Forms;

namespace PelnoTra.Cells
{
    public class FootnoteCell : BaseLabelCell
    {
        public FootnoteCell()
        {
            titleLabel.FontSize = 18;
            titleLabel.FontAttributes = FontAttributes.Bold;
        }
    }
}
