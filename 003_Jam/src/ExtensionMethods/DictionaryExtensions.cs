using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Jam.ExtensionMethods

{
    /// <summary>
    /// Class containing extension methods to the dictionary class. 
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Method for adding a collection of items to the dictionary. 
        /// </summary>
        /// <typeparam name="TKey">The key type of the dictionary.</typeparam>
        /// <typeparam name="TValue">Value type of the dictionary.</typeparam>
        /// <param name="pSource">The dictionary to add items too.</param>
        /// <param name="pCollection">The collection of items to add.</param>
        /// <param name="pKeySelector">Delegate used for getting the key of the value.</param>
        /// <exception cref="T:System.ArgumentException">if item is already present in dictionary</exception>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> pSource, IEnumerable<TValue> pCollection, Func<TValue, TKey> pKeySelector)
        {
            // Add throws on a key already in the dictionary, including a key repeated within
            // pCollection. Items added before that point stay; there is no rollback.
            foreach (var item in pCollection)
            {
                pSource.Add(pKeySelector(item), item);
            }
        }

        /// <summary>
        /// Method for generating a ReadOnlyCollection from a dictionary.
        /// </summary>
        /// <typeparam name="TKey">Key type of the dictionary.</typeparam>
        /// <typeparam name="TValue">Value type of the dictionary.</typeparam>
        /// <param name="pSource">Dictionary to make ReadOnly.</param>
        /// <returns>Dictionary wrapped in a ReadOnlyCollection.</returns>
        /// <exception cref="T:System.ArgumentNullException">If the dictionary pSource is null.</exception>
        public static IReadOnlyDictionary<TKey, TValue> AsReadOnly<TKey, TValue>(this IDictionary<TKey, TValue> pSource)
        {
            // The check runs before the cast so a null source gets ArgumentNullException rather
            // than being wrapped.
            if (pSource == null)
            {
                throw new ArgumentNullException("pSource");
            }

            // If the source is already a ReadOnlyDictionary, the same instance is returned.
            // Otherwise a wrapper is made, not a copy, so later changes to pSource show through
            // it.
            return pSource as ReadOnlyDictionary<TKey, TValue>
                   ?? new ReadOnlyDictionary<TKey, TValue>(pSource);
        }

        /// <summary>
        /// Method for adding or getting a value for a key.
        /// <para> If the key does not exist in the dictionary the value will be created and added. If it already exists, the value witch is mapped to the key is returned.</para>
        /// </summary>
        /// <typeparam name="TKey">The key type of the dictionary</typeparam>
        /// <typeparam name="TValue">The value type of the dictionary</typeparam>
        /// <param name="pSource">The dictionary to search and/or add to.</param>
        /// <param name="pKey">The key to search for in the dictionary</param>
        /// <param name="pFactory">A delegate for creating a value for the key if not present.</param>
        /// <returns>Born an existing value or the newly created value.</returns>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> pSource, TKey pKey, Func<TKey, TValue> pFactory)
        {
            TValue value;
            // The factory runs only when the key is missing. If it throws, the dictionary is left
            // unchanged.
            if (!pSource.TryGetValue(pKey, out value))
            {
                pSource[pKey] = value = pFactory(pKey);
            }

            return value;
        }

        /// <summary>
        /// Method for adding or updating a entry in the dictionary. If the key dosent exist it will be added. When it exists its value will be updated with the current addition.
        /// </summary>
        /// <typeparam name="TKey">The key type of the dictionary</typeparam>
        /// <typeparam name="TValue">The value type of the dictionary</typeparam>
        /// <param name="pSource">The dictionary to update or add to.</param>
        /// <param name="pKey">The key to search for in the dictionary.</param>
        /// <param name="pValue">The value to add or update the key with.</param>
        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> pSource, TKey pKey, TValue pValue)
        {
            // Either branch leaves pKey mapped to pValue, and an earlier value is overwritten.
            if (pSource.ContainsKey(pKey))
            {
                pSource[pKey] = pValue;
            }
            else
            {
                pSource.Add(pKey, pValue);
            }
        }

        /// <summary>
        /// Method for getting the value of a given key. If the key can't be found a supplied default value is returned.
        /// </summary>
        /// <typeparam name="TKey">The key type of the dictionary</typeparam>
        /// <typeparam name="TValue">The value type of the dictionary</typeparam>
        /// <param name="pSource">The dictionary to search in.</param>
        /// <param name="pKey">The key to search for.</param>
        /// <param name="pDefault">The result to be returned if the key was not found.</param>
        /// <returns>Born the searched for value if it was found in the dictionary otherwise the supplied default value is returned.</returns>
        /// <exception cref="T:System.ArgumentException">If the pSource dictionary implementation type is not handled by this method.</exception>
        public static TValue GetOrDefault<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pSource,
            TKey pKey, TValue pDefault = default(TValue))
        {
            // A type implementing both interfaces takes this branch. Other sequences, such as a
            // List of pairs, are not scanned and fall through to the throw below.
            if (pSource is IDictionary<TKey, TValue> dictionary)
            {
                return dictionary.TryGetValue(pKey, out TValue value) ? value : pDefault;
            }

            if (pSource is IReadOnlyDictionary<TKey, TValue> readOnlyDictionary)
            {
                return readOnlyDictionary.TryGetValue(pKey, out TValue value) ? value : pDefault;
            }

            // This also throws when pSource is null, since neither type test matches null.
            throw new ArgumentException("The pSource implementation type is not created to work with this method", "pSource");
        }

        /// <summary>
        /// Method for removing a range of keys from a given dictionary
        /// </summary>
        /// <typeparam name="TKey">The key type of the dictionary</typeparam>
        /// <typeparam name="TValue">The value type of the dictionary</typeparam>
        /// <param name="pSource">The dictionary to remove keys from.</param>
        /// <param name="pKeys">The keys to remove</param>
        public static void RemoveRange<TKey, TValue>(this IDictionary<TKey, TValue> pSource, IEnumerable<TKey> pKeys)
        {
            // Remove returns false for a key that is not present, so missing or repeated keys are
            // skipped without error.
            foreach (var key in pKeys)
            {
                pSource.Remove(key);
            }
        }

        /// <summary>
        /// Method for removing a range given a collection of values and the key selection delegate
        /// </summary>
        /// <typeparam name="TKey">The key type of the dictionary</typeparam>
        /// <typeparam name="TValue">The value type of the dictionary</typeparam>
        /// <param name="pSource">The dictionary to remove from.</param>
        /// <param name="pCollection">The collection of items that are to be removed.</param>
        /// <param name="pKeySelector">The delegate used to get the removal key.</param>
        public static void RemoveRange<TKey, TValue>(this IDictionary<TKey, TValue> pSource, IEnumerable<TValue> pCollection, Func<TValue, TKey> pKeySelector)
        {
            foreach (var item in pCollection)
            {
                // Items whose selected key is absent are ignored. The value stored under a key is
                // not compared with the item.
                pSource.Remove(pKeySelector(item));
            }
        }

        /// <summary>
        /// Method for generating a string from a Dictionary, using the ToString method on the key and value when generating the string.
        /// <para>As example : string = string.Format("{0}={1};{0}={1}" ToStringOf(Key), ToStringOf(Value),pDelimiter, pPairSeparator)</para>
        /// </summary>
        /// <typeparam name="TKey">The key type of the dictionary</typeparam>
        /// <typeparam name="TValue">The value type of the dictionary</typeparam>
        /// <param name="pDictionary">The dictionary to turn into a string.</param>
        /// <param name="pDelimiter">The string to use between key and value.</param>
        /// <param name="pPairDelimiter">The string to use between key-value pair and the next key-value pair.</param>
        /// <returns>Born a string representing the dictionary.</returns>
        /// <exception cref="T:System.ArgumentNullException">If any parameter is null.</exception>
        public static string ToString<TKey, TValue>(this IDictionary<TKey, TValue> pDictionary,
            string pDelimiter, string pPairDelimiter)
        {
            // Null keys or values become empty strings, so the ToString call never meets a null.
            return ToString(pDictionary, key => key == null ? string.Empty : key.ToString(),
                value => value == null ? string.Empty : value.ToString(), pDelimiter, pPairDelimiter);
        }

        /// <summary>
        /// Method for generating a string from a Dictionary. The individual keys and values are converted using the delegates.
        /// <para>As example : string = string.Format("{0}={1};{0}={1}" ToStringOf(Key), ToStringOf(Value),pDelimiter, pPairSeparator)</para>
        /// </summary>
        /// <typeparam name="TKey">The key type of the dictionary</typeparam>
        /// <typeparam name="TValue">The value type of the dictionary</typeparam>
        /// <param name="pDictionary">The dictionary to turn into a string.</param>
        /// <param name="pKeyConverter">Callback delegate to handle the keys conversion to string.</param>
        /// <param name="pValueConverter">Callback delegate to handle the values conversion to their string representations.</param>
        /// <param name="pDelimiter">The string to use between key and value.</param>
        /// <param name="pPairDelimiter">The string to use between key-value pair and the next key-value pair.</param>
        /// <returns>Born a string representing the dictionary.</returns>
        /// <exception cref="T:System.ArgumentNullException">If any parameter is null.</exception>
        public static string ToString<TKey, TValue>(this IDictionary<TKey, TValue> pDictionary,
            Converter<TKey, string> pKeyConverter, Converter<TValue, string> pValueConverter,
            string pDelimiter, string pPairDelimiter)
        {
            if (pDictionary == null)
            {
                throw new ArgumentNullException("pDictionary");
            }

            if (pKeyConverter == null)
            {
                throw new ArgumentNullException("pKeyConverter");
            }

            if (pValueConverter == null)
            {
                throw new ArgumentNullException("pValueConverter");
            }

            if (pDelimiter == null)
            {
                throw new ArgumentNullException("pDelimiter");
            }

            if (pPairDelimiter == null)
            {
                throw new ArgumentNullException("pPairDelimiter");
            }

            // This return is required. Aggregate without a seed throws InvalidOperationException
            // on an empty list.
            if (pDictionary.Count == 0)
            {
                return string.Empty;
            }

            List<string> list = new List<string>();
            // Pairs follow the order of Keys. Each value is read back through the indexer.
            // Example: {a:1, b:2} with "=" and ";" gives "a=1;b=2".
            pDictionary.Keys.ToList().ForEach(key => list.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, @"{0}{1}{2}",
                    pKeyConverter(key),
                    pDelimiter,
                    pValueConverter(pDictionary[key]))));

            // Delimiters go only between pairs, so there is none at the start or end of the
            // result.
            return list.Aggregate((s, s1) => string.Format(System.Globalization.CultureInfo.InvariantCulture, @"{0}{1}{2}", s, pPairDelimiter, s1));
        }
    }
}
