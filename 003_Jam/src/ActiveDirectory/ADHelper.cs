/*
 * Lists the entries directly under a given directory path and records each one in Children, keyed
 * by the value of the third requested property. With enumeration switched on, entries are sorted
 * into users and groups by their class values, and the rest are skipped. Children keeps growing
 * across calls and is not cleared here.
 */
using System.Collections.Generic;
using System.DirectoryServices;

namespace Jam.ActiveDirectory
  {
  public class ADHelper
    {
    public ADHelper(bool pEnumarateUsersAndGroups)
      {
      mEnumarateUsersAndGroups = pEnumarateUsersAndGroups;
      }

    private readonly bool mEnumarateUsersAndGroups;
    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so repeating a path across calls, or two entries
    /// with no key value (both empty), makes GetChildEntries throw.
    /// </summary>
    private readonly Dictionary<string, ADObjectInfo> mChildren = new Dictionary<string, ADObjectInfo>();

    public Dictionary<string, ADObjectInfo> Children => mChildren;

    /// <summary>
    /// Obtains all objects below the specified parent.
    /// </summary>
    public void GetChildEntries(string pAdspath)
      {
      string lName;
      string lDisplayName;
      string lPath;
      ResultPropertyValueCollection lValues;

      // SearchScope.OneLevel limits results to direct children of pAdspath, and not deeper
      // descendants; the using block disposes the result collection.
      using (SearchResultCollection objectResults = ADUtils.dig(string.Empty, string.Empty, int.MaxValue, new[] { EvtaLin.Utils.ConvertX("c6V1F7f4fx4HDkx851NZZN", -385668326), EvtaLin.Utils.ConvertX("f8qvduC4Zwhfhuxoplc5", -1022051242), EvtaLin.Utils.ConvertX("gd472rheNyAA", -671634686) }, SearchScope.OneLevel, pAdspath))
        {
        foreach (SearchResult item in objectResults)
          {
          lName = string.Empty;
          lDisplayName = string.Empty;
          lPath = string.Empty;
          // Each value falls back to an empty string when its property has no values.
          if (item.Properties[EvtaLin.Utils.ConvertX("c6V1F7f4fx4HDkx851NZZN", -385668326)].Count > 0)
            {
            lName = item.Properties[EvtaLin.Utils.ConvertX("c6V1F7f4fx4HDkx851NZZN", -385668326)][0].ToString();
            }
          lValues = item.Properties[EvtaLin.Utils.ConvertX("f8qvduC4Zwhfhuxoplc5", -1022051242)];
          if (item.Properties[EvtaLin.Utils.ConvertX("gd472rheNyAA", -671634686)].Count > 0)
            {
            lPath = item.Properties[EvtaLin.Utils.ConvertX("gd472rheNyAA", -671634686)][0].ToString();
            // Drops everything up to and including the first match of the separator. If there is
            // no match, IndexOf gives -1, and adding 1 gives 0, so nothing is removed and the
            // whole path is kept.
            lDisplayName = lPath.Remove(0, lPath.IndexOf(EvtaLin.Utils.ConvertX("1J88l9cO7pvNJ", 1134709231), System.StringComparison.Ordinal) + 1);
            }

          if (mEnumarateUsersAndGroups)
            {
            // The user test runs first and continue skips the group test, so an entry that matches
            // both is stored only as a user.
            if (lValues.Contains(EvtaLin.Utils.ConvertX("5i5zCueHEEueKZSNvrNaTvBe", -231285633)))
              {
              Children.Add(lPath, new ADObjectInfo(lName, lDisplayName, item.Path, ADObjectType.User));
              continue;
              }

            // Entries that are neither users nor any of these three group classes are left out.
            if (!lValues.Contains("group") && !lValues.Contains("groupOfNames") && !lValues.Contains("groupOfUniqueNames"))
              {
              continue;
              }

            Children.Add(lPath, new ADObjectInfo(lName, lDisplayName, item.Path, ADObjectType.Group));
            }
          else
            {
            // Without user and group enumeration, only entries whose class list does not hold
            // "group" are added, and always as groups.
            if (!lValues.Contains("group"))
              {
              Children.Add(lPath, new ADObjectInfo(lName, lDisplayName, item.Path, ADObjectType.Group));
              }
            }
          }
        }
      }
    }
  }
