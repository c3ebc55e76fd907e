/*
 * Keeps an observable list in step with incoming data while raising as few change events as
 * possible. The bulk methods write to the inner Items list directly and then raise one Reset, so
 * bound views refresh once rather than once per item. SetEqualTo merges a new list into the
 * existing items: it adds what is missing, hands matched pairs to an optional updater, removes
 * what is gone, reorders to match the input and then restores the selection. Every bulk method
 * locks on the collection itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;

namespace LanvaTro.Common.Collections
{
    /// <summary>
    /// MvvmCollection that extends ObservableCollection.
    /// </summary>
    /// <typeparam name="T">Collection Type</typeparam>
    public class MvvmCollection<T> : ObservableCollection<T>
    {
        private T _selectedItem;

        public T SelectedItem
        {
            get => _selectedItem;
            // Raises PropertyChanged on every assignment, even when the value is unchanged;
            // SetEqualTo relies on this when it clears the selection and then sets it again.
            set
            {
                _selectedItem = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SelectedItem"));
            }
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public MvvmCollection()
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="collection"></param>
        public MvvmCollection(IEnumerable<T> collection) : base(collection)
        {           
        }

        /// <summary>
        /// Adds ragne of items to the collection
        /// </summary>
        /// <param name="items"></param>
        public virtual void AddRange(IEnumerable<T> items)
        {
            lock (this)
            {
                CheckReentrancy();

                foreach (var item in items)
                {
                    // Writes to the inner list directly, so no per-item Add events fire; listeners
                    // get one Reset after the loop, even when items is empty.
                    Items.Add(item);
                }
             
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                return;
            }
        }

        /// <summary>
        /// Makes bound views re-read the whole list without changing it, for example after items
        /// were edited in place.
        /// </summary>
        public virtual void RaiseNotify()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Replaces all the items in the collection
        /// </summary>
        /// <param name="items"></param>
        public virtual void ReplaceAll(IEnumerable<T> items)
        {
            // The lock is reentrant, so ClearItems can take it again from inside this block
            // without blocking.
            lock (this)
            {
                // ClearItems goes through the base clear path, which raises its own Reset, so a
                // ReplaceAll produces two Reset notifications: one for the empty list and one for
                // the filled list.
                ClearItems();
                CheckReentrancy();

                foreach (var item in items)
                {
                    Items.Add(item);
                }

                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                return;
            }
        }

        /// <summary>
        /// Sorts a copy, then reorders this same instance through SetEqualTo using Equals, so the
        /// selection survives when an equal item remains.
        /// </summary>
        public MvvmCollection<T> OrderBy<TKey>(Func<T, TKey> keySelector)
        {
            var items = this.ToList().OrderBy(keySelector);
            return this.SetEqualTo(items, (x, y) => x.Equals(y));
        }

        public MvvmCollection<T> SetEqualTo(IEnumerable<T> inItems, Func<T, T, bool> equality, Action<UpdateObjects<T>> updater = null)
        {
            

            // Null or empty input empties the collection; if the collection was already empty, the
            // input is just appended and the selection is left untouched.
            if (inItems.IsNull() || !inItems.Any())
            {
                Clear();
                return this;
            }

            if (!Items.Any())
            {
                AddRange(inItems);
                return this;
            }

            // Captured before the rebuild so the selection can be pointed at an equal item
            // afterward.
            var curSel = SelectedItem;

            lock (this)
            {
                CheckReentrancy();

                var earlierItems = new List<T>();
                foreach (var item in inItems)
                {
                    // An item is added while the collection holds no more items equal to it than the incoming list has before it
                    var equalEarlier = earlierItems.Count(x => equality(x, item));
                    earlierItems.Add(item);
                    // Example: the collection holds [a] and the input is [a, a]. For the first a,
                    // equalEarlier is 0 and one a is held, so the updater runs. For the second a,
                    // equalEarlier is 1 and one a is held, so 1 <= 1 and a second a is added.
                    if (Items.Count(x => equality(x, item)) <= equalEarlier)
                    {
                        // Add goes through the ObservableCollection insert path, so each new item
                        // raises its own Add event, unlike the direct Items writes that follow.
                        Add(item);
                        continue;
                    }

                    // The item is already present: the updater receives the first existing match
                    // and the incoming item, and the existing object stays in the list.
                    updater?.Invoke(new UpdateObjects<T>(Items.Where(x => equality(x, item)).FirstOrDefault(), item));
                }

                // Removes every existing item with no equal in the input; ToList takes a snapshot
                // first, so the removals don't change the sequence being walked.
                Items.Where(x => !inItems.Any(ri => equality(ri, x))).ToList().ForEach(x =>
                {
                    Items.Remove(x);
                });

                var sortItem = inItems.ToList();
                // Moves items so that position i matches input i. Example: the collection is [b,
                // a] and the input is [a, b]. At index 0, b is moved to the end, giving [a, b]; a
                // is then found at 0 and reinserted there. At index 1, b already matches.
                for (int index = 0; index < sortItem.Count; index++)
                {
                    var newItem = sortItem[index];
                    var curItem = Items[index];

                    if (equality(newItem, curItem))
                        continue;

                    Items.RemoveAt(index);
                    Items.Add(curItem);

                    // Searches only from index onward, because the earlier slots already hold
                    // their final items.
                    int indexOf = Items.ToList().FindIndex(index, x => equality(x, newItem));

                    var objectMove = Items[indexOf];
                    Items.RemoveAt(indexOf);
                    Items.Insert(index, objectMove);
                }
                // some list resorting goes here, don't touch, it works, both so far are required to handle sorting logic.
            }

            // One Reset covers the removals and moves, which were made on Items without events.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

            // The selection is cleared and then restored to the first equal item, but only when
            // the previous selection passes IsNotNullOrEmpty.
            SelectedItem = default(T);
            if (curSel.IsNotNullOrEmpty())
            {
                SelectedItem = this.FirstOrDefault(x => equality(x, curSel));
            }

            return this;
        }

        protected override void ClearItems()
        {           
            // Takes the same lock as the bulk methods, so a clear that also locks waits for any
            // bulk update in progress.
            lock (this)
            {
                base.ClearItems();
            }
        }
    }

    /// <summary>
    /// The pair passed to SetEqualTo's updater: CurrentValue is the item already in the collection,
    /// and TargetValue is the matching incoming item.
    /// </summary>
    public class UpdateObjects<T>
    {
        public UpdateObjects(T currentValue, T newValue)
        {
            CurrentValue = currentValue;
            TargetValue = newValue;
        }

        public T CurrentValue { get; private set; }
        public T TargetValue { get; private set; }

    }

}
