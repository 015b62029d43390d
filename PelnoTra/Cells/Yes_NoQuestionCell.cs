/*
 * Binary question cell whose two answers read "Yes" and "No".
 */
namespace PelnoTra.Cells
{
    public class Yes_NoQuestionCell : BaseBinaryQuestionCell
    {
        public Yes_NoQuestionCell()
        {
            TrueText = "Yes";
            FalseText = "No";
        }
    }
}
