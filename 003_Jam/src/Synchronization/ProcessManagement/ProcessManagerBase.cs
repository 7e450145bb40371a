#region Using Directives

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

using Jam.Diagnostics;
using Jam.ExtensionMethods;

using JetBrains.Annotations;

using Jam.Synchronization.CommandQueue;
using Jam.Synchronization.CommandQueue.Commands;
using Jam.Synchronization.ProcessManagement.ManagedProcesses;

using Res = Jam.Properties.Resources;



#endregion



namespace Jam.Synchronization.ProcessManagement
{

	/// <summary>
	/// An abstract class, which is used to manage one or more processes. The managed processes are spawned and terminated inside a thread, according to the settings specified in the constructor of this class.
	/// </summary>
	/// <typeparam name="TProcess">Defines the type of the managed process</typeparam>
	public abstract partial class ProcessManagerBase<TProcess> : QueuedCommandWorker
		where TProcess : class, IManagedProcess
	{

		#region Fields

		/// <summary>
		/// Keyed by each process's internal ID; a concurrent dictionary lets public members read
		/// and enqueue from other threads while the command thread adds and removes entries.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, TProcess> mCurrentManagedProcesses = new ConcurrentDictionary<Guid, TProcess>();

		private          bool                                 mIsDisposed;

		private readonly ProcessManagerStartupConfig          mProcessManagerStartupConfig;
		private          ProcessManagerConfiguration          mProcessManagerConfiguration;

		private          Int32                                mNumberOfProcessesRequestedToSpawn;

		#endregion



		#region Abstract methods

		/// <summary>
		/// This function has to be overridden in derived classes to construct a process object/instance which is to be spawned.<br />
		/// The configuration of the returned process objects/instances has to be done also in derived classes.
		/// </summary>
		/// <returns>Returns a process object/instance which is to be spawned.</returns>
		protected abstract TProcess CreateProcess();

		#endregion



		#region Construction and destruction

		/// <summary>
		/// Constructor, which takes various parameters to configure process management.
		/// </summary>
		/// <param name="pProcessManagerStartupConfiguration">The startup configuration of the process manager.</param>
		/// <param name="pProcessManagerConfiguration">The configuration of the process manager.</param>
		protected ProcessManagerBase(ProcessManagerStartupConfig pProcessManagerStartupConfiguration, ProcessManagerConfiguration pProcessManagerConfiguration)
			: base(pProcessManagerStartupConfiguration.ProcessManagerId, pProcessManagerStartupConfiguration.StopOnUnhandledException, -1)
		{

			mProcessManagerStartupConfig = pProcessManagerStartupConfiguration;
			// Set through the property so that Reconfigure and construction share the same path;
			// the configuration may be replaced later, while the startup configuration stays
			// fixed.
			Config = pProcessManagerConfiguration;

		}

		#endregion



		#region Public properties

		/// <summary>
		/// Currently managed processes.
		/// </summary>
		[PublicAPI]
		protected ConcurrentDictionary<Guid, TProcess> CurrentManagedProcesses
		{
			get { return mCurrentManagedProcesses; }
		}

		/// <summary>
		/// Number of currently managed process objects/instances in the internal buffer.
		/// </summary>
		[PublicAPI]
		public Int32 NumberOfManagedProcesses
		{
			// Count on a ConcurrentDictionary takes all its internal locks, so this is a
			// consistent total but includes exited processes not yet removed.
			get { return CurrentManagedProcesses.IsNull() ? 0 : CurrentManagedProcesses.Count; }
		}

		/// <summary>
		/// Number of process objects/instances on which spawning were requested but spawning hasn't been finished yet.
		/// </summary>
		[PublicAPI]
		public Int32 NumberOfProcessesRequestedToSpawn
		{
			// This counter is read and changed without synchronization; it stays consistent only
			// while enqueueing and handling happen on threads that do not overlap.
			get { return mNumberOfProcessesRequestedToSpawn; }
			protected set { mNumberOfProcessesRequestedToSpawn = value; }
		}

		/// <summary>
		/// Number of process objects/instances which are currently running inside the internal buffer.
		/// </summary>
		[PublicAPI]
		public Int32 NumberOfSpawnedProcesses
		{
			// Counts only processes in the Spawned state whose process has not exited; killed or
			// exited entries still in the dictionary are excluded.
			get { return CurrentManagedProcesses.IsNull() ? 0 : CurrentManagedProcesses.Count(item => (item.Value.State == ManagedProcessStates.Spawned) && !item.Value.HasProcessExited); }
		}

		/// <summary>
		/// Process manager startup configuration.
		/// </summary>
		[PublicAPI]
		protected ProcessManagerStartupConfig StartupConfig
		{
			get { return mProcessManagerStartupConfig; }
		}

		/// <summary>
		/// Process management configuration.
		/// </summary>
		[PublicAPI]
		protected ProcessManagerConfiguration Config
		{

			get { return mProcessManagerConfiguration; }

			private set { mProcessManagerConfiguration = value; }

		}

		#endregion

		
		
		#region Public and protected methods

		/// <summary>
		/// Reconfigures the current process manager.
		/// </summary>
		[PublicAPI]
		protected void Reconfigure(ProcessManagerConfiguration pProcessManagerConfiguration)
		{
			// The new configuration takes effect at the next PreHandleCommand, since the limits
			// are read there on each pass.
			Config = pProcessManagerConfiguration;
		}

		/// <summary>
		/// Retrieves managed process with the specified ID from the internal process buffer. (Used in derived class command handlers.)
		/// </summary>
		/// <param name="pInternalProcessId">Internal process ID of a process object/instance which is to be retrieved.</param>
		/// <param name="pCommandName">Name of the command which is currently handled.</param>
		/// <returns>The work item object/instance with the specified ID, or null if such process object/instance is not any more in the internal buffer.</returns>
		[PublicAPI]
		protected TProcess RetrieveProcessWithIdForCommandHandling(Guid pInternalProcessId, String pCommandName)
		{

			TProcess lWorkItem;
			if (!CurrentManagedProcesses.TryGetValue(pInternalProcessId, out lWorkItem))
			{

				// A missing ID is logged as a warning and returns null, so command handlers must
				// check for null before using the process.
				SimpleWindowsEventLog.Write(String.Format(CultureInfo.CurrentCulture, Res.ProcessManagerBase__NoProcessForCommandHandlingFound, QueuedCommandWorkerId, pCommandName, pInternalProcessId), EventLogEntryType.Warning, true);
				return null;

			}

			return lWorkItem;

		}

		#endregion



		#region Protected overridden methods

		/// <summary>
		/// This method is called directly at the beginning of thread handling. (This method is overridden.)
		/// </summary>
		/// <returns>Returns true on successful initialization, and returns false to stop thread execution immediately without running the message loop.</returns>
		protected override bool InitializeBeforeStart()
		{
			// Returning false here would stop the thread before the message loop runs.
			return true;
		}

		/// <summary>
		/// This method is called by thread handling just before a new command object/instance is retrieved to be executed and handled. (This method is overridden.)<br />
		/// In this method recycling of process objects/instances and filling the internal buffer with new process objects/instances are being handled.
		/// </summary>
		protected override void PreHandleCommand()
		{

			// If configured so, we always have to have at least one process object/instance running.

			if (Config.KeepAtLeastOneProcessRunning && (CurrentManagedProcesses.Count == 0) && (NumberOfProcessesRequestedToSpawn == 0))
				EnqueueSpawnNewProcessCommand();

			// We have to cleanup the exited ones to make room for the new processes objects/instances which are to be spawned.

			RemoveExitedProcesses();

			// If settings specify a memory limit, processes are recycled after exceeding it, watching for this is performed here.

			if (Config.ProcessRecycleMemoryLimitInMb > 0)
				WatchProcessesMemoryAndRecycleIfNeeded();

			// If settings specify a maximum lifespan, processes are recycled after this time elapsed, watching for this is performed here.

			if (Config.ProcessRecycleMaxLifeSpan.Ticks > 0)
				WatchProcessesLifeSpanAndRecycleIfNeeded();

		}



		/// <summary>
		/// This method is called after the handling of inner loop is finished, but before thread is going to exit. (This method is overridden.)
		/// </summary>
		/// <param name="pWaitTillFinished">Specified whether the method has to return before or after all objects/instances are finished. This is <see langword="false"/>, if stopping is being requested because of unhandled exception.</param>
		protected override void CleanUpBeforeStop(Boolean pWaitTillFinished)
		{
			// Killing is enqueued rather than run directly, so it runs on the command thread only
			// if the queue is still processed after this point; a full queue makes the enqueue
			// return false and the result is not checked.
			EnqueueKillAllProcessesCommand();
		}

		/// <summary>
		/// This method is called after the handling of inner loop is finished, and after thread is exited. (This method is overridden.)
		/// </summary>
		/// <param name="pWaitTillFinished">Specified whether the method has to return before or after all objects/instances are finished. This is <see langword="false"/>, if stopping is being requested because of unhandled exception.</param>
		protected override void CleanUpAfterStop(Boolean pWaitTillFinished)
		{
			return;
		}

		#endregion



		#region Protected virtual methods

		/// <summary>
		/// This function is called from PreHandleCommand function, and it watches the memory consumption of processes objects/instances and recycles them if they use more than the specified amount of memory.
		/// </summary>
		protected virtual void WatchProcessesMemoryAndRecycleIfNeeded()
		{

			// Watch all process objects/instances which have memory limit exceeded.

			foreach (KeyValuePair<Guid, TProcess> lRecord in from lRecord in CurrentManagedProcesses where lRecord.Value.IsMemoryLimitExceeded select lRecord)
			{

				// Skip process objects/instances which are already killed or not running any more.

				if ((lRecord.Value.State == ManagedProcessStates.Killed) || !lRecord.Value.IsCurrentlyRunning)
					continue;

				// Create new process object/instance and enqueue spawn command.

				EnqueueSpawnNewProcessCommand();

				// Kill the received process object/instance.

				HandleKillProcessCommand(lRecord.Value.InternalId);

				// Tell eventual interested observers that the process is being recycled because the memory limit is exceeded.

				SimpleWindowsEventLog.Write(String.Format(CultureInfo.CurrentCulture, Res.ProcessManagerBase__RecyclingProcessBecauseMemoryLimitExceeded, mProcessManagerStartupConfig.ProcessManagerId, lRecord.Value.InternalId, Config.ProcessRecycleMemoryLimitInMb), EventLogEntryType.Information, true);

			}

		}

		/// <summary>
		/// This function is called from PreHandleCommand function, and it watches the life span of processes objects/instances and recycles them if they are in memory longer than the specified lifespan.
		/// </summary>
		protected virtual void WatchProcessesLifeSpanAndRecycleIfNeeded()
		{

			// Watch all process objects/instances which have their lifespan elapsed.

			foreach (KeyValuePair<Guid, TProcess> lRecord in from lRecord in CurrentManagedProcesses where lRecord.Value.IsLifeSpanElapsed select lRecord)
			{

				// Skip process objects/instances which are already killed or not running any more.

				if ((lRecord.Value.State == ManagedProcessStates.Killed) || !lRecord.Value.IsCurrentlyRunning)
					continue;

				// Create new process object/instance and enqueue spawn command.

				EnqueueSpawnNewProcessCommand();

				// Kill the received process object/instance.

				HandleKillProcessCommand(lRecord.Value.InternalId);

				// Tell eventual interested observers that the process is being recycled because the lifespan is elapsed.

				SimpleWindowsEventLog.Write(String.Format(CultureInfo.CurrentCulture, Res.ProcessManagerBase__RecyclingProcessBecauseLifespanExceeded, mProcessManagerStartupConfig.ProcessManagerId, lRecord.Value.InternalId, Config.ProcessRecycleMaxLifeSpan), EventLogEntryType.Information, true);

			}

		}

		/// <summary>
		/// This function is called from PreHandleCommand function, and it removes processes objects/instances which have exited because of recycling or unexpected termination.
		/// </summary>
		protected virtual void RemoveExitedProcesses()
		{

			// Enumerating a ConcurrentDictionary while removing from it does not throw; the
			// enumeration is not a snapshot, so entries added during the loop may or may not be
			// visited.
			foreach (KeyValuePair<Guid, TProcess> lRecord in CurrentManagedProcesses)
			{

				if (!lRecord.Value.HasProcessExited)
					continue;

				TProcess lProcess;
				// TryRemove is checked because another thread may have removed the entry after
				// enumeration reached it; only the caller that actually removed it disposes it, so
				// no process is disposed twice here.
				if (!CurrentManagedProcesses.TryRemove(lRecord.Key, out lProcess))
					continue;

				lProcess.Dispose();

			}

		}

		#endregion



		#region Public and protected methods for enqueueing commands

		/// <summary>
		/// Enqueues command for spawning a new process object/instance, and it returns without waiting for the spawning to complete.
		/// </summary>
		/// <returns>True if the command is enqueued to the queued command buffer, and false if the queued command buffer is full.</returns>
		[PublicAPI]
		public Boolean EnqueueSpawnNewProcessCommand()
		{

			var lCommand = new QueuedCommandAction(HandleSpawnProcessCommand, "Spawn");
			if (!EnqueueCommand(lCommand))
				return false;

			// The counter rises only after a successful enqueue, so a full queue leaves it
			// unchanged; it falls again in HandleSpawnProcessCommand only when Start succeeds, so
			// a failed spawn keeps it raised and PreHandleCommand will then not enqueue the
			// keep-one-alive spawn.
			++NumberOfProcessesRequestedToSpawn;
			return true;

		}

		/// <summary>
		/// Enqueues command for killing the specified process object/instance, and it returns without waiting for the killing to complete.
		/// </summary>
		/// <param name="pInternalProcessId">The internal ID of a process object/instance which is to be killed.</param>
		/// <returns>True if the command is enqueued to the queued command buffer, and false if the queued command buffer is full.</returns>
		[PublicAPI]
		public Boolean EnqueueKillProcessCommand(Guid pInternalProcessId)
		{

			// Returns false without enqueueing when the ID is not currently managed, so this false
			// means either an unknown ID or a full queue.
			if (!CurrentManagedProcesses.ContainsKey(pInternalProcessId))
				return false;

			// The ID is captured by the lambda; by the time the command runs the process may
			// already be gone, so the handler has to tolerate a missing ID.
			var lCommand = new QueuedCommandAction(() => HandleKillProcessCommand(pInternalProcessId), "Kill");
			return EnqueueCommand(lCommand);

		}

		/// <summary>
		/// Enqueues command for killing all process objects/instances, and it returns without waiting for the killing to complete.
		/// </summary>
		/// <returns>True if the command is enqueued to the queued command buffer, and false if the queued command buffer is full.</returns>
		[PublicAPI]
		public Boolean EnqueueKillAllProcessesCommand()
		{

			var lCommand = new QueuedCommandAction(HandleKillAllProcessesCommand, "KillAll");
			return EnqueueCommand(lCommand);

		}

		#endregion



		#region Protected virtual methods for command handling

		/// <summary>
		/// Spawns one process.<br />
		/// This method is called through the QueuedCommandAction class.
		/// </summary>
		protected virtual void HandleSpawnProcessCommand()
		{

			// The derived class fully configures the returned object; only Win32Exception from
			// Start is caught, so other exceptions propagate to the command thread's handling.
			TProcess lProcess = CreateProcess();

			try
			{
				lProcess.Start();
			}
			catch (Win32Exception lInnerEx)
			{

				SimpleWindowsEventLog.Write(String.Format(CultureInfo.CurrentCulture, Res.ProcessManagerBase_ProcessSpawningFailed, mProcessManagerStartupConfig.ProcessManagerId, lInnerEx), EventLogEntryType.Error);

				// Dispose the process object/instance.

				lProcess.Dispose();

				// Suppress the exception and return. As we failed to spawn a new process object/instance here, NumberOfProcessesRequestedToSpawn remains increased.
				return;

			}

			// TryAdd fails only if the internal ID is already a key; the duplicate is disposed
			// instead of replacing the process already held under that ID.
			if (!CurrentManagedProcesses.TryAdd(lProcess.InternalId, lProcess))
				lProcess.Dispose();

			// This decrement also runs when TryAdd fails and the process is disposed, so a counted
			// request ends without adding a managed process.
			--NumberOfProcessesRequestedToSpawn;

		}

		/// <summary>
		/// Kills all respective processes.<br />
		/// This method is called through the QueuedCommandAction class.
		/// </summary>
		protected virtual void HandleKillAllProcessesCommand()
		{

			// Each kill goes through HandleKillProcessCommand directly on the command thread; the
			// entries stay in the dictionary until RemoveExitedProcesses sees them exited.
			foreach (KeyValuePair<Guid, TProcess> lRecord in CurrentManagedProcesses)
				HandleKillProcessCommand(lRecord.Value.InternalId);

		}

		#endregion



		#region Destructor

		/// <summary>
		/// The destructor.
		/// </summary>
		/// <param name="pDisposeManaged">Specifies whether managed objects should be disposed explicitly in the destructor of derived classes.</param>
		protected override void Dispose(Boolean pDisposeManaged)
		{

			if (!mIsDisposed)
			{

				// Managed processes are disposed only on an explicit dispose; they are not removed
				// from the dictionary here.
				if (pDisposeManaged)
					foreach (KeyValuePair<Guid, TProcess> fRecord in CurrentManagedProcesses)
						fRecord.Value.Dispose();

				// Setting the flag before calling the base makes a second Dispose call a no-op for
				// this class.
				mIsDisposed = true;

				base.Dispose(pDisposeManaged);

			}

		}

		#endregion

	}

}
