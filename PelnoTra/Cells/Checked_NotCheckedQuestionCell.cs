/*
 * Binary question cell whose true and false choices read Checked and Not Checked.
 */
namespace PelnoTra.Cells
{
    public class Checked_NotCheckedQuestionCell : BaseBinaryQuestionCell
    {
        public Checked_NotCheckedQuestionCell()
        {
            TrueText = "Checked";
            FalseText = "Not Checked";
        }
    }
}
