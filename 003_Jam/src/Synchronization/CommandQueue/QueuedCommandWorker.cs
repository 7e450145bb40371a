/*
 * Runs queued commands on one or more background threads, in a base class whose subclasses supply
 * the commands and four lifecycle hooks. Subclasses add commands through EnqueueCommand or
 * TryEnqueueCommand into one BlockingCollection that all worker threads share. Start calls
 * InitializeBeforeStart, creates a fresh cancellation source, and starts threads that each loop in
 * HandleCommands. Stop and StopAndFinish call CleanUpBeforeStop, cancel the shared token, then
 * join the threads and call CleanUpAfterStop, either on the caller's thread or on the thread pool.
 * A failing command is wrapped in CommandHandlingException, logged, raised through the event, and
 * may stop the whole worker.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Jam.Diagnostics;
using Jam.ExtensionMethods;
using Jam.Properties;
using Jam.Synchronization.CommandQueue.Commands;
using Jam.Synchronization.CommandQueue.ExceptionHandling;

namespace Jam.Synchronization.CommandQueue
{
	public abstract class QueuedCommandWorker : IQueuedCommandWorker
	{
		private readonly Collection<Thread> _myThreads = new Collection<Thread>();
		private readonly bool _myStopOnUnhandledException;
		private BlockingCollection<IQueuedCommand> _myCommandQueue;
		private bool _myDisposed;
		private bool _myFinishRemainingQueueEntries;
		private EventHandler<CommandWorkerExceptionOccured> _myCommandWorkerExceptionOccuredEventHandler;
		private CancellationTokenSource _myCancellationTokenSource;
		/// <summary>
		/// Defaults to one thread. It only takes effect when Start creates threads.
		/// </summary>
		private int _myNumberOfThreads = 1;
		private readonly string _myQueuedCommandWorkerId;
		private bool _myIsWorkerRunning;
		private Task _myStopTask;
		/// <summary>
		/// Subscribing and unsubscribing use a compare-and-swap loop, so concurrent callers never
		/// overwrite each other's change to the delegate list.
		/// </summary>
		public event EventHandler<CommandWorkerExceptionOccured> OnCommandWorkerExceptionOccured
		{
            add
			{
				var seenEventHandler = _myCommandWorkerExceptionOccuredEventHandler;

				EventHandler<CommandWorkerExceptionOccured> eventHandler;

				do
				{
					eventHandler = seenEventHandler;

					var newEventHandler = (EventHandler<CommandWorkerExceptionOccured>)Delegate.Combine(eventHandler, value);
					
					// CompareExchange returns the value it actually found. If another thread
					// changed the field after it was read, that value differs from eventHandler
					// and the combine is retried on it.
					seenEventHandler = Interlocked.CompareExchange(ref _myCommandWorkerExceptionOccuredEventHandler, newEventHandler, eventHandler);
				}
				while (seenEventHandler != eventHandler);
			}
			remove
			{
				var seenEventHandler = _myCommandWorkerExceptionOccuredEventHandler;

				EventHandler<CommandWorkerExceptionOccured> eventHandler;

				do
				{
					eventHandler = seenEventHandler;

					var newEventHandler = (EventHandler<CommandWorkerExceptionOccured>)Delegate.Remove(eventHandler, value);
					
					seenEventHandler = Interlocked.CompareExchange(ref _myCommandWorkerExceptionOccuredEventHandler, newEventHandler, eventHandler);
				}
				while (seenEventHandler != eventHandler);
			}
		}

		protected CancellationTokenSource CommandWorkerTaskCancellationTokenSource
		{
			get
			{
				return _myCancellationTokenSource;
			}
			private set
			{
				_myCancellationTokenSource = value;
			}
		}

		public string QueuedCommandWorkerId
		{
			get
			{
				return _myQueuedCommandWorkerId;
			}
		}

		protected int NumberOfThreads
		{
			get
			{
				return _myNumberOfThreads;
			}
			set
			{
				_myNumberOfThreads = value;
			}
		}

		public bool IsWorkerRunning
		{
			get
			{
				return _myIsWorkerRunning;
			}
			private set
			{
				_myIsWorkerRunning = value;
			}
		}

		/// <summary>
		/// A queue size of -1 means unbounded. Any other value becomes the bounded capacity, so
		/// with 100 at most 100 commands wait, Add blocks when the queue is full and TryAdd fails
		/// after its timeout. BlockingCollection rejects capacities below 1.
		/// </summary>
		protected QueuedCommandWorker(string pQueuedCommandWorkerId, bool pStopOnUnhandledException = true, int pQueueSize = -1)
		{
			_myQueuedCommandWorkerId		= pQueuedCommandWorkerId;
			_myStopOnUnhandledException = pStopOnUnhandledException;
			_myCommandQueue				= pQueueSize == -1 ? new BlockingCollection<IQueuedCommand>() : new BlockingCollection<IQueuedCommand>(pQueueSize);
		}

		#region Workflow handling

        /// <summary>
        /// Returns true when already running, without initializing again. Returns false, after
        /// logging an error, when InitializeBeforeStart refuses.
        /// </summary>
        public virtual bool Start()
		{
            if (IsWorkerRunning)
            {
                return true;
            }

			// A stop that did not wait finishes first, so its cleanup leaves the new threads alone.
			_myStopTask?.Wait();

			if (!InitializeBeforeStart())
			{
				SimpleWindowsEventLog.Write(string.Format(CultureInfo.CurrentCulture, Resources.QueuedCommandWorker_InitializeOnStartFailedShuttingDown, QueuedCommandWorkerId), EventLogEntryType.Error);

				return false;
			}

			// Set before the threads exist, so a thread that fails at once sees the worker as
			// running and can stop it.
			IsWorkerRunning = true;

			CreateThreadsAndStartCommandHandling();

			return true;
		}

		public void Stop(bool pWaitTillStopped = false)
		{
			Stop(false, pWaitTillStopped);
		}

		public void StopAndFinish(bool pWaitTillStopped = false)
		{
			Stop(true, pWaitTillStopped);
		}

		/// <summary>
		/// The finish flag is stored before the token is cancelled, so every thread that wakes from
		/// cancellation reads the requested mode. A failing CleanUpBeforeStop is only logged and
		/// does not prevent the cancellation.
		/// </summary>
		private void Stop(bool pFinishRemainingQueueEntries, bool pWaitTillStopped)
		{
			_myFinishRemainingQueueEntries = pFinishRemainingQueueEntries;

			try
			{
                CleanUpBeforeStop(pWaitTillStopped);
			}
			catch (Exception e)
			{
				SimpleWindowsEventLog.Write(string.Format(CultureInfo.CurrentCulture, Resources.QueuedCommandWorker_CleanUpWhileStoppingFailed, QueuedCommandWorkerId, e), EventLogEntryType.Warning);
			}
			if (_myThreads != null)
			{
				if (CommandWorkerTaskCancellationTokenSource != null)
				{
					CommandWorkerTaskCancellationTokenSource.Cancel();
				}
			}

			if (pWaitTillStopped)
			{
				StopAndLeanUp();
			}
			else
			{
				// Without waiting, the join and CleanUpAfterStop run on the thread pool. Stop then
				// returns while a command may still be executing; the next Start waits for it.
				_myStopTask = Task.Run(() => StopAndLeanUp());
			}

			// Cleared right away, even when the threads are still finishing on the thread pool.
			IsWorkerRunning = false;
		}

		/// <summary>
		/// CleanUpAfterStop always receives true here, even when the caller chose not to wait.
		/// Clearing the list afterwards makes the next Start count no surviving threads.
		/// </summary>
		private void StopAndLeanUp()
		{
			WaitForAllThreadsToTerminate();

			try
			{
				CleanUpAfterStop(true);
			}
			catch (Exception e)
			{
				SimpleWindowsEventLog.Write(string.Format(CultureInfo.CurrentCulture, Resources.QueuedCommandWorker_CleanUpWhileStoppingFailed, QueuedCommandWorkerId, e), EventLogEntryType.Warning);
			}

			if (_myThreads != null)
			{
				_myThreads.Clear();
			}
		}

		private void WaitForAllThreadsToTerminate()
		{
			try
			{
				if (_myThreads == null)
				{
					return;
				}
				foreach (var thread in _myThreads)
				{
					thread.Join();
				}
			}
			finally
			{
				// In a finally block, so the flag is reset even if a Join throws.
				IsWorkerRunning = false;
			}
		}

		/// <summary>
		/// Refuses only once cancellation has been requested. Before the first Start there is no
		/// token, so commands are accepted. On a full bounded queue, Add blocks with no timeout.
		/// </summary>
		protected bool EnqueueCommand(IQueuedCommand pCommandToEnqueue)
		{
			if (CommandWorkerTaskCancellationTokenSource != null)
			{
				if (CommandWorkerTaskCancellationTokenSource.IsCancellationRequested)
				{
					return false;
				}
			}
			_myCommandQueue.Add(pCommandToEnqueue);

			return true;
		}

		/// <summary>
		/// With a token, a cancellation during the wait of up to pTimeout milliseconds makes TryAdd
		/// throw OperationCanceledException instead of returning false.
		/// </summary>
		protected bool TryEnqueueCommand(IQueuedCommand pCommandToEnqueue, int pTimeout = 1000)
		{
			if (CommandWorkerTaskCancellationTokenSource == null)
			{
				return _myCommandQueue.TryAdd(pCommandToEnqueue, pTimeout);
			}
			if (CommandWorkerTaskCancellationTokenSource.IsCancellationRequested)
			{
				return false;
			}
			return _myCommandQueue.TryAdd(pCommandToEnqueue, pTimeout, CommandWorkerTaskCancellationTokenSource.Token);
		}

		protected static void HandleCommand(IQueuedCommand pNextCommandToHandle)
		{
			try
			{
				pNextCommandToHandle.Execute();
			}
			catch (Exception e)
			{
				// The command's own exception becomes the inner exception, and its name is kept so
				// handlers can tell which command failed.
				throw new CommandHandlingException(pNextCommandToHandle.CommandName, string.Format(CultureInfo.CurrentCulture, Resources.QueuedCommandWorker_ExceptionOccuredInHandleCommand, pNextCommandToHandle.CommandName), e);
			}
		}

		#endregion

        /// <summary>
        /// Counts threads from an earlier run that are still alive and creates only the difference.
        /// For example, with NumberOfThreads 3 and one thread still in WaitSleepJoin, two are
        /// created. Thread names restart at #0.
        /// </summary>
        private void CreateThreadsAndStartCommandHandling()
		{
			var threadsToCreate = NumberOfThreads;

			foreach (var runningThread in _myThreads)
			{
				if (runningThread != null && (runningThread.ThreadState == System.Threading.ThreadState.Running || runningThread.ThreadState == System.Threading.ThreadState.WaitSleepJoin))
				{
					threadsToCreate--;
				}
			}

			CommandWorkerTaskCancellationTokenSource = new CancellationTokenSource();

			for (var threadId = 0; threadId < threadsToCreate; ++threadId)
			{
				// Background threads do not keep the process alive when it exits.
				var workerThread = new Thread(HandleCommands)
					{
						Name = QueuedCommandWorkerId + "-Thread#" + threadId,
						IsBackground = true,
					};

				// ReSharper disable once PossibleNullReferenceException
				_myThreads.Add(workerThread);

				workerThread.Start();
			}
		}

		/// <summary>
		/// Each turn calls PreHandleCommand and then waits up to 10000 ms for a command. A timeout
		/// just starts the next turn, so the hook also runs about every ten seconds while idle. The
		/// token is read through the property on every turn.
		/// </summary>
		protected virtual void HandleCommands()
		{
			while (true)
			{
				PreHandleCommand();

				try
				{
					if (_myCommandQueue.TryTake(out IQueuedCommand lNextCommandToHandle, 10000, CommandWorkerTaskCancellationTokenSource.Token))
					{
						if (lNextCommandToHandle.IsDelayElapsed)
						{
							HandleCommand(lNextCommandToHandle);
						}
						else
						{
							// A command whose delay has not elapsed goes back to the tail, behind
							// the other commands. When only delayed commands are queued, the
							// threads keep taking and re-adding them.
							_myCommandQueue.Add(lNextCommandToHandle);
						}
					}
				}
				catch (OperationCanceledException)
				{
					// Without the finish flag, the commands still queued stay in the collection
					// for the next Start.
					if (_myFinishRemainingQueueEntries)
					{
						// Remaining commands run regardless of their delay, each taken out once, so no
						// two threads run the same command; the queue is then replaced with an
						// unbounded one.
						while (_myCommandQueue.TryTake(out IQueuedCommand remainingCommand))
						{
							HandleCommand(remainingCommand);
						}

						_myCommandQueue = new BlockingCollection<IQueuedCommand>();
					}

					break;
				}
				catch (Exception e)
				{
					// When stopping on errors, ReportException cancels the token, which ends the
					// other threads too; the first failing thread stops the worker as Stop does, so
					// Start can run it again.
					ReportException(e);

					// When the worker does not stop on errors, the thread logs the failure and
					// carries on with the next command.
					if (_myStopOnUnhandledException)
					{
						if (IsWorkerRunning)
						{
							// Stop without waiting hands the join to the thread pool. A waiting
							// stop here would make this worker thread join itself.
							Stop();
						}
						break;
					}
				}
			}
			//N.b. thread.Abort() would lead to safety issues
			//command current being executed might leave system in an invalid state
			//(file not saved, db connection not committed etc.)
		}

		/// <summary>
		/// The loop runs at most once, and each break is an early exit. The handler field is copied
		/// first, so an unsubscription racing with this call cannot null it between the check and
		/// the invocation.
		/// </summary>
		private void ReportException(Exception pException)
		{
			var exceptionToReport = pException;

			while (true)
			{
				if (exceptionToReport == null)
				{
					break;
				}

				SimpleWindowsEventLog.Write(string.Format(CultureInfo.CurrentCulture, Resources.QueuedCommandWorker_TaskFinishedWithException, QueuedCommandWorkerId, pException), EventLogEntryType.Error);

				if (_myStopOnUnhandledException)
				{
					if (CommandWorkerTaskCancellationTokenSource != null)
					{
						CommandWorkerTaskCancellationTokenSource.Cancel();
					}
				}

				var onCommandWorkerExceptionOccuredEventHandler = _myCommandWorkerExceptionOccuredEventHandler;

				if (onCommandWorkerExceptionOccuredEventHandler == null)
				{
					break;
				}

				onCommandWorkerExceptionOccuredEventHandler(this, new CommandWorkerExceptionOccured(pException, _myStopOnUnhandledException));

				break;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The token is cancelled and every thread joined before the queue and the token source are
		/// disposed, so no thread touches a disposed object. A second call does nothing.
		/// </summary>
		protected virtual void Dispose(bool pDisposeManaged)
		{
			if (_myDisposed)
			{
				return;
			}
			if (pDisposeManaged)
			{
				if (CommandWorkerTaskCancellationTokenSource != null)
				{
					CommandWorkerTaskCancellationTokenSource.Cancel();
				}

				_myThreads.ForEach(t => t.Join());

				if (_myCommandQueue != null)
				{
					_myCommandQueue.Dispose();
				}
				if (CommandWorkerTaskCancellationTokenSource != null)
				{
					CommandWorkerTaskCancellationTokenSource.Dispose();
				}
			}

			_myDisposed = true;
		}

        /// <summary>
        /// Returning false makes Start log an error and return false without creating threads.
        /// </summary>
        protected abstract bool InitializeBeforeStart();
        /// <summary>
        /// Called on each worker thread before every take, including after timeouts.
        /// </summary>
        protected abstract void PreHandleCommand();
        /// <summary>
        /// Called on the thread that calls Stop, before the token is cancelled.
        /// </summary>
        protected abstract void CleanUpBeforeStop(bool pWaitTillFinished);
        /// <summary>
        /// Called after all threads have been joined, possibly on a thread-pool thread.
        /// </summary>
        protected abstract void CleanUpAfterStop(bool pWaitTillFinished);

        #endregion
	}
}
