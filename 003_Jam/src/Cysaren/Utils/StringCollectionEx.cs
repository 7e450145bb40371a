/*
 * A string list that is filled by splitting text on separators, normalizing each entry as it is
 * added and keeping optional sorted or duplicate-free order. Constructors, AddRange and the Text
 * setter all feed entries through Add, which applies the emptiness, trim, lower-case, duplicate
 * and sort settings before storing. IndexOf and Contains search according to the Sorted flag and
 * StringComparisonType, while Insert and ReplaceInLines write entries without most of these rules.
 * ToString joins the entries back into one string, which Equals compares.
 */
using Jam.ExtensionMethods;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;

namespace Jam.Utils
{
  [Serializable]
  public class StringCollectionEx : StringCollection
  {
    private bool m_AllowDuplicates = true;
    /// <summary>
    /// Used by the Text setter and the constructors that take content; the default splits on the
    /// platform newline.
    /// </summary>
    private string[] m_Separators = new string[1]
    {
      Environment.NewLine
    };
    private StringComparison m_StringComparisonType = StringComparison.InvariantCultureIgnoreCase;
    private StringSplitOptions m_TextStringSplitOptions = StringSplitOptions.RemoveEmptyEntries;
    private bool m_TrimLines = true;
    private bool m_ConvertToLower;
    /// <summary>
    /// Tells Add to re-sort after every addition and IndexOf to use binary search, so it must only
    /// be true while the list is actually in order.
    /// </summary>
    private bool m_Sorted;
    private bool m_TrimPrecedingZero;

    public StringCollectionEx()
    {
    }

