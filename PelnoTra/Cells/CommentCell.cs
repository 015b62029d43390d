/*
 * Label-only cell that shows its title in italics at size 18.
 */
using Xamarin.Forms;

namespace PelnoTra.Cells
{
    public class CommentCell : BaseLabelCell
    {
        public CommentCell()
        {
            titleLabel.FontSize = 18;
            titleLabel.FontAttributes = FontAttributes.Italic;
        }
    }
}
