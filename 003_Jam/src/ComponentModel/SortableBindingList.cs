using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Jam.Collections;
using Jam.ExtensionMethods;
using Jam.IO;
using Jam.Reflection;

namespace Jam.ComponentModel
{
  /// <summary>
  /// A generic binding list which can be sorted.  Also, provides a mechanism to find objects quickly by passing a key to an internal
  /// dictionary
  /// </summary>
  /// <typeparam name="T">The type of item of which the dictionary is composed</typeparam>
  [Serializable]
  public class SortableBindingList<T> : BindingList<T>, IBindingListView
  {
    private string m_Filter;
    private string m_IndexedObjectProperty;
    private bool m_IsSorted;
    private string m_LastSearchKey;
    private ListSortDirection m_ListSortDirection;
    [NonSerialized]
    private PropertyDescriptor m_SortProperty;
    private string m_SavePath;
    [NonSerialized] private PropertyDescriptor m_SearchedProperty;
    private int m_SearchFromAndResultIndex = -1;
    private SortableBindingList<T> m_Unfiltered;
    private DateTime m_lastLoadDate = DateTime.Now;
    private readonly Dictionary<object, T> m_indexDictionary = new Dictionary<object, T>();

    public event EventHandler<EventArgs<T>> OnBeforeRemove;

    public event EventHandler<SortEventArgs> Sorted;

    public event EventHandler<SortEventArgs> Sorting;

    /// <summary>
    /// Creates an empty list without an index property.
    /// </summary>
    public SortableBindingList()
    {
    }

    /// <summary>
    /// Creates an empty list whose items are indexed by the given property.
    /// </summary>
    /// <param name="pIndexProperty">The name of the property to use as the dictionary key</param>
    public SortableBindingList(string pIndexProperty)
    {
      m_IndexedObjectProperty = pIndexProperty;
    }

    /// <summary>
    /// Property routine for replacing the unfiltered list with the filtered list.
    /// </summary>
    public string Filter
    {
      get
      {
        return m_Filter;
      }

      set
      {
        // A null value throws here because Trim is called before the empty check.
        if (!string.IsNullOrEmpty(value.Trim()))
        {
          if (!value.Contains("="))
            throw new InvalidArgumentException(value, "Invalid filter; no equal sign.");

          // Only the first two parts are used: "Name=a=b" filters Name on "a" and ignores "b". A
          // value of "=x" gives an empty property name, which ApplyFilter treats as no filter.
          var expressions = value.Trim().Split('=');

          // "Name=" clears the filter rather than matching everything.
          if (string.IsNullOrEmpty(expressions[1]))
          {
            m_Filter = string.Empty;
            RemoveFilter();
            return;
          }

          m_Filter = value;
          FilterProperty = expressions[0];
          FilterValue = expressions[1];
          ApplyFilter();
        }
        else
          RemoveFilter();
      }
    }
    /// <summary>
    /// Gets a reference to the internal Dictionary
    /// </summary>
    public Dictionary<object, T> IndexDictionary
    {
      get
      {
        return m_indexDictionary;
      }
    }

    /// <summary>
    /// The name of the property to use as the key to the index-based dictionary.
    /// </summary>
    public string IndexedObjectProperty
    {
      get
      {
        return m_IndexedObjectProperty;
      }
      set
      {
        m_IndexedObjectProperty = value;
      }
    }
    /// <summary>
    /// Indicates whether a file has been saved with changes since the last load.
    /// </summary>
    public bool IsModified
    {
      get
      {
        // A file written at or after the last load time counts as modified; SaveAsXML updates the
        // path but not the load time, so saving makes this true.
        return System.IO.File.Exists(m_SavePath) && System.IO.File.GetLastWriteTime(m_SavePath) >= m_lastLoadDate;
      }
    }

  /// <summary>
  /// Indicates when the list was last loaded with LoadFromXML().
  /// </summary>
  public DateTime LastLoadDate
    {
      get
      {
        return m_lastLoadDate;
      }

      set
      {
        m_lastLoadDate = value;
      }
    }

