using Xamarin.Forms;

namespace PelnoTra.Cells
{
    public class CommentCell : BaseLabelCell
    {
        public CommentCell()
        {
            // Italic at 18 sets comments apart from the bold headings.
            strValLabel.FontSize = 18;
            strValLabel.FontAttributes = FontAttributes.Italic;
        }
    }
}
