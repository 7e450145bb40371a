using System.Collections.Concurrent;

namespace Jam.Collections
{
	/// <summary>
	/// A concurrent queue that keeps at most MaxSize items: Enqueue drops the oldest items beyond it.
	/// </summary>
	public class FixedSizeConcurrentQueue<T> : ConcurrentQueue<T>
	{
		private readonly object _syncObject = new object();

		public int MaxSize { get; }

		public FixedSizeConcurrentQueue(int pMaxSize)
		{
			MaxSize = pMaxSize;
		}

		/// <summary>
		/// The base Enqueue is hidden, not overridden, so adding through a ConcurrentQueue&lt;T&gt;
		/// reference does no trimming.
		/// </summary>
		public new void Enqueue(T pItem)
		{
			base.Enqueue(pItem);
			// Trimming is serialised, but the add before it is not, so Count can briefly exceed
			// MaxSize. For example, with MaxSize 3, the fourth item drops the oldest.
			lock (_syncObject)
			{
				while (Count > MaxSize && TryDequeue(out _))
				{
				}
			}
		}
	}
}
