/*
 * Raises ItemChanged whenever a property of a contained item changes, passing on the item and its
 * original arguments. OnCollectionChanged subscribes added items and unsubscribes removed ones
 * (both for Replace) before the base raises the event. Move and Reset leave subscriptions
 * unchanged, which is why ClearItems unsubscribes every item before emptying.
 */
namespace Jam.Observables
{
	using System;
	using System.Collections;
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
	using System.ComponentModel;

	public class ItemsChangeObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
	{
		public event EventHandler<ItemChangedEventArgs> ItemChanged;

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs pEventArgs)
		{
			if (pEventArgs.Action == NotifyCollectionChangedAction.Add)
			{
				AddItems(pEventArgs.NewItems);
			}
			else if (pEventArgs.Action == NotifyCollectionChangedAction.Remove)
			{
				RemoveItems(pEventArgs.OldItems);
			}
			else if (pEventArgs.Action == NotifyCollectionChangedAction.Replace)
			{
				RemoveItems(pEventArgs.OldItems);
				AddItems(pEventArgs.NewItems);
			}

			base.OnCollectionChanged(pEventArgs);
		}

		protected override void ClearItems()
		{
			// Must run before base.ClearItems, because afterwards the items are gone and the Reset
			// event lists none.
			RemoveItems(this);
			base.ClearItems();
		}

		private void AddItems(IEnumerable pItemsToAdd)
		{
			foreach (INotifyPropertyChanged item in pItemsToAdd)
			{
				// Null items are skipped, since a collection of reference-type T may hold them.
				if (item != null)
					item.PropertyChanged += OnItemPropertyChanged;
			}
		}

		private void RemoveItems(IEnumerable pItemsToRemove)
		{
			foreach (INotifyPropertyChanged item in pItemsToRemove)
			{
				if (item != null)
					item.PropertyChanged -= OnItemPropertyChanged;
			}
		}

		private void OnItemPropertyChanged(object pSender, PropertyChangedEventArgs pPropChangedArgs)
		{
			OnItemChanged(new ItemChangedEventArgs(pSender, pPropChangedArgs));
		}

		private void OnItemChanged(ItemChangedEventArgs pEventArgs)
		{
			// With no subscribers the change is dropped.
			if (ItemChanged == null)
				return;
			ItemChanged(this, pEventArgs);
		}
	}
}
