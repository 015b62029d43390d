/*
 * A binary question whose two buttons read Acceptable and Unacceptable instead of Yes and No.
 */
namespace PelnoTra.Cells
{
    public class Acceptable_UnacceptableQuestionCell : BaseBinaryQuestionCell
    {
        public Acceptable_UnacceptableQuestionCell()
        {
            TrueText = "Acceptable";
            FalseText = "Unacceptable";
        }
    }
}
