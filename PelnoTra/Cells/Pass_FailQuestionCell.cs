/*
 * Binary question cell whose true and false answers are labeled Pass and Fail.
 */
namespace PelnoTra.Cells
{
    public class Pass_FailQuestionCell : BaseBinaryQuestionCell
    {
        public Pass_FailQuestionCell()
        {
            TrueText = "Pass";
            FalseText = "Fail";
        }
    }
}
