using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace PelnoTra.Controls
{
    /// <summary>
    /// Toolbar item that can be hidden: while IsVisible is false it takes itself out of its
    /// page's ToolbarItems, and puts itself back when it turns true.
    /// </summary>
    public class ExtendedToolbarItem : ToolbarItem
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(
            propertyName: "IsVisible",
            returnType: typeof(bool),
            declaringType: typeof(ExtendedToolbarItem),
            defaultValue: true,
            defaultBindingMode: BindingMode.OneWay);

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        private Page page;

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // Parent is cleared when the item removes itself, so the page is kept for re-adding.
            if (Parent is Page parentPage)
                page = parentPage;
        }

        protected override void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(IsVisible))
                UpdateIsVisible();
        }

        private void UpdateIsVisible()
        {
            if (page == null)
                return;

            // Deferred, because the page may be going through its ToolbarItems right now (a new
            // BindingContext is handed to each item in a loop).
            Device.BeginInvokeOnMainThread(() =>
            {
                if (IsVisible && !page.ToolbarItems.Contains(this))
                    page.ToolbarItems.Add(this);
                else if (!IsVisible && page.ToolbarItems.Contains(this))
                    page.ToolbarItems.Remove(this);
            });
        }
    }
}
