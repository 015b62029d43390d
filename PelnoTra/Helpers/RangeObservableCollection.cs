/*
 * Extends ObservableCollection with bulk operations that change the inner Items list directly,
 * which raises no per-item events, and then raise the collection and property notifications
 * themselves afterwards. AddRange and RemoveItems report their whole batch in one change event.
 * MakeEqual reshapes the collection toward a target list in two passes, first removing absent
 * items and then inserting at positions that differ, with one event per contiguous run. Each
 * method starts with CheckReentrancy, so calling one from inside a CollectionChanged handler can
 * throw.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;

namespace PelnoTra.Helpers
{
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Adds the specified products as a range in an optimized way
        /// by firing only one changed event.
        /// </summary>
        public void AddRange(IEnumerable<T> enumerable, int? startIndex = null)
        {
            CheckReentrancy();

            // The index only labels the event; Items.Add always appends, so by default the
            // reported position is the count before adding.
            if (startIndex == null)
                startIndex = Count;

            foreach (var i in enumerable)
                Items.Add(i);

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<T>(enumerable), startIndex.Value));
            // Count and the indexer name "Item[]" are the property notifications
            // ObservableCollection raises for its own single-item changes, so bindings refresh the
            // same way.
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
        }

        /// <summary>
        /// Removes the specified products as a range in an optimized way
        /// by firing only one changed event.
        /// </summary>
        public void RemoveItems(IEnumerable<T> enumerable)
        {
            CheckReentrancy();

            // Remove drops only the first equal occurrence of each item, and items not present are
            // skipped without error.
            foreach (var i in enumerable)
                Items.Remove(i);

            // This Remove event carries no index, so listeners learn which items went but not
            // where they were.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new List<T>(enumerable)));
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
        }

        /// <summary>
        /// Example: current [A,B,C,D] and newItems [A,C,E] give Remove [B] at 1, Remove [D] at 2,
        /// then Add [E] at 2. The insert pass matches by position and never removes, so the result
        /// equals newItems only when kept items already appear in newItems' relative order.
        /// </summary>
        public void MakeEqual(List<T> newItems)
        {



            CheckReentrancy();

            //Remove Missing
            {
                // startIndex advances only past kept items; after RemoveAt the next item slides
                // into the same index and is tested there.
                int startIndex = 0;
                int? removeStart = null;
                var removedItems = new List<T>();
                // Each entry is one contiguous run of removed items with its start index. An index
                // counts positions after earlier runs were removed, which matches the order the
                // events are raised in.
                List<Tuple<List<T>, int>> toRemove = new List<Tuple<List<T>, int>>();

                while (startIndex < this.Items.Count())
                {
                    // Contains uses the default equality of T and scans newItems for every current
                    // item.
                    if (!newItems.Contains(this.Items[startIndex]))
                    {
                        if (removeStart == null)
                            removeStart = startIndex;
                        removedItems.Add(this.Items[startIndex]);
                        this.Items.RemoveAt(startIndex);
                    }
                    else
                    {
                        // A kept item closes the open run, so the next removal starts a new run
                        // and a new event.
                        if (removeStart != null)
                        {
                            toRemove.Add(new Tuple<List<T>, int>(removedItems, removeStart.Value));
                            removeStart = null;
                            removedItems = new List<T>();
                        }
                        startIndex++;
                    }
                }

                // A run reaching the end of the list is never closed inside the loop, so it is
                // flushed here.
                if (removeStart != null)
                {
                    toRemove.Add(new Tuple<List<T>, int>(removedItems, removeStart.Value));
                    removeStart = null;
                    removedItems = new List<T>();
                }

                // Events are raised only after all removals, one Remove per run followed by Count
                // and indexer notifications.
                foreach (var rangeToRemove in toRemove)
                {
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, rangeToRemove.Item1, rangeToRemove.Item2));
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
                }
            }

            //Insert New
            {
                int startIndex = 0;
                int? addStart = null;
                var addedItems = new List<T>();
                List<Tuple<List<T>, int>> toAdd = new List<Tuple<List<T>, int>>();

                while (startIndex < newItems.Count())
                {
                    // Past the end, or where the item differs, the new item is inserted here and
                    // the existing one shifts right to be compared at the next index.
                    if (startIndex >= this.Items.Count() || !this.Items[startIndex].Equals(newItems[startIndex]))
                    {
                        if (addStart == null)
                            addStart = startIndex;
                        addedItems.Add(newItems[startIndex]);
                        this.Items.Insert(startIndex, newItems[startIndex]);
                    }
                    else
                    {
                        if (addStart != null)
                        {
                            toAdd.Add(new Tuple<List<T>, int>(addedItems, addStart.Value));
                            addStart = null;
                            addedItems = new List<T>();
                        }
                    }
                    // The index advances in both branches, because an inserted item now sits at
                    // this position and already matches.
                    startIndex++;
                }

                if (addStart != null)
                {
                    toAdd.Add(new Tuple<List<T>, int>(addedItems, addStart.Value));
                    addStart = null;
                    addedItems = new List<T>();
                }

                // Add events go out in ascending start order, so each index is valid after the
                // earlier inserts.
                foreach (var rangeToAdd in toAdd)
                {
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, rangeToAdd.Item1, rangeToAdd.Item2));
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
                }

            }
        }
    }
}
