/*
 * Binary question cell whose two answers read "Ticked" and "Unticked".
 */
namespace PelnoTra.Cells
{
    public class Ticked_UntickedQuestionCell : BaseBinaryQuestionCell
    {
        public Ticked_UntickedQuestionCell()
        {
            TrueText = "Ticked";
            FalseText = "Unticked";
        }
    }
}
