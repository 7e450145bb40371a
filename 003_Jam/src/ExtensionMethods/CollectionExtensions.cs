/*
 * Adds bulk add and remove operations and predicate-based removal to any ICollection. AddRange,
 * Remove and RemoveAll throw ArgumentNullException for null arguments. Each operation works
 * through the collection's own Add and Remove methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jam.ExtensionMethods
{
  public static class CollectionExtensions
  {
    public static void AddRange<T>( this ICollection<T> pSource, IEnumerable<T> pCollection )
    {
      if ( pSource == null )
      {
        throw new ArgumentNullException( nameof( pSource ) );
      }

      if ( pCollection == null )
      {
        throw new ArgumentNullException( nameof( pCollection ) );
      }

      using ( IEnumerator<T> enumerator = pCollection.GetEnumerator() )
      {
        while ( enumerator.MoveNext() )
        {
          T item = enumerator.Current;
          pSource.Add( item );
        }
      }
    }

    /// <summary>
    /// Removes only the first item that matches the predicate. Returns false when nothing matches,
    /// otherwise the result of the collection's Remove call.
    /// </summary>
    public static bool Remove<T>( this ICollection<T> pCollection, Predicate<T> pPredicate )
    {
      if ( pCollection == null )
      {
        throw new ArgumentNullException( nameof( pCollection ) );
      }

      if ( pPredicate == null )
      {
        throw new ArgumentNullException( nameof( pPredicate ) );
      }

      using ( IEnumerator<T> enumerator = pCollection.GetEnumerator() )
      {
        while ( enumerator.MoveNext() )
        {
          T item = enumerator.Current;

          if ( pPredicate( item ) )
          {
            // Returning immediately means the enumerator is not advanced after the collection has
            // been changed.
            return pCollection.Remove( item );
          }
        }
      }

      return false;
    }

    public static bool RemoveAll<T>( this ICollection<T> pCollection, Predicate<T> pPredicate )
    {
      if ( pCollection == null )
      {
        throw new ArgumentNullException( nameof( pCollection ) );
      }

      if ( pPredicate == null )
      {
        throw new ArgumentNullException( nameof( pPredicate ) );
      }

      // Matches are copied into a list first, because removing items while enumerating the
      // collection itself would invalidate the enumerator.
      var objectsToRemove = pCollection.Where( t => pPredicate( t ) ).ToList();
      if ( objectsToRemove.Any() == false )
      {
        return false;
      }

      var lReturnValue = true;
      foreach ( var objectToRemove in objectsToRemove )
      {
        // The returned value is overwritten on each pass, so only the last Remove call decides the
        // result.
        lReturnValue = pCollection.Remove( objectToRemove );
      }

      return lReturnValue;
    }

    /// <summary>
    /// Each item is removed once per occurrence in pCollection. Items that are absent from pSource
    /// are passed over silently.
    /// </summary>
    public static void RemoveRange<T>( this ICollection<T> pSource, IEnumerable<T> pCollection )
    {
      using ( IEnumerator<T> enumerator = pCollection.GetEnumerator() )
      {
        while ( enumerator.MoveNext() )
        {
          T item = enumerator.Current;
          pSource.Remove( item );
        }
      }
    }
  }
}
