/*
 * A ListView that relays each "CellSizeChanged" message as a "RowSizeChanged" message from this
 * list. The relayed message carries the sender's index in ItemsSource.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelnoTra.CustomViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormListView : ListView
    {
        /// <summary>
        /// RetainElement builds one cell per item instead of recycling cells.
        /// </summary>
        public FormListView() : base(ListViewCachingStrategy.RetainElement)
        {
            InitializeComponent();
            MessagingCenter.Subscribe<object>(this, "CellSizeChanged", sender =>
            {
                if (this == null)
                {
                    MessagingCenter.Unsubscribe<object, int>(this, "CellSizeChanged");
                    return;
                }
                if (ItemsSource != null)
                {
                    // IndexOf gives -1 when the sender is not an item of this list. The items are
                    // copied into a new list on every message.
                    MessagingCenter.Send<FormListView, int>(this, "RowSizeChanged", ItemsSource.Cast<object>().ToList().IndexOf(sender));
                }
            });
        }
    }
}
