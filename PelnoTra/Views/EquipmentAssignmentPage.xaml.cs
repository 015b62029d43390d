/*
 * Code-behind for a page derived from EditablePage; its constructor only builds the XAML-declared
 * layout.
 */
using PelnoTra.ViewModels;
using Xamarin.Forms;

namespace PelnoTra.Views
{
    public partial class EquipmentAssignmentPage : EditablePage
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public EquipmentAssignmentPage()
        {
            // Named XAML elements stay null until this call creates them.
            InitializeComponent();
        }
        #endregion
    }
}