    /// <summary>
    /// The file path where the file was saved
    /// </summary>
    public virtual string SavePath
    {
      get
      {
        return m_SavePath;
      }

      set
      {
        m_SavePath = value;
      }
    }
    /// <summary>
    /// The next index to start the search from
    ///  to get the next object that meets the filter expression.  You can use this
    /// recursively by setting it to the result of the previous Find.
    /// </summary>
    /// <remarks>The setter insures that the value is not out of range.</remarks>
    public int SearchFromAndResultIndex
    {
      get
      {
        return m_SearchFromAndResultIndex;
      }

      set
      {
        // Values at or past Count fall back to -1, so the next Find starts at row 0; negative
        // values are stored unchanged.
        if (value >= Count)
          m_SearchFromAndResultIndex = -1;
        else
          m_SearchFromAndResultIndex = value;
      }
    }

    /// <summary>
    /// Always returns null; advanced sorting is not supported by this collection
    /// </summary>
    public ListSortDescriptionCollection SortDescriptions
    {
      get
      {
        return null;
      }
    }

    /// <summary>
    /// Always returns false; this method of sorting is not supported by this collection
    /// </summary>
    public bool SupportsAdvancedSorting
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Always returns true.
    /// </summary>
    public bool SupportsFiltering
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Indicates whether the list is currenlty sorted
    /// </summary>
    protected override bool IsSortedCore
    {
      get
      {
        return m_IsSorted;
      }
    }
    /// <summary>
    /// Gets the direction the list is sorted.
    /// </summary>
    protected override ListSortDirection SortDirectionCore
    {
      get
      {
        return m_ListSortDirection;
      }
    }
    /// <summary>
    /// Gets the PropertyDescriptor that is being used for sorting
    /// </summary>
    protected override PropertyDescriptor SortPropertyCore
    {
      get
      {
        return m_SortProperty;
      }
    }

    /// <summary>
    /// Always returns true - tells BindingList that it can search the list
    /// </summary>
    protected override bool SupportsSearchingCore
    {
      get
      {
        return true;
      }
    }
    /// <summary>
    /// Always returns true - tells BindingList that it can sort the list
    /// </summary>
    protected override bool SupportsSortingCore
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// The name of the property the current filter applies to.
    /// </summary>
    private string FilterProperty { get; set; }

    /// <summary>
    /// The text the current filter looks for.
    /// </summary>
    private string FilterValue { get; set; }

    /// <summary>
    /// Adds an item to the end of the list and to the index dictionary.
    /// </summary>
    /// <param name="item">The object to add</param>
    public new void Add(T item)
    {
      if (!string.IsNullOrEmpty(m_IndexedObjectProperty))
      {
        // Duplicate keys keep the first item indexed; later items are still added to the list but
        // cannot be found through the dictionary. A null key value throws from Dictionary.
        if (!IndexDictionary.ContainsKey(item.GetType().
          GetProperty(m_IndexedObjectProperty).GetValue(item, null)))
          IndexDictionary.Add(item.GetType().
            GetProperty(m_IndexedObjectProperty).GetValue(item, null), item);
      }

      // base.Add goes through InsertItem, which repeats the key check; the ContainsKey guard keeps
      // the second Add from throwing.
      base.Add(item);
    }

    /// <summary>
    /// Adds a pEnumeration to the end of the collection/Bindinglist
    /// </summary>
    /// <param name="pEnumeration">The IEnumerable object to add</param>
    public void Add(IEnumerable<T> pEnumeration)
    {
      pEnumeration.ForEach(Add);
    }

