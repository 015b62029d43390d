/*
 * Builds a page whose toolbar gets an "Add" button, shown according to the binding context's
 * EditEnabled value and running its AddSpecificationCommand when tapped.
 */
using PelnoTra.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelnoTra.Views {
    public partial class EquipmentSpecificationsPage : EditablePage {
        public EquipmentSpecificationsPage() {
            InitializeComponent();

            var addRow = new ExtendedToolbarItem
            {
                Text = "Add",
                Priority = 0,
                Order = ToolbarItemOrder.Primary
            };
            // Both paths resolve against the page's BindingContext, so the button is not tied to
            // any value or command until that context is set.
            addRow.SetBinding(ExtendedToolbarItem.IsVisibleProperty, "EditEnabled");
            addRow.SetBinding(MenuItem.CommandProperty, "AddSpecificationCommand");

            ToolbarItems.Add(addRow);
        }
    }
}