    public StringCollectionEx(string pContent)
      : this(pContent, new string[1] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
    {
    }

    public StringCollectionEx(string pContent, StringSplitOptions pStringSplitOptions)
      : this(pContent, new string[1] { Environment.NewLine }, pStringSplitOptions)
    {
    }

    public StringCollectionEx(string pContent, string[] pSeparator)
      : this(pContent, pSeparator, StringSplitOptions.RemoveEmptyEntries)
    {
    }

    /// <summary>
    /// pTrim and pTrimPrecedingZero are set before the split entries are added, so they apply to
    /// those entries and to later additions.
    /// </summary>
    public StringCollectionEx(string pContent, string[] pSeparator, bool pTrim, bool pTrimPrecedingZero)
    {
      this.TrimLines = pTrim;
      this.TrimPrecedingZero = pTrimPrecedingZero;
      if (string.IsNullOrEmpty(pContent))
        return;
      this.Separators = pSeparator;
      this.AddRange(pContent.Split(this.Separators, StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>
    /// When pContent is null or empty this returns before storing the options or separators, so the
    /// defaults stay in place for later Text assignments.
    /// </summary>
    public StringCollectionEx(string pContent, string[] pSeparator, StringSplitOptions pStringSplitOptions)
    {
      if (string.IsNullOrEmpty(pContent))
        return;
      this.TextStringSplitOptions = pStringSplitOptions;
      this.Separators = pSeparator;
      this.AddRange(pContent.Split(this.Separators, pStringSplitOptions));
    }

    /// <summary>
    /// Each item is cast to string, so a non-string item throws InvalidCastException; null items
    /// reach Add, which drops them under the default RemoveEmptyEntries option.
    /// </summary>
    public StringCollectionEx(IList pContent)
    {
      IEnumerator enumerator = pContent.GetEnumerator();
      try
      {
        while (enumerator.MoveNext())
        {
          string pValue = (string) enumerator.Current;
          this.Add(pValue);
        }
      }
      finally
      {
        if (enumerator is IDisposable disposable)
          disposable.Dispose();
      }
    }

    public StringCollectionEx(IEnumerable pContent)
    {
      IEnumerator enumerator = pContent.GetEnumerator();
      try
      {
        while (enumerator.MoveNext())
        {
          string pValue = (string) enumerator.Current;
          this.Add(pValue);
        }
      }
      finally
      {
        if (enumerator is IDisposable disposable)
          disposable.Dispose();
      }
    }

    public StringCollectionEx(string[] pContent) => this.AddRange(pContent);

    public bool AllowDuplicates
    {
      get => this.m_AllowDuplicates;
      set => this.m_AllowDuplicates = value;
    }

    public bool ConvertToLower
    {
      get => this.m_ConvertToLower;
      set => this.m_ConvertToLower = value;
    }

    /// <summary>
    /// True when entries are lower-cased on entry or the comparison type is any of the three
    /// IgnoreCase kinds; ContainsSubStringOf and the sorted IndexOf path read it.
    /// </summary>
    public bool IgnoreCase => this.ConvertToLower || this.StringComparisonType == StringComparison.CurrentCultureIgnoreCase || this.StringComparisonType == StringComparison.InvariantCultureIgnoreCase || this.StringComparisonType == StringComparison.OrdinalIgnoreCase;

    public string[] Separators
    {
      get => this.m_Separators;
      set => this.m_Separators = value;
    }

    public bool Sorted
    {
      get => this.m_Sorted;
      set
      {
        // Turning the flag on sorts at once; turning it off only clears the flag and leaves the
        // current order.
        if (value && !this.m_Sorted)
          this.Sort();
        this.m_Sorted = value;
      }
    }

    public StringComparison StringComparisonType
    {
      get => this.m_StringComparisonType;
      set => this.m_StringComparisonType = value;
    }

    public string Text
    {
      get => this.ToString();
      set
      {
        // The old entries are always cleared, even when the new value is null or empty, and each
        // split piece then goes through Add.
        this.Clear();
        if (string.IsNullOrEmpty(value))
          return;
        this.AddRange(value.Split(this.Separators, this.TextStringSplitOptions));
      }
    }

    public StringSplitOptions TextStringSplitOptions
    {
      get => this.m_TextStringSplitOptions;
      set => this.m_TextStringSplitOptions = value;
    }

    public bool TrimLines
    {
      get => this.m_TrimLines;
      set => this.m_TrimLines = value;
    }

    public bool TrimPrecedingZero
    {
      get => this.m_TrimPrecedingZero;
      set => this.m_TrimPrecedingZero = value;
    }

    /// <summary>
    /// Declared with no override, so it hides StringCollection.Add; calls made through a
    /// StringCollection reference skip these rules.
    /// </summary>
    public int Add(string value)
    {
      // An empty or null value is dropped unless split options are None, and with duplicates
      // disallowed the check runs on the value after trimming and lower-casing.
      if (this.TextStringSplitOptions != StringSplitOptions.None && string.IsNullOrEmpty(value))
        return -1;
      if (this.TrimLines)
        value = value.TrimEx(this.TrimPrecedingZero);
      if (this.ConvertToLower)
        value = value.ToLower(CultureInfo.CurrentCulture);
      if (!this.AllowDuplicates && this.Contains(value))
        return -1;
      // Returns the stored index when unsorted, -1 when the value was dropped, and -2 when sorted,
      // because the re-sort moves the new entry to a position the return value does not report.
      if (!this.Sorted)
        return base.Add(value);
      base.Add(value);
      this.Sort();
      return -2;
    }

    public void AddRange(string[] pValue)
    {
      for (int index = 0; index < pValue.Length; ++index)
        this.Add(pValue[index]);
    }

    public bool Contains(string pValue) => this.IndexOf(pValue) >= 0;

    public bool ContainsSubStringOf(string pValue)
    {
      // Tests whether an entry occurs inside pValue, not the other way round: with entry "err" and
      // IgnoreCase on, pValue "Error 5" lowers to "error 5", which contains "err", so the result
      // is true.
      foreach (string current in this)
      {
        if (this.IgnoreCase && pValue.ToLower(CultureInfo.CurrentCulture).Contains(current.ToLower(CultureInfo.CurrentCulture)) || pValue.Contains(current))
          return true;
      }
      return false;
    }

    public override bool Equals(object obj) => this.Equals(obj, this.StringComparisonType);

    /// <summary>
    /// Compares the two collections as newline-joined text under the given comparison, so a
    /// different type or null yields false.
    /// </summary>
    public bool Equals(object pObjToComp, StringComparison pCompValue) => pObjToComp != null && pObjToComp is StringCollectionEx && string.Compare(this.ToString(), pObjToComp.ToString(), pCompValue) == 0;

    public StringCollectionEx FindAll(string pPattern, StringCollectionExPatternType pPatternType)
    {
      StringCollectionEx output = new StringCollectionEx();
      foreach (string str in this)
      {
        switch (pPatternType)
        {
          case StringCollectionExPatternType.StartsWith:
            if (str.StartsWith(pPattern, this.StringComparisonType))
            {
              output.Add(str);
              break;
            }
            break;
          // This branch uses string.Contains, which matches case-sensitively whatever
          // StringComparisonType is set, unlike the StartsWith and EndsWith branches.
          case StringCollectionExPatternType.Contains:
            if (str.Contains(pPattern))
              output.Add(str);
            break;
          case StringCollectionExPatternType.EndsWith:
            if (str.EndsWith(pPattern, this.StringComparisonType))
              output.Add(str);
            break;
          default:
            throw new ArgumentException(typeof (StringCollectionExPatternType).Name + " is not defined");
        }
      }
      return output;
    }

    public override int GetHashCode() => base.GetHashCode();

    public int IndexOf(string pValue)
    {
      // When sorted, the search runs on a copied array and returns a negative number if the value
      // is absent. With IgnoreCase the lower-cased value is looked up with a case-insensitive comparer.
      if (this.Sorted)
        return this.IgnoreCase ? Array.BinarySearch<string>(this.ToArray(), pValue.ToLower(CultureInfo.CurrentCulture), StringComparer.CurrentCultureIgnoreCase) : Array.BinarySearch<string>(this.ToArray(), pValue);
      // Linear search honours StringComparisonType; with the default InvariantCultureIgnoreCase,
      // looking up "ABC" finds "abc" at its index.
      for (int index = 0; index < this.Count; ++index)
      {
        if (string.Equals(this[index], pValue, this.StringComparisonType))
          return index;
      }
      return -1;
    }

    /// <summary>
    /// Only the lower-case setting is applied; trimming, the duplicate check and re-sorting are
    /// skipped, so an insert can leave a Sorted list out of order.
    /// </summary>
    public void Insert(int pIndex, string pValue)
    {
      if (this.ConvertToLower)
        base.Insert(pIndex, pValue.ToLower(CultureInfo.CurrentCulture));
      else
        base.Insert(pIndex, pValue);
    }

    public void Remove(string pPattern, StringCollectionExPatternType pPatternType)
    {
      // Walks backwards so that RemoveAt only shifts entries already visited and no entry is
      // skipped.
      for (int index = this.Count - 1; index >= 0; --index)
      {
        switch (pPatternType)
        {
          case StringCollectionExPatternType.StartsWith:
            if (this[index].StartsWith(pPattern, this.StringComparisonType))
            {
              this.RemoveAt(index);
              continue;
            }
            continue;
          case StringCollectionExPatternType.Contains:
            if (this[index].Contains(pPattern))
            {
              this.RemoveAt(index);
              continue;
            }
            continue;
          case StringCollectionExPatternType.EndsWith:
            if (this[index].EndsWith(pPattern, this.StringComparisonType))
            {
              this.RemoveAt(index);
              continue;
            }
            continue;
          default:
            throw new ArgumentException(typeof (StringCollectionExPatternType).Name + " is not defined");
        }
      }
    }

    public void ReplaceInLines(string pOldValue, string pNewValue) => this.ReplaceInLines(pOldValue, pNewValue, false);

    public void ReplaceInLines(string pOldValue, string pNewValue, bool pTrimAllLines)
    {
      for (int index = 0; index < this.Count; ++index)
      {
        // Writes through the indexer, so replaced lines are not re-trimmed by TrimLines,
        // lower-cased, checked for duplicates or re-sorted.
        this[index] = this[index].Replace(pOldValue, pNewValue);
        if (pTrimAllLines)
          this[index] = this[index].Trim();
      }
    }

    public void Sort()
    {
      // ArrayList.Adapter wraps this list without copying and sorts it in place with the default
      // comparer.
      ArrayList.Adapter((IList) this).Sort();
      this.m_Sorted = true;
    }

    /// <summary>
    /// Returns a new string array holding the entries, so changes to it do not affect the
    /// collection.
    /// </summary>
    public string[] ToArray() => ArrayList.Adapter((IList) this).ToArray(typeof (string)) as string[];

    public override string ToString() => this.ToString(false);

    public string ToString(bool pTrim) => this.ToString(Environment.NewLine, pTrim);

    public string ToString(string pSeparator) => this.ToString(pSeparator, false);

    public string ToString(string pSeparator, bool pTrim)
    {
      StringBuilder stringBuilder = new StringBuilder();
      int num;
      // The loop stops one short of Count so the separator goes only between entries; afterwards
      // num points at the last entry, e.g. {"a","b","c"} with "," gives "a,b,c", and an empty list
      // gives "".
      for (num = 0; num < this.Count - 1; ++num)
      {
        stringBuilder.Append(pTrim ? this[num].TrimEx(this.TrimPrecedingZero) : this[num]);
        stringBuilder.Append(pSeparator);
      }
      if (this.Count > 0)
        stringBuilder.Append(pTrim ? this[num].TrimEx(this.TrimPrecedingZero) : this[num]);
      return stringBuilder.ToString();
    }
  }
}
