/*
 * Wraps a private Dictionary behind one ReaderWriterLockSlim. Members that only read entries take
 * the shared read lock, and members that change entries take the exclusive write lock; each member
 * that locks directly releases the lock in a finally block, so an exception from the inner
 * dictionary cannot leave it held. Generic enumeration instead hands the lock to a
 * ThreadSafeEnumerator, which keeps the read lock until it is disposed, while both non-generic
 * enumerators throw. XML serialization writes entries through that generic enumerator and reads
 * them back through Add. After Dispose the lock itself is disposed, so locking members then fail.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Threading;
using System.Xml.Serialization;
using Jam.ExtensionMethods;
using Jam.Reflection;

namespace Jam.Collections
{
	/// <summary>
	/// Do not use. It was a very stupid idea
	/// </summary>
	[Obsolete("Use ConcurrentDictionary or SerializableDictionary (10.06.15)")]
	public class ThreadSafeDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IDictionary, IXmlSerializable, IDisposable
	{
		/// <summary>
		/// With NoRecursion, a thread that already holds this lock (for example while enumerating)
		/// gets LockRecursionException if it calls another locking member such as Count or Add.
		/// </summary>
		private readonly ReaderWriterLockSlim cLock = new ReaderWriterLockSlim( LockRecursionPolicy.NoRecursion );
		/// <summary>
		/// Every constructor builds a new Dictionary here, so entries passed in are copied and
		/// later changes to the source dictionary are not seen.
		/// </summary>
		private readonly IDictionary<TKey, TValue> cDictionary;
		private bool m_Disposed;

		public ThreadSafeDictionary()
		{
			cDictionary = new Dictionary<TKey, TValue>();
		}

		public ThreadSafeDictionary( IDictionary<TKey, TValue> pDictionary )
		{
			cDictionary = new Dictionary<TKey, TValue>( pDictionary );
		}

		public ThreadSafeDictionary( IEqualityComparer<TKey> pComparer )
		{
			cDictionary = new Dictionary<TKey, TValue>( pComparer );
		}

		public ThreadSafeDictionary( int pCapacity )
		{
			cDictionary = new Dictionary<TKey, TValue>( pCapacity );
		}

		public ThreadSafeDictionary( IDictionary<TKey, TValue> pDictionary, IEqualityComparer<TKey> pComparer )
		{
			cDictionary = new Dictionary<TKey, TValue>( pDictionary, pComparer );
		}

		public ThreadSafeDictionary( int pCapacity, IEqualityComparer<TKey> pComparer )
		{
			cDictionary = new Dictionary<TKey, TValue>( pCapacity, pComparer );
		}

		public int Count
		{
			get
			{
				cLock.EnterReadLock();
				try
				{
					return cDictionary.Count;
				}
				finally
				{
					cLock.ExitReadLock();
				}
			}
		}

		public bool Disposed
		{
			get
			{
				return m_Disposed;
			}
		}

		public ICollection<TKey> Keys
		{
			get
			{
				cLock.EnterReadLock();
				try
				{
					return cDictionary.Keys;
				}
				finally
				{
					cLock.ExitReadLock();
				}
			}
		}

		public ICollection<TValue> Values
		{
			get
			{
				cLock.EnterReadLock();
				try
				{
					return cDictionary.Values;
				}
				finally
				{
					cLock.ExitReadLock();
				}
			}
		}

		/// <summary>
		/// IsFixedSize and both IsReadOnly properties read no entries, so they forward to the inner
		/// dictionary without taking the lock.
		/// </summary>
		bool IDictionary.IsFixedSize
		{
			get
			{
				return ( cDictionary as IDictionary ).IsFixedSize;
			}
		}

		bool IDictionary.IsReadOnly
		{
			get
			{
				return ( cDictionary as IDictionary ).IsReadOnly;
			}
		}

		bool ICollection.IsSynchronized
		{
			get
			{
				return true;
			}
		}

		ICollection IDictionary.Keys
		{
			get
			{
				cLock.EnterReadLock();
				try
				{
					return ( cDictionary as IDictionary ).Keys;
				}
				finally
				{
					cLock.ExitReadLock();
				}
			}
		}

		/// <summary>
		/// Returns the inner dictionary's SyncRoot, which is a different object from cLock, so a
		/// Monitor lock on it neither blocks nor waits for this class's readers and writers.
		/// </summary>
		object ICollection.SyncRoot
		{
			get
			{
				cLock.EnterReadLock();
				try
				{
					return ( cDictionary as ICollection ).SyncRoot;
				}
				finally
				{
					cLock.ExitReadLock();
				}
			}
		}

		ICollection IDictionary.Values
		{
			get
			{
				cLock.EnterReadLock();
				try
				{
					return ( cDictionary as IDictionary ).Values;
				}
				finally
				{
					cLock.ExitReadLock();
				}
			}
		}

		bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly
		{
			get
			{
				return cDictionary.IsReadOnly;
			}
		}

		public TValue this[TKey pKey]
		{
			get
			{
				cLock.EnterReadLock();
				try
				{
					// A missing key throws KeyNotFoundException from the inner dictionary; the
					// finally still releases the read lock.
					return cDictionary[pKey];
				}
				finally
				{
					cLock.ExitReadLock();
				}
			}
			set
			{
				cLock.EnterWriteLock();
				try
				{
					// Adds the key or overwrites its value, whereas Add throws when the key
					// already exists.
					cDictionary[pKey] = value;
				}
				finally
				{
					cLock.ExitWriteLock();
				}
			}
		}

		object IDictionary.this[object pKey]
		{
			get
			{
				cLock.EnterReadLock();
				try
				{
					// Through the non-generic interface, a missing key or a key of another type
					// yields null instead of an exception.
					return ( cDictionary as IDictionary )[pKey];
				}
				finally
				{
					cLock.ExitReadLock();
				}
			}
			set
			{
				cLock.EnterWriteLock();
				try
				{
					( cDictionary as IDictionary )[pKey] = value;
				}
				finally
				{
					cLock.ExitWriteLock();
				}
			}
		}

		/// <summary>
		/// A duplicate key throws ArgumentException from Dictionary.Add, and the write lock is
		/// still released by the finally.
		/// </summary>
		public void Add( TKey pKey, TValue pValue )
		{
			cLock.EnterWriteLock();
			try
			{
				cDictionary.Add( pKey, pValue );
			}
			finally
			{
				cLock.ExitWriteLock();
			}
		}

		public bool ContainsKey( TKey pKey )
		{
			cLock.EnterReadLock();
			try
			{
				return cDictionary.ContainsKey( pKey );
			}
			finally
			{
				cLock.ExitReadLock();
			}
		}

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		public bool Remove( TKey pKey )
		{
			cLock.EnterWriteLock();
			try
			{
				return cDictionary.Remove( pKey );
			}
			finally
			{
				cLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// The non-generic Remove ignores keys that are not TKey, and the caller gets no result
		/// saying whether anything was removed.
		/// </summary>
		public void Remove( object pKey )
		{
			cLock.EnterWriteLock();
			try
			{
				( cDictionary as IDictionary ).Remove( pKey );
			}
			finally
			{
				cLock.ExitWriteLock();
			}
		}

		public bool TryGetValue( TKey pKey, out TValue pValue )
		{
			cLock.EnterReadLock();
			try
			{
				return cDictionary.TryGetValue( pKey, out pValue );
			}
			finally
			{
				cLock.ExitReadLock();
			}
		}

		void IDictionary.Add( object pKey, object pValue )
		{
			cLock.EnterWriteLock();
			try
			{
				( cDictionary as IDictionary ).Add( pKey, pValue );
			}
			finally
			{
				cLock.ExitWriteLock();
			}
		}
		void IDictionary.Clear()
		{
			cLock.EnterWriteLock();
			try
			{
				( cDictionary as IDictionary ).Clear();
			}
			finally
			{
				cLock.ExitWriteLock();
			}
		}

		bool IDictionary.Contains( object pKey )
		{
			cLock.EnterReadLock();
			try
			{
				return ( cDictionary as IDictionary ).Contains( pKey );
			}
			finally
			{
				cLock.ExitReadLock();
			}
		}

		void ICollection.CopyTo( Array pArray, int pIndex )
		{
			cLock.EnterReadLock();
			try
			{
				( cDictionary as ICollection ).CopyTo( pArray, pIndex );
			}
			finally
			{
				cLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Non-generic enumeration is refused here and in IEnumerable.GetEnumerator; the generic
		/// GetEnumerator is the one that walks the pairs, under the read lock.
		/// </summary>
		IDictionaryEnumerator IDictionary.GetEnumerator()
		{
			throw new NotSupportedException( "Cannot enumerate a threadsafe dictionary. Instead, enumerate the keys or values collection" );
		}

		void ICollection<KeyValuePair<TKey,TValue>>.Add( KeyValuePair<TKey, TValue> pItem )
		{
			cLock.EnterWriteLock();
			try
			{
				( cDictionary as ICollection<KeyValuePair<TKey, TValue>> ).Add( pItem );
			}
			finally
			{
				cLock.ExitWriteLock();
			}
		}

		void ICollection<KeyValuePair<TKey, TValue>>.Clear()
		{
			cLock.EnterWriteLock();
			try
			{
				cDictionary.Clear();
			}
			finally
			{
				cLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Matches only when the key exists and its stored value equals the pair's value under the
		/// default comparer for TValue.
		/// </summary>
		bool ICollection<KeyValuePair<TKey, TValue>>.Contains( KeyValuePair<TKey, TValue> pItem )
		{
			cLock.EnterReadLock();
			try
			{
				return cDictionary.Contains( pItem );
			}
			finally
			{
				cLock.ExitReadLock();
			}
		}

		void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] pArray, int pArrayIndex )
		{
			cLock.EnterReadLock();
			try
			{
				cDictionary.CopyTo( pArray, pArrayIndex );
			}
			finally
			{
				cLock.ExitReadLock();
			}
		}

		IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
		{
			// Generic enumeration wraps the inner enumerator in a ThreadSafeEnumerator that holds
			// this dictionary's read lock until it is disposed.
			return new ThreadSafeEnumerator<KeyValuePair<TKey, TValue>>( cDictionary.GetEnumerator(), cLock );
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			throw new NotSupportedException( "Cannot enumerate a threadsafe dictionary. Instead, enumerate the keys or values collection" );
		}

		/// <summary>
		/// Removes the entry only when both key and value match, the same test Contains uses.
		/// </summary>
		bool ICollection<KeyValuePair<TKey, TValue>>.Remove( KeyValuePair<TKey, TValue> pItem )
		{
			cLock.EnterWriteLock();
			try
			{
				return ( cDictionary as ICollection<KeyValuePair<TKey, TValue>> ).Remove( pItem );
			}
			finally
			{
				cLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Null is the value IXmlSerializable expects from GetSchema.
		/// </summary>
		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		void IXmlSerializable.ReadXml( System.Xml.XmlReader pReader )
		{
			XmlSerializer lKeySerializer;
			XmlSerializer lValueSerializer;
			TKey lKey;
			TValue lValue;

			pReader.MoveToContent();
			// Returns without reading any entries when ReadStartElementEX reports false, leaving
			// the dictionary as it was.
			if( !pReader.ReadStartElementEX() )
				return;

			pReader.MoveToContent();
			// Each entry is an "element" wrapper holding the serialized key followed by the value,
			// the layout WriteXml produces. Entries are added to the existing content, and a key
			// that is already present makes Add throw, which stops reading.
			while( pReader.NodeType != System.Xml.XmlNodeType.EndElement )
			{
				pReader.ReadStartElement( "element" );

				lKeySerializer = ReflectionUtils.GetXmlSerializer( typeof( TKey ) );
				lValueSerializer = ReflectionUtils.GetXmlSerializer( typeof( TValue ) );

				lKey = (TKey)lKeySerializer.Deserialize( pReader );
				lValue = (TValue)lValueSerializer.Deserialize( pReader );

				// Add takes the write lock once per entry, which works because ReadXml itself
				// holds no lock.
				Add( lKey, lValue );

				pReader.ReadEndElement();
				pReader.MoveToContent();
			}

			// Consumes the end tag of the outer element, where the loop stopped.
			pReader.ReadEndElement();
		}

		void IXmlSerializable.WriteXml( System.Xml.XmlWriter pWriter )
		{
			XmlSerializer lKeySerializer;
			XmlSerializer lValueSerializer;
			TKey lKey;

			// No wrapper element is written here, because XmlSerializer writes the outer element
			// itself. The entries are enumerated under the dictionary's read lock, held until the
			// enumerator is disposed, so writers wait until the whole dictionary is written.
			using( IEnumerator<KeyValuePair<TKey, TValue>> lEnum = ( (IEnumerable<KeyValuePair<TKey, TValue>>)this ).GetEnumerator() )
			{
				// No locking member is called inside this loop, because the enumerator's read lock
				// is still held and NoRecursion would throw.
				while( lEnum.MoveNext() )
				{
					lKey = lEnum.Current.Key;
					pWriter.WriteStartElement( "element" );

					lKeySerializer = ReflectionUtils.GetXmlSerializer( typeof( TKey ) );
					lValueSerializer = ReflectionUtils.GetXmlSerializer( typeof( TValue ) );
					lKeySerializer.Serialize( pWriter, lKey );
					lValueSerializer.Serialize( pWriter, lEnum.Current.Value );
					pWriter.WriteEndElement();
				}
			}
		}

		/// <summary>
		/// A second call returns at once. IsReadLockHeld and IsWriteLockHeld report only locks held
		/// by the calling thread, so those are released before cLock.Dispose, which throws
		/// SynchronizationLockException while the lock is held.
		/// </summary>
		private void Dispose( bool pDisposing )
		{
			if( m_Disposed )
				return;
			if( pDisposing )
			{
				if( cLock.IsReadLockHeld )
					cLock.ExitReadLock();
				if( cLock.IsWriteLockHeld )
					cLock.ExitWriteLock();
				cLock.Dispose();
			}

			m_Disposed = true;
		}
	}
}
