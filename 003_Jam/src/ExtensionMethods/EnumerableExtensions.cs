using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Jam.ExtensionMethods
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs pAction for every item, in the order of the enumeration.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> pSource, Action<T> pAction)
        {
            foreach (var lItem in pSource)
                pAction(lItem);
        }

        /// <summary>
        /// Runs pAction for every item of a non-generic enumeration; each item is cast to T.
        /// </summary>
        public static void ForEach<T>(this IEnumerable pSource, Action<T> pAction)
        {
            // Each item is cast on the fly. A wrong-typed item throws InvalidCastException after
            // the earlier items already ran.
            foreach (T lItem in pSource)
                pAction(lItem);
        }

        /// <summary>
        /// True when the enumeration has no item.
        /// </summary>
        public static bool IsEmpty<T>(this IEnumerable<T> pSource)
        {
            // Any stops at the first item, so at most one item is enumerated. For a string, "" is
            // empty.
            return !pSource.Any();
        }

        /// <summary>
        /// Joins the items' texts with pSeparator.
        /// </summary>
        public static string ToString<T>(this IEnumerable<T> pSource, string pSeparator)
        {
            // string.Join writes null items as empty text.
            return string.Join(pSeparator, pSource);
        }

        /// <summary>
        /// Formats every item with pItemFormat (e.g. "{0}") and joins them with pSeparator; a null
        /// separator joins them with ", ".
        /// </summary>
        public static string ToString(this IEnumerable pSource, string pItemFormat, string pSeparator)
        {
            var lResult = new StringBuilder();
            foreach (var lItem in pSource)
            {
                // The separator goes only between items. An item that formats to empty text at the
                // start gets no separator after it.
                if (lResult.Length > 0)
                    lResult.Append(pSeparator ?? ", ");
                // Formatting uses the current culture, so numbers and dates differ by locale.
                lResult.AppendFormat(CultureInfo.CurrentCulture, pItemFormat, lItem);
            }
            return lResult.ToString();
        }
    }
}
