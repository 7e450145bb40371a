using System.Collections.Generic;
using System;

namespace Jam.ExtensionMethods
{
    public static class ListExtensions
    {
        /// <summary>
        /// Searches for an element that matches the conditions defined by the specified predicate, and returns the zero-based index of the first occurrence within the entire list.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pSource"></param>
        /// <param name="pPredicate">Represents the conditions of the elements to search for.</param>
        /// <returns></returns>
        public static int FindIndex<T>(this IList<T> pSource, Predicate<T> pPredicate)
        {
            for (int i = 0; i < pSource.Count; i++)
            {
                if (pPredicate(pSource[i]))
                {
                    return i;
                }
            }
 
            return -1;
        }

        /// <summary>
        /// Splits the list into sub lists of the specified size.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pCollection"></param>
        /// <param name="pLength">The number of sub lists containing the specified number of elements.</param>
        /// <returns></returns>
        public static List<List<T>> GetSplittedList<T>(this List<T> pCollection, int pLength)
        {
            if (pCollection.Count <= 0)
                return new List<List<T>>();

            if (pLength <= 0 || pLength >= pCollection.Count)
            {
                var list = new List<T>(pCollection);

                return new List<List<T>>
                {
                    list
                };
            }

            int i = 0;
            var rs = new List<List<T>>();
            while (i < pCollection.Count)
            {
                List<T> cs;
                // The last chunk takes whatever remains when fewer than pLength items are left.
                if (i + pLength > pCollection.Count)
                {
                    cs = pCollection.GetRange(i, (pCollection.Count - i));
                    i = pCollection.Count;
                }
                else
                {
                    cs = pCollection.GetRange(i, pLength);
                    i += pLength;
                }

                rs.Add(cs);
            }

            return rs;
        }

        /// <summary>
        /// Gets the value at the specified index if the index is valid, otherwise the pDefault value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pSource"></param>
        /// <param name="pIndex"></param>
        /// <param name="pDefault"></param>
        /// <returns></returns>
        public static T GetOrDefault<T>(this IList<T> pSource, int pIndex, T pDefault = default)
        {
            if (pSource.IsValidIndex(pIndex))
                return pSource[pIndex];

            return pDefault;
        }

        /// <summary>
        /// Gets a value indicating whether the index is valid.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pSource"></param>
        /// <param name="pIndex"></param>
        /// <returns></returns>
        public static bool IsValidIndex<T>(this IList<T> pSource, int pIndex)
        {
            return pIndex >= 0 && pIndex < pSource.Count;
        }

        /// <summary>
        /// pNewIndex counts positions after the item has been removed. For example, moving index 0
        /// to 2 in [a, b, c, d] gives [b, c, a, d].
        /// </summary>
        public static void Move<TElement>(this IList<TElement> pSource, int pOldIndex, int pNewIndex)
        {
            TElement item = pSource[pOldIndex];

            pSource.RemoveAt(pOldIndex);
            pSource.Insert(pNewIndex, item);
        }
    }                
}
