/*
 * Code-behind for a Xamarin.Forms list page that adds a bound Scan toolbar item, passes list taps
 * to the view model's selection command, and switches the master-detail swipe gesture on when the
 * page appears and off when it disappears. The gesture is changed only when this page is the
 * detail's root, either directly or as the root of a NavigationPage.
 */
using PelnoTra.CustomViews;
using PelnoTra.Models;
using PelnoTra.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelnoTra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicListPage : ContentPage
    {
        public DynamicListPage()
        {
            InitializeComponent();

            // The item's text, visibility and command are bound by name to the BindingContext, so
            // "Scan" shows only until ScanText resolves.
            var toolbarScanItem = new Controls.ExtendedToolbarItem
            {
                Text = "Scan",
                Priority = 0,
                Order = ToolbarItemOrder.Primary,
            };
            toolbarScanItem.SetBinding(Controls.ExtendedToolbarItem.TextProperty, "ScanText");
            toolbarScanItem.SetBinding(Controls.ExtendedToolbarItem.IsVisibleProperty, "ScanButtonIsVisible");
            toolbarScanItem.SetBinding(MenuItem.CommandProperty, "NavigateToScanPageCommand");
            ToolbarItems.Add(toolbarScanItem);
        }

        protected void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // If the BindingContext is some other type, vm is null and the tap is ignored.
            var vm = BindingContext as DynamicListPageViewModel;

            // Deselect list item if command cannot be executed
            if (vm?.DynamicEntitySelectedCommand != null)
            {
                if (vm.DynamicEntitySelectedCommand.CanExecute(null))
                {
                    // The command gets null as its parameter, not the tapped item.
                    vm.DynamicEntitySelectedCommand.Execute(null);
                }
                else
                {
                    // Clearing SelectedItem removes the highlight the tap left when the command
                    // refuses to run.
                    if (sender is ListView listView)
                        listView.SelectedItem = null;
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (App.MasterDetailPage != null)
            {
                if (App.MasterDetailPage.Detail is NavigationPage detailNavigation)
                {
                    // Pages pushed above the root fail this check, so they never turn the gesture
                    // on.
                    if (detailNavigation.RootPage == this)
                    {
                        // Enable gesture only on root page
                        App.MasterDetailPage.IsGestureEnabled = true;
                    }
                }
                else if (App.MasterDetailPage.Detail == this)
                {
                    // Enable gesture only on root page
                    App.MasterDetailPage.IsGestureEnabled = true;
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (App.MasterDetailPage != null)
            {
                if (App.MasterDetailPage.Detail is NavigationPage detailNavigation)
                {
                    // Pushing another page onto the stack makes the root disappear, which turns
                    // the gesture off while deeper pages show.
                    if (detailNavigation.RootPage == this)
                    {
                        // Disable gesture only on root page
                        App.MasterDetailPage.IsGestureEnabled = false;
                    }
                }
                else if (App.MasterDetailPage.Detail == this)
                {
                    // Disable gesture only on root page
                    App.MasterDetailPage.IsGestureEnabled = false;
                }
            }
        }
    }
}
