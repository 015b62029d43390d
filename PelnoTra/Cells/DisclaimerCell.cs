/*
 * Label-only cell that shows its title at size 14.
 */
namespace PelnoTra.Cells
{
    public class DisclaimerCell : BaseLabelCell
    {
        public DisclaimerCell()
        {
            titleLabel.FontSize = 14;
        }
    }
}
