using PelnoTra.CustomViews;
using PelnoTra.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelnoTra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutboxPage : QuipContentPage
    {
        public OutboxPage()
        {
            InitializeComponent();

            var syncItem = new ToolbarItem
            {
                Text = "Sync",
                Priority = 0,
                Order = ToolbarItemOrder.Primary
            };
            // Bound by name, so the page's binding context must expose SyncOutboxCommand.
            syncItem.SetBinding(ToolbarItem.CommandProperty, "SyncOutboxCommand");
            this.ToolbarItems.Add(syncItem);
        }

        protected void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped row reaches the view model through the two-way SelectedItem binding; the
            // view model clears it again after opening the item.
            var vm = BindingContext as OutboxPageViewModel;

            if (vm?.ItemSelectedCommand != null && vm.ItemSelectedCommand.CanExecute(null))
            {
                vm.ItemSelectedCommand.Execute(null);
            }
            else if (sender is ListView listView)
            {
                listView.SelectedItem = null;
            }
        }
    }
}
