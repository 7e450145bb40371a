using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Jam.Collections
{
	/// <summary>
	/// Do not use. It was a very stupid idea
	/// </summary>
	[Obsolete("Use ConcurrentDictionary (10.06.15)")]
	public class ThreadSafeEnumerator<T> : IEnumerator<T>
	{
		private readonly ReaderWriterLockSlim cLock;
		private readonly IEnumerator<T> cEnumerator;
		private bool m_Disposed;

		/// <summary>
		/// Takes a read lock on the collection's lock, which stays held until Dispose, so writers
		/// wait until the enumeration ends. The lock is tied to the thread, so Dispose must run on
		/// the thread that created the enumerator to release it.
		/// </summary>
		public ThreadSafeEnumerator( IEnumerator<T> pEnumerator, ReaderWriterLockSlim pLock )
		{
			cEnumerator = pEnumerator;
			cLock = pLock;
			cLock.EnterReadLock();
		}

		~ThreadSafeEnumerator()
		{
			// The finalizer passes false so the lock is not touched from the finalizer thread.
			Dispose( false );
		}

		public T Current
		{
			get
			{
				return cEnumerator.Current;
			}
		}

		public bool Disposed
		{
			get
			{
				return m_Disposed;
			}
		}

		object IEnumerator.Current
		{
			get
			{
				return ( cEnumerator as IEnumerator ).Current;
			}
		}

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );

			if( cLock.IsReadLockHeld )
				cLock.ExitReadLock();
		}

		public bool MoveNext()
		{
			return cEnumerator.MoveNext();
		}

		public void Reset()
		{
			cEnumerator.Reset();
		}

		private void Dispose( bool pDisposing )
		{
			if( m_Disposed )
				return;
			if( pDisposing )
			{
				if( cLock.IsReadLockHeld )
					cLock.ExitReadLock();
				// The lock belongs to the collection, which disposes it.
			}

			m_Disposed = true;
		}
	}
}
