/*
 * Code-behind for a Xamarin.Forms page that pairs an equipment tag with an equipment number or
 * clears that pairing. Both handlers act only when the BindingContext is an
 * EquipmentTagPairingPageViewModel whose EditableModel is non-null. They write straight onto that
 * model and then pop this page, so the previous page gets the change.
 */
using PelnoTra.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelnoTra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentTagPairingPage : EditablePage
    {
        public EquipmentTagPairingPage()
        {
            InitializeComponent();
        }

        async void Handle_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            if (BindingContext is EquipmentTagPairingPageViewModel viewModel)
            {
                var tag = viewModel.EditableModel;

                if (tag != null)
                {
                    var equipmentNumber = viewModel.SelectedItem;

                    // A null selection leaves the tag unchanged and keeps the page open.
                    if (equipmentNumber != null)
                    {
                        // Copies both ID and MajorName so the stored ID and the displayed name
                        // stay in step.
                        tag.EquipmentID = equipmentNumber?.ID;
                        tag.EquipmentNumberFullName = equipmentNumber?.MajorName;
                        await viewModel.Navigation.PopAsync();
                    }
                }
            }
        }

        async void Handle_Clicked(object sender, EventArgs e)
        {
            if (BindingContext is EquipmentTagPairingPageViewModel viewModel)
            {
                var tag = viewModel.EditableModel;

                if (tag != null)
                {
                    // Nulling both fields removes the pairing instead of picking a new equipment
                    // number.
                    tag.EquipmentID = null;
                    tag.EquipmentNumberFullName = null;

                    await viewModel.Navigation.PopAsync();
                }
            }
        }
    }
}