    /// <summary>
    /// Sorts the list according to the given list of sorts.
    /// </summary>
    /// <param name="sorts">A ListSortDescriptionCollection containing all of
    /// the sorts to do</param>
    public void ApplySort(ListSortDescriptionCollection sorts)
    {
      foreach (ListSortDescription sort in sorts)
      {
        ApplySortCore(sort.PropertyDescriptor,
          sort.SortDirection);
      }
    }
    /// <summary>
    /// Loads a list from an XML file.
    /// </summary>
    /// <param name="pFilename">The path and filename to load from</param>
    /// <remarks>You must have a default constructor on the object contained in the Items in order
    ///   to deserialize the object.</remarks>
    public void LoadFromXML(string pFilename)
    {
      // The override also drops any filter snapshot, so a load never restores stale rows later.
      ClearItems();
      if (System.IO.File.Exists(pFilename))
      {
        ((List<T>)Items).AddRange(ReflectionUtils.DeserializeFromXML<List<T>>(System.IO.File.ReadAllText(pFilename), new List<Type>
        {
          typeof(T),
          GetType()
        }));
        if (!string.IsNullOrEmpty(m_IndexedObjectProperty))
        {
          foreach (var item in Items)
          {
            var key = item.GetType().GetProperty(m_IndexedObjectProperty).GetValue(item, null);
            if (!IndexDictionary.ContainsKey(key))
              IndexDictionary.Add(key, item);
          }
        }
        // The path is kept only when the file exists; a missing file leaves an empty list and the
        // previous path.
        m_SavePath = pFilename;
      }
      // The load time is set after reading, so the file's own write time falls before it and
      // IsModified starts false.
      LastLoadDate = DateTime.Now;

      OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));

    }
    /// <summary>
    /// Removes the filter on the unfiltered list
    /// </summary>
    public void RemoveFilter()
    {
      // With no snapshot the list was never filtered, so there is nothing to restore.
      if (m_Unfiltered != null)
      {
        // An empty snapshot leaves the filtered contents in place.
        if (m_Unfiltered.Count > 0)
        {
          base.ClearItems();
          foreach (var obj in m_Unfiltered)
          {
            // Items.Add bypasses InsertItem, so restoring does not touch the index dictionary or
            // raise per-item events; one Reset follows instead.
            Items.Add(obj);
          }
          OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }
        // The snapshot is dropped only after restoring, so the next filter takes a fresh copy
        // that includes any edits made since.
        m_Unfiltered = null;
      }
    }

    /// <summary>
    /// Saves the list to the file using the BinaryFormatter.
    /// <see>MSDN BinaryFormatter help</see>
    /// </summary>
    /// <param name="pFilename">The path and filename of the file to save to</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Save(string pFilename)
    {
      BinaryFormatter formatter = new BinaryFormatter();
      using (System.IO.FileStream fs = new System.IO.FileStream(pFilename, System.IO.FileMode.Create))
      {
        // Only Items is written, not this list, so filter, sort and index state are not part of
        // the file.
        formatter.Serialize(fs, Items);
      }
    }

    /// <summary>
    /// Saves the list to the file as XML.
    /// </summary>
    /// <param name="pFilename">The path and filename of the file to save to</param>
    public void SaveAsXML(string pFilename)
    {
      this.SerializeAsXML(new List<Type>
      {
        typeof(T),
        GetType()
      }).SaveToTxtFile(pFilename, true, false);
      m_SavePath = pFilename;
    }

    /// <summary>
    /// The core property for doing the sorting.
    /// </summary>
    /// <param name="pProperty">The property to sort by</param>
    /// <param name="pDirection">Which direction to sort by</param>
    protected override void ApplySortCore(PropertyDescriptor pProperty, ListSortDirection pDirection)
    {
      var handler = Sorting;
      if (handler != null)
        handler(this, new SortEventArgs(pProperty, pDirection));
      // Items is a List<T> for a default-constructed BindingList; anything else cannot be sorted
      // in place and is marked unsorted.
      if (Items is List<T> items)
      {
        var list = items;
        if (list != null)
        {
          PropertyComparer<T> comparer = new PropertyComparer<T>(pProperty, pDirection);
          // Sorting reorders rows, so any stored search position is reset and the next Find starts
          // from the top.
          m_SearchFromAndResultIndex = -1;
          m_IsSorted = true;
          m_SortProperty = pProperty;
          m_ListSortDirection = pDirection;
          list.Sort(comparer);
        }
      }
      else
        m_IsSorted = false;

      var sorted = Sorted;
      if (sorted != null)
        sorted(this, new SortEventArgs(pProperty, pDirection));
      // Reset is raised even when no sort took place, so bound grids always redraw.
      OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
    }
    /// <summary>
    /// clears the items in the base collection and clears out the unfiltered list.
    /// </summary>
    protected override void ClearItems()
    {
      base.ClearItems();
      IndexDictionary.Clear();
      m_Unfiltered = null;
    }

    /// <summary>
    /// / Find an item in the list; based on a search string, PropertyDescriptor and a
    /// value to find (pKey).  Since there's no index implementation for this kind of thing
    /// the best we can do is do a linear search (not binary) and maintain the last found index so that
    /// searches to find pKey can find it one by one.
    /// </summary>
    /// <param name="pProperty">The PropertyDescriptor whose value to perform the search on</param>
    /// <param name="pKey">The object to look for.</param>
    /// <returns>The index of the found object, else -1 if not found.</returns>
    protected override int FindCore(PropertyDescriptor pProperty, object pKey)
    {
      // The search resumes one past the last hit, so repeated calls with the same key step through
      // matches; -1, another key or another property starts at row 0.
      var idx = Equals(pProperty, m_SearchedProperty) && pKey?.ToString() == m_LastSearchKey ? m_SearchFromAndResultIndex + 1 : 0;
      object value = null;
      while (idx < this.Count)
      {
        // A null descriptor compares whole items instead of a property value.
        var pv = pProperty;
        if (pv != null)
          value = pProperty.GetValue(this[idx]);
        else
          value = this[idx];

        if (value != null)
        {
          // String keys match as a case-insensitive substring, so "ab" finds "xABy"; other keys
          // need Equals.
          if (pKey is string)
          {
            if (value.ToString().Contains(pKey.ToString(),
              StringComparison.OrdinalIgnoreCase))
            {
              m_SearchedProperty = pProperty;
              m_SearchFromAndResultIndex = idx;
              m_LastSearchKey = pKey.ToString();
              return idx;
            }
          }
          else
          {
            if (value.Equals(pKey))
            {
              m_SearchedProperty = pProperty;
              m_LastSearchKey = pKey.ToString();
              m_SearchFromAndResultIndex = idx;
              return idx;
            }
          }
        }

        idx++;
      }

      // After a miss the next search starts at row 0.
      m_SearchFromAndResultIndex = -1;
      m_LastSearchKey = string.Empty;
      return -1;
    }
    /// <summary>
    /// Allows you to insert an item wherever you wish in the list, sorted or
    /// not
    /// </summary>
    /// <param name="index">The zero-based index location to insert the item at</param>
    /// <param name="item">The object to insert</param>
    protected override void InsertItem(int index, T item)
    {
      // The item is inserted before it is indexed, so a key lookup that throws leaves the item in
      // the list but not in the dictionary.
      base.InsertItem(index, item);
      if (m_Unfiltered != null)
        m_Unfiltered.Items.Add(item);

      if (!string.IsNullOrEmpty(m_IndexedObjectProperty))
      {
        if (!IndexDictionary.ContainsKey(item.GetType().
          GetProperty(m_IndexedObjectProperty).GetValue(item, null)))
          IndexDictionary.Add(item.GetType().
            GetProperty(m_IndexedObjectProperty).GetValue(item, null), item);
      }
    }
    /// <summary>
    /// Removes an item at the specified by index; if the list is sorted,
    /// after the remove is performed, the sort will remain in place.
    /// </summary>
    /// <param name="index">The item to remove</param>
    protected override void RemoveItem(int index)
    {
      // Subscribers see the item while it is still in the list at this index.
      var handler = OnBeforeRemove;
      if (handler != null)
        handler(this, new EventArgs<T>(this[index]));

      if (!string.IsNullOrEmpty(m_IndexedObjectProperty))
      {
        var delete = this[index];
        // Removing by key drops the entry even if it belonged to an earlier item with the same key
        // rather than this one.
        IndexDictionary.Remove(delete.GetType().
          GetProperty(m_IndexedObjectProperty).GetValue(delete, null));
      }

      if (m_Unfiltered != null)
        m_Unfiltered.Items.Remove(this[index]);
      base.RemoveItem(index);
    }

    /// <summary>
    /// removes the sort from the collection/list.
    /// </summary>
    protected override void RemoveSortCore()
    {
      // Only the flag is cleared; the current order of rows stays as it is.
      m_IsSorted = false;
    }
    /// <summary>
    /// A converter is used only if the property declares one that can produce strings; otherwise
    /// filtering falls back to ToString.
    /// </summary>
    private static TypeConverter GetTypeConverter(PropertyInfo pPropertyInfo)
    {
      var convAttr = pPropertyInfo.GetAttribute<TypeConverterAttribute>(true);
      TypeConverter conv = null;

      if (convAttr != null)
      {
        conv = ReflectionUtils.CreateInstanceOfType(Type.GetType(convAttr.
          ConverterTypeName)) as TypeConverter;
        // If the named converter type cannot be created as a TypeConverter, conv is null here and
        // this throws.
        if (!conv.CanConvertTo(typeof(string)))
          conv = null;
      }

      return conv;
    }

    /// <summary>
    /// Factored out code that refreshes/reloads the filtered list.
    /// </summary>
    private void ApplyFilter()
    {
      // The snapshot of the full list is taken before clearing, so refiltering always starts from
      // every item, not from the current filtered subset.
      var unfiltered = GetUnfilteredList();
      // base.ClearItems is used rather than ClearItems because the override would set m_Unfiltered
      // to null and drop the snapshot just taken.
      base.ClearItems();
      // With an empty property or value the list stays cleared with no Reset notification; the
      // snapshot is kept, so RemoveFilter can still restore it.
      if (string.IsNullOrEmpty(FilterProperty) || string.IsNullOrEmpty(FilterValue))
        return;

      PropertyInfo propertyInfo = GetFilteredPropertyInfo();
      var converter = GetTypeConverter(propertyInfo);

      // The loop reads the snapshot, which is filled before base.ClearItems, so clearing this list
      // does not empty the source being iterated.
      foreach (var item in GetUnfilteredList())
      {
        CopyFilteredItemsToOriginalItems(item, propertyInfo, converter);
      }

      OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
    }

    private void CopyFilteredItemsToOriginalItems(T filterItem, PropertyInfo propertyInfo, TypeConverter converter)
    {
      var value = propertyInfo.GetValue(filterItem, null);
      string valueString;
      // Null property values never match a filter.
      if (value != null)
      {
        if (converter != null)
          valueString = converter.ConvertToString(value);
        else
          valueString = value.ToString();
        if (valueString.Contains(FilterValue, StringComparison.OrdinalIgnoreCase))
        {
          Items.Add(filterItem);
        }
      }
    }

    private PropertyInfo GetFilteredPropertyInfo()
    {
      // The name match is case-sensitive; an unknown name throws instead of filtering to nothing.
      var propertyInfo = typeof(T).GetProperty(FilterProperty);
      if (propertyInfo == null)
        throw new InvalidArgumentException(FilterProperty);
      return propertyInfo;
    }

    private SortableBindingList<T> GetUnfilteredList()
    {
      if (m_Unfiltered == null)
      {
        try
        {
          // If Clone fails, a shallow copy is built by hand; it shares the same item objects and
          // adds them through Items, so it has no index.
          m_Unfiltered = this.Clone();
        }
        catch (Exception)
        {
          m_Unfiltered = new SortableBindingList<T>();
          foreach (var obj in this)
          {
            m_Unfiltered.Items.Add(obj);
          }
        }
      }

      return m_Unfiltered;
    }
  }
}
