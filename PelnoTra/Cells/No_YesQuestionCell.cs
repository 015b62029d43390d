/*
 * Configures the inherited two-button question cell with Yes as the true choice, coloured by the
 * NegativeRed resource, and No as the false choice, coloured PositiveGreen.
 */
using PelnoTra.ViewModels;
using Xamarin.Forms;

namespace PelnoTra.Cells
{
    public class No_YesQuestionCell : BaseBinaryQuestionCell
    {
        public No_YesQuestionCell()
        {
            base.TrueText = "Yes";
            _affirmativeButton.SetDynamicResource(Controls.StatefulButton.PrimaryColorProperty, "NegativeRed");

            base.FalseText = "No";
            _negativeButton.SetDynamicResource(Controls.StatefulButton.PrimaryColorProperty, "PositiveGreen");
        }
    }
}
