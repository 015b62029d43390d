/*
 * Binary question cell whose true and false choices read Done and Not Done.
 */
namespace PelnoTra.Cells
{
    public class Done_NotDoneQuestionCell : BaseBinaryQuestionCell
    {
        public Done_NotDoneQuestionCell()
        {
            TrueText = "Done";
            FalseText = "Not Done";
        }
    }
}
