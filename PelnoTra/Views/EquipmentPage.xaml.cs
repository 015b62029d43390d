/*
 * Equipment page built on EditablePage, with its layout defined in XAML.
 */
namespace PelnoTra.Views
{
    public partial class EquipmentPage : EditablePage
    {
        public EquipmentPage()
        {
            // Builds the XAML-declared controls so they can be used.
            InitializeComponent();
        }
    }
}
