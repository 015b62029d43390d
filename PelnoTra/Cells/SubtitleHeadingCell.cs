using Xamarin.Forms;

namespace PelnoTra.Cells
{
    public class SubtitleHeadingCell : BaseLabelCell
    {
        public SubtitleHeadingCell()
        {
            // Below the title: smaller, not bold, in grey.
            strValLabel.FontSize = 20;
            strValLabel.TextColor = Color.Gray;
        }
    }
}
