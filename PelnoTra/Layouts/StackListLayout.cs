/*
 * Keeps a StackLayout's children in step with a bound item collection, creating one view per item
 * from ItemTemplate with the item as its BindingContext. Setting ItemsSource runs UpdateLayout
 * once. For an observable source, it also subscribes a handler that reruns UpdateLayout on each
 * collection change. The handler is kept in a field so it can be detached when the source is
 * replaced. Views are matched to items by reference: views whose item is gone are removed, and
 * views for new items are appended.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace PelnoTra.Layouts
{
    public class StackListLayout : StackLayout
    {
        /// <summary>
        /// Changes go to OnItemsSourceChanged, which treats the value as a non-generic IEnumerable.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<object>), typeof(StackListLayout), null, BindingMode.TwoWay, null, OnItemsSourceChanged);

        /// <summary>
        /// The template passes through ValidateItemTemplate before it is stored; a false result
        /// rejects the value.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(StackListLayout), null, BindingMode.TwoWay, (b, v) => ((StackListLayout)b).ValidateItemTemplate((DataTemplate)v));

        /// <summary>
        /// Handler attached to the current observable source, kept so it can be removed when the
        /// source changes.
        /// </summary>
        NotifyCollectionChangedEventHandler itemsSourceCollectionChanged;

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
        /// Diffs the children against itemsSource in two passes. First it removes views whose
        /// BindingContext is not the same object as any item, then it creates a view for each item
        /// that has none. New views go at the end of Children, so they do not take the item's
        /// position in the source.
        /// </summary>
        static void UpdateLayout(StackListLayout stackListLayout, IEnumerable itemsSource)
        {
            if (itemsSource == null)
            {
                stackListLayout.Children.Clear();
                return;
            }

            foreach (var currentView in stackListLayout.Children.ToList())
            {
                // Matching is by reference; a view whose BindingContext is null is always removed,
                // because a match on null and no match both yield null.
                if (itemsSource.OfType<object>().FirstOrDefault(f => f == currentView.BindingContext) == null)
                    stackListLayout.Children.Remove(currentView);
            }

            foreach (var item in itemsSource)
            {
                var contentView = stackListLayout.Children.FirstOrDefault(v => v.BindingContext == item);

                if (contentView == null)
                {
                    // Template content that is not a View is skipped, leaving that item without a
                    // view.
                    var view = stackListLayout.ItemTemplate.CreateContent() as View;
                    if (view != null)
                    {
                        view.BindingContext = item;
                        // An ArgumentOutOfRangeException from the add is swallowed, and a layout
                        // pass is forced instead.
                        try
                        {
                            stackListLayout.Children.Add(view);
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            stackListLayout.ForceLayout();
                        }
                    }
                }
            }
        }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var stackListLayout = bindable as StackListLayout;
            if (stackListLayout != null)
            {
                // A null source clears the views.
                var itemsSource = newValue as IEnumerable;
                UpdateLayout(stackListLayout, itemsSource);
                // Any change to an observable source resyncs the whole list, with the sender as
                // the current contents. The source that was replaced is no longer listened to.
                var oldObservable = oldValue as INotifyCollectionChanged;
                if (oldObservable != null)
                {
                    oldObservable.CollectionChanged -= stackListLayout.itemsSourceCollectionChanged;
                }
                var observable = newValue as INotifyCollectionChanged;
                if (observable != null)
                {
                    observable.CollectionChanged += stackListLayout.itemsSourceCollectionChanged = (sender, e) =>
                    {
                        var newItems = sender as IEnumerable;

                        if (newItems != null)
                        {
                            UpdateLayout(stackListLayout, newItems);
                        }
                    };
                }
            }
        }

        /// <summary>
        /// Validation hook for ItemTemplate; it accepts every template here, and subclasses can
        /// override it.
        /// </summary>
        protected virtual bool ValidateItemTemplate(DataTemplate template)
        {
            return true;
        }
    }
}
