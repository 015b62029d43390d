using Xamarin.Forms;

namespace PelnoTra.Cells
{
    public class SubtitleHeadingCell : BaseLabelCell
    {
        public SubtitleHeadingCell()
        {
            // Below the title: smaller, not bold, in grey.
            titleLabel.FontSize = 20;
            titleLabel.TextColor = Color.Gray;
        }
    }
}
