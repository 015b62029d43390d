/*
 * Code-behind for a customer list page: adds a Save toolbar button and clears list selection after
 * each tap.
 */
using PelnoTra.CustomViews;
using PelnoTra.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelnoTra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManageCustomersPage : QuipContentPage
    {
        public ManageCustomersPage()
        { 
            InitializeComponent(); 

            var saveItem = new ToolbarItem
            {
                Text = "Save",
                Priority = 1,
                Order = ToolbarItemOrder.Primary
            };
            // The path resolves against the page's BindingContext, so saving depends on it
            // exposing SaveCommand.
            saveItem.SetBinding(ToolbarItem.CommandProperty, "SaveCommand");
            this.ToolbarItems.Add(saveItem);
        }

        void ListViewItemSelected(object sender, EventArgs args)
        {
            // Skips work when the selection is already cleared, including by the reset below.
            if (CustomersListView.SelectedItem == null)
            {
                return;
            }

            // Clearing selection lets the same row be selected again.
            CustomersListView.SelectedItem = null; // Deselect
        }
    }
}
