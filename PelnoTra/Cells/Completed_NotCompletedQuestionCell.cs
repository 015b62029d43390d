/*
 * Binary question cell whose true and false choices read Completed and Not Completed.
 */
namespace PelnoTra.Cells
{
    public class Completed_NotCompletedQuestionCell : BaseBinaryQuestionCell
    {
        public Completed_NotCompletedQuestionCell()
        {
            TrueText = "Completed";
            FalseText = "Not Completed";
        }
    }
}
