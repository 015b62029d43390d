/*
 * Code-behind for the equipment tag page. Each handler takes an EquipmentTagPageViewModel from
 * BindingContext and does nothing when the context is of another type. One handler opens a pairing
 * page built on the model being edited, one opens the device map at the tag's stored coordinates,
 * and one updates the position time when the user edits a coordinate.
 */
using PelnoTra.Controls;
using PelnoTra.Models;
using PelnoTra.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelnoTra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentTagPage : EditablePage
    {
        public EquipmentTagPage()
        {
            InitializeComponent();
        }

        protected async void Handle_ChangePairingClicked(object sender, EventArgs e)
        {
            if (BindingContext is EquipmentTagPageViewModel tagPageViewModel)
            {
                // The pairing view model is given this page's EditableModel, equipment, user and
                // customer, so pairing works on the tag being edited here.
                var pairingPageViewModel = new EquipmentTagPairingPageViewModel(Navigation)
                {
                    EditedModel = tagPageViewModel.EditableModel,
                    Equipment = tagPageViewModel.Equipment,
                    User = tagPageViewModel.User,
                    UserCustomer = tagPageViewModel.UserCustomer,
                };

                // Not awaited, so the pairing page is pushed while this call is still running.
                pairingPageViewModel.RefreshDelayAsync(true, false, false);

                await Navigation.PushAsync(new EquipmentTagPairingPage
                {
                    BindingContext = pairingPageViewModel,
                });
            }
        }

        protected async void Handle_Clicked(object sender, EventArgs e)
        {
            if (BindingContext is EquipmentTagPageViewModel viewModel)
            {
                var model = viewModel.EditableModel;
                if (model != null)
                {
                    // The map opens only when both coordinates are set; otherwise the click has no
                    // effect.
                    if (model.PositionLatitude.HasValue &&
                        model.PositionLongitude.HasValue)
                    {
                        var location = new Xamarin.Essentials.Location(
                            model.PositionLatitude.Value,
                            model.PositionLongitude.Value);
                        var descriptionItems = new List<string>();
                        if(!string.IsNullOrWhiteSpace(model.EquipmentNumberFullName))
                            descriptionItems.Add(model.EquipmentNumberFullName);
                        if (!string.IsNullOrWhiteSpace(model.Comment))
                            descriptionItems.Add(model.Comment);
                        // The map label joins the non-blank equipment name and comment with a
                        // newline, so both give two lines and neither gives an empty name.
                        var name = string.Join("\n", descriptionItems);
                        var options = new Xamarin.Essentials.MapLaunchOptions
                        {
                            Name = name,
                        };

                        await Xamarin.Essentials.Map.OpenAsync(location, options);
                    }
                }
            }
        }

        protected void Handle_PositionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes made while the entry is focused, meaning typed by the user, update the
            // position time; values set in code while the field is unfocused leave it as it is.
            if (sender is DecimalEntry entry &&
                e.PropertyName == nameof(DecimalEntry.Value) &&
                entry.IsFocused)
            {
                if (BindingContext is EquipmentTagPageViewModel viewModel)
                {
                    viewModel.EditableModel?.UpdatePositionDateTime();
                }
            }
        }
    }
}
