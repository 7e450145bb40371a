/*
 * Extends ObservableCollection with bulk add, remove and replace operations. Each one edits the
 * inner Items list directly and then raises a single batch of Count, indexer and
 * collection-changed notifications rather than one per item. Adding reports an Add carrying the
 * new items, while removing and replacing report a Reset.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Jam.Utils
{
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public ObservableCollectionEx()
        {
        }

        [SuppressMessage("Microsoft.Portability", "CA1903:UseOnlyApiFromTargetedFramework", MessageId = "System.Collections.ObjectModel.ObservableCollection`1<!0>.#.ctor(System.Collections.Generic.IEnumerable`1<!0>)")]
        public ObservableCollectionEx(IEnumerable<T> pCollection)
            : base(pCollection)
        {
        }

        public void AddRange(IEnumerable<T> pCollection)
        {
            var mChanged = false;
            foreach (var mItem in pCollection)
            {
                // Writing to Items skips the per-item insert path, so no event fires inside the
                // loop.
                Items.Add(mItem);
                mChanged = true;
            }
            // An empty input raises nothing.
            if (mChanged)
            {
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, pCollection.ToList()));
            }
        }

        public void RemoveRange(IEnumerable<T> pCollection)
        {
            var mRemoved = false;
            foreach (var mItem in pCollection)
            {
                // Remove takes only the first equal element, so an item listed twice removes two
                // occurrences; absent items are skipped.
                if (Items.Remove(mItem))
                    mRemoved = true;
            }
            if (mRemoved)
            {
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                // Reset makes listeners re-read everything instead of needing the removed items
                // and their positions.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public void Replace(T item)
        {
            // Afterwards the collection holds just this one item.
            ReplaceRange(new T[] { item });
        }

        public void ReplaceRange(IEnumerable<T> pCollection)
        {
            Items.Clear();
            foreach (var mItem in pCollection)
            {
                Items.Add(mItem);
            }
            // Unlike the other two methods, these notifications fire even when the collection and
            // the input were both empty.
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
