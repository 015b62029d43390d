/*
 * Fills a WrapLayout with one view per item of a bound collection, built from ItemTemplate with
 * the item as its BindingContext. WrapLayoutData bundles counts and sizes computed for a layout
 * pass. It does not listen to collection change events, so the children are resynced only when
 * ItemsSource itself is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace PelnoTra.Layouts
{
    /// <summary>
    /// Properties are set only by the constructor; the two lists are stored as given, not copied.
    /// </summary>
    internal struct WrapLayoutData
    {
        public WrapLayoutData(int visibleChildCount, Size cellSize, int rows, int columns, List<double> heights, List<double> widths) : this()
        {
            VisibleChildCount = visibleChildCount;
            CellSize = cellSize;
            Rows = rows;
            Columns = columns;
            Heights = heights;
            Widths = widths;
        }

        public int VisibleChildCount { get; private set; }
        public Size CellSize { get; private set; }
        public int Rows { get; private set; }
        public int Columns { get; private set; }
        public List<double> Heights { get; private set; }
        public List<double> Widths { get; private set; }
    }

    public class WrapListLayout : WrapLayout
    {
        /// <summary>
        /// Setting it reconciles the children in OnItemsSourceChanged.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<object>), typeof(WrapListLayout), null, BindingMode.TwoWay, null, OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(WrapListLayout), null, BindingMode.TwoWay, (b, v) => ((WrapListLayout)b).ValidateItemTemplate((DataTemplate)v));

        public IEnumerable<object> ItemsSource
        {
            get { return (IEnumerable<object>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// A non-null source first drops views whose BindingContext is not the same object as any
        /// item, then appends a view for each item without one. A null or non-enumerable source
        /// clears all children. Changes made inside the same collection are not picked up here,
        /// since no event is subscribed.
        /// </summary>
        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var wrapLayout = bindable as WrapListLayout;
            if (wrapLayout != null)
            {
                var itemsSource = newValue as IEnumerable;
                if (itemsSource != null)
                {
                    foreach (var currentView in wrapLayout.Children.ToList())
                    {
                        // A view with a null BindingContext is always removed, as a match on null
                        // and no match both yield null.
                        if (itemsSource.OfType<object>().FirstOrDefault(f => f == currentView?.BindingContext) == null && currentView != null)
                            wrapLayout.Children.Remove(currentView);
                    }

                    foreach (var item in itemsSource)
                    {
                        var contentView = wrapLayout.Children.FirstOrDefault(v => v.BindingContext == item);

                        if (contentView == null)
                        {
                            // Template content that is not a View is skipped, so that item gets no
                            // view.
                            var view = wrapLayout.ItemTemplate.CreateContent() as View;
                            if (view != null)
                            {
                                view.BindingContext = item;
                                // An ArgumentOutOfRangeException while adding is swallowed, and a
                                // layout pass is forced.
                                try
                                {
                                    wrapLayout.Children.Add(view);
                                }
                                catch (ArgumentOutOfRangeException)
                                {
                                    wrapLayout.ForceLayout();
                                }
                            }
                        }
                    }
                }
                else
                {
                    wrapLayout.Children.Clear();
                }
            }
        }

        /// <summary>
        /// Accepts every template; an override returning false makes the property refuse that
        /// value.
        /// </summary>
        protected virtual bool ValidateItemTemplate(DataTemplate template)
        {
            return true;
        }
    }
}
