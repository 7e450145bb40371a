using System;
using Jam.Synchronization.CommandQueue.ExceptionHandling;

namespace Jam.Synchronization.CommandQueue
{
	/// <summary>
	/// A worker that runs queued commands on its own background threads.
	/// </summary>
	public interface IQueuedCommandWorker : IDisposable
	{
		#region public members

		string QueuedCommandWorkerId { get; }

		bool IsWorkerRunning { get; }

		event EventHandler<CommandWorkerExceptionOccured> OnCommandWorkerExceptionOccured;

		#endregion

		#region public methods

		bool Start();

		/// <summary>
		/// Stops the worker; commands still queued are dropped.
		/// </summary>
		void Stop(bool pWaitTillStopped = false);

		/// <summary>
		/// Stops the worker after the commands still queued have run.
		/// </summary>
		void StopAndFinish(bool pWaitTillStopped = false);

		#endregion
	}
}
