/*
 * Wraps a private Dictionary and raises CollectionChanged after changes made through it: Add for a
 * new entry, Replace when the indexer stores a different value under an existing key, Remove for a
 * removed key and Reset for Clear. Reads, lookups, copying and enumeration pass straight to the
 * inner dictionary and raise nothing. Each change raises at most one event, and only after the
 * inner dictionary has been updated, so handlers see the new state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Jam.ExtensionMethods;

namespace Jam.Observables
{
  public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged
  {
    #region Private Variables
    private readonly IDictionary<TKey, TValue> itsContainer = new Dictionary<TKey, TValue>();
    #endregion

    #region Public Events
    public event NotifyCollectionChangedEventHandler CollectionChanged;
    #endregion

    #region Public Constructors
    public ObservableDictionary()
    {
    }
    #endregion

    #region Public Functions
    public TValue this[TKey pKey]
    {
      get
      {
        return itsContainer[pKey];
      }
      set
      {
        // A new key is added as through Add, with an Add event.
        if (!itsContainer.TryGetValue(pKey, out var lOldItem))
        {
          Add(pKey, value);
          return;
        }

        // Storing a value equal to the current one, by static object.Equals, changes nothing and
        // raises no event; setting 5 over 5 returns here.
        if (Equals(value, lOldItem))
          return;

        itsContainer[pKey] = value;
        // The Replace event carries the new pair as the new item and the previous pair as the old
        // item, both under the same key.
        OnCollectionChanged(NotifyCollectionChangedAction.Replace, new KeyValuePair<TKey, TValue>(pKey, value), new KeyValuePair<TKey, TValue>(pKey, lOldItem));
      }
    }

    public int Count
    {
      get { return itsContainer.Count; }
    }

    public ICollection<TKey> Keys
    {
      get { return itsContainer.Keys; }
    }

    public bool IsReadOnly
    {
      get { return itsContainer.IsReadOnly; }
    }

    public ICollection<TValue> Values
    {
      get { return itsContainer.Values; }
    }

    public void Add(TKey pKey, TValue pValue)
    {
      Add(new KeyValuePair<TKey, TValue>(pKey, pValue));
    }

    public void Add(KeyValuePair<TKey, TValue> pItem)
    {
      // Adding a key already present throws from the inner dictionary before the event line, so no
      // Add event is raised.
      itsContainer.Add(pItem);
      OnCollectionChanged(NotifyCollectionChangedAction.Add, pItem);
    }

    public void Clear()
    {
      // An already empty dictionary returns early, so clearing it raises no Reset event.
      if (itsContainer.IsEmpty())
        return;

      itsContainer.Clear();
      // Reset carries no items, so handlers must reread the dictionary to learn its state.
      OnCollectionChanged(NotifyCollectionChangedAction.Reset);
    }

    public bool ContainsKey(TKey pKey)
    {
      return itsContainer.ContainsKey(pKey);
    }
    
    public bool Contains(KeyValuePair<TKey, TValue> pItem)
    {
      return itsContainer.Contains(pItem);
    }

    public void CopyTo(KeyValuePair<TKey, TValue>[] pArray, int pArrayIndex)
    {
      itsContainer.CopyTo(pArray, pArrayIndex);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
      return itsContainer.GetEnumerator();
    }

    public bool Remove(TKey pKey)
    {
      // The value is read before removal so the Remove event can report it; if the key is absent
      // lItem stays default, but no event fires because Remove returns false.
      itsContainer.TryGetValue(pKey, out var lItem);

      var lResult = itsContainer.Remove(pKey);
      if (lResult) OnCollectionChanged(NotifyCollectionChangedAction.Remove, new KeyValuePair<TKey, TValue>(pKey, lItem));
      return lResult;
    }

    public bool Remove(KeyValuePair<TKey, TValue> pItem)
    {
      // Removal goes by key alone; the value in pItem is not compared, so a pair with a different
      // value still removes the entry under that key.
      return Remove(pItem.Key);
    }

    public bool TryGetValue(TKey pKey, out TValue pValue)
    {
      return itsContainer.TryGetValue(pKey, out pValue);
    }
    #endregion

    #region Private Functions
    private void OnCollectionChanged(NotifyCollectionChangedAction pAction)
    {
      // Copying the event to a local means a handler unsubscribing between the null check and the
      // call cannot leave a null delegate to invoke.
      var lHandler = CollectionChanged;
      if (lHandler == null)
        return;
      
      lHandler(this, new NotifyCollectionChangedEventArgs(pAction));
    }
    
    private void OnCollectionChanged(NotifyCollectionChangedAction pAction, KeyValuePair<TKey, TValue> pItem)
    {
      var lHandler = CollectionChanged;
      if (lHandler == null)
        return;
      
      lHandler(this, new NotifyCollectionChangedEventArgs(pAction, pItem));
    }
    
    private void OnCollectionChanged(NotifyCollectionChangedAction pAction, KeyValuePair<TKey, TValue> pItem, KeyValuePair<TKey, TValue> pOldItem)
    {
      var lHandler = CollectionChanged;
      if (lHandler == null)
        return;
      
      lHandler(this, new NotifyCollectionChangedEventArgs(pAction, pItem, pOldItem));
    }
    #endregion
  }
}
