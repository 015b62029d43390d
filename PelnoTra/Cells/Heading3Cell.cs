/*
 * Third-level heading cell that shows its title bold at size 18.
 */
using Xamarin.Forms;

namespace PelnoTra.Cells
{
    public class Heading3Cell : BaseLabelCell
    {
        public Heading3Cell()
        {
            titleLabel.FontSize = 18;
            titleLabel.FontAttributes = FontAttributes.Bold;
        }
    }
}
