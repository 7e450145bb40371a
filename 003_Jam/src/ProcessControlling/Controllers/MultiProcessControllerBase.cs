using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jam.Diagnostics;
using Jam.ExtensionMethods;
using Jam.ProcessControlling.Exceptions;
using Jam.ProcessControlling.Processes;
using Jam.Properties;
using Jam.Synchronization.CommandQueue;
using Jam.Synchronization.CommandQueue.Commands;

namespace Jam.ProcessControlling.Controllers
{
    /// <summary>
    /// Manages the lifetime of multiple simultaneous operating system processes.
    /// </summary>
    /// <typeparam name="TProcess">The process implementation managed by this process controller.</typeparam>
    public abstract partial class MultiProcessControllerBase<TProcess> : QueuedCommandWorker, IProcessController where TProcess : class, IControlledProcess
    {
        #region Fields and Properties

        /// <summary>
        /// Key: Internal ID of controlled process instance.
        /// Value: Controlled process instance.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, TProcess> _currentControlledProcesses = new ConcurrentDictionary<Guid, TProcess>();
        private bool _disposed;
        private readonly MultiProcessControllerStartupConfig _processControllerStartupConfiguration;
        private MultiProcessControllerConfiguration _processControllerConfiguration;

        /// <inheritdoc />
        public string DisplayName => StartupConfig.ProcessControllerId;
        /// <summary>
        /// Gets the initial multi process controller startup configuration.
        /// </summary>
        protected MultiProcessControllerStartupConfig StartupConfig => _processControllerStartupConfiguration;
        /// <summary>
        /// Gets the current multi process controller configuration.
        /// </summary>
        protected MultiProcessControllerConfiguration Config { get => _processControllerConfiguration; private set => _processControllerConfiguration = value; }
        /// <summary>
        /// Gets a thread safe dictionary with the currently controlled processes hold by this instance.
        /// Key: Internal ID of controlled process instance.
        /// Value: Controlled process instance.
        /// </summary>
        protected ConcurrentDictionary<Guid, TProcess> CurrentControlledProcesses => _currentControlledProcesses;
        /// <summary>
        /// Gets the currently count of controlled processes held by this instance.
        /// </summary>
        public int NumberOfControlledProcesses => CurrentControlledProcesses.IsNull() ? 0 : CurrentControlledProcesses.Count;

        private int _unexpectedProcessExitCount;
        /// <summary>
        /// Gets the number of unexpected controlled process exits.
        /// </summary>
        public int UnexpectedProcessExitCount { get => _unexpectedProcessExitCount; private set => _unexpectedProcessExitCount = value; }

        private bool _automaticProcessSpawningPaused;
        /// <summary>
        /// Gets or sets a value indicating whether automatic process spawning (for example for process controllers configured with <see cref="MultiProcessControllerConfiguration.KeepAtLeastOneProcessRunning"/>) is paused.
        /// </summary>
        public bool AutomaticProcessSpawningPaused { get => _automaticProcessSpawningPaused; set => _automaticProcessSpawningPaused = value; }

        private int _numberOfProcessesRequestedToSpawn;

        public int NumberOfProcessesRequestedToSpawn { get => _numberOfProcessesRequestedToSpawn; protected set => _numberOfProcessesRequestedToSpawn = value; }

        #endregion

        /// <summary>
        /// Creates a new <see cref="MultiProcessControllerBase{TProcess}"/> instance.
        /// </summary>
        /// <param name="pProcessControllerStartupConfiguration">The initial multi process controller startup configuration.</param>
        /// <param name="pProcessControllerConfiguration">The initial multi process controller configuration.</param>
        protected MultiProcessControllerBase(MultiProcessControllerStartupConfig pProcessControllerStartupConfiguration, MultiProcessControllerConfiguration pProcessControllerConfiguration) : 
            base(pProcessControllerStartupConfiguration.ProcessControllerId, pProcessControllerStartupConfiguration.StopOnUnhandledException)
        {
            _processControllerStartupConfiguration = pProcessControllerStartupConfiguration;
            _processControllerConfiguration = pProcessControllerConfiguration;
        }

        /// <summary>
        /// Stops the process controller.
        /// </summary>
        public abstract bool Stop();

        /// <summary>
        /// Creates a new controlled process instance.
        /// </summary>
        protected abstract TProcess CreateProcess();

        /// <inheritdoc />
        public override bool Start()
        {
            // Start clears the pause set by Kill and the unexpected-exit count, so a restarted
            // controller may spawn automatically again.
            AutomaticProcessSpawningPaused = false;
            UnexpectedProcessExitCount = 0;
            return base.Start();
        }

        /// <summary>
        /// Starts the worker thread and waits till the instance is ready.
        /// </summary>
        /// <param name="pTimeout">An optional timeout. If specified, the method is allowed to block no longer than the specified <see cref="TimeSpan"/> instance. Otherwise the timeout from the current configuration is used.</param>
        /// <param name="pCancellationToken">Cancels the wait for the instance to be ready.</param>
        public bool StartAndWaitForReady(TimeSpan pTimeout = default(TimeSpan), System.Threading.CancellationToken pCancellationToken = default(System.Threading.CancellationToken))
        {
            if (!Start())
            {
                return false;
            }
            // A default timeout of zero means "use the configured WaitTimeout". The wait result is
            // not returned: a timeout surfaces as a TimeoutException, and a cancelled wait still
            // returns true.
            WaitForReady(pTimeout != default(TimeSpan) ? pTimeout : Config.WaitTimeout, pCancellationToken);
            return true;
        }

        public bool StopAndWaitForExit(TimeSpan pTimeout = default(TimeSpan), System.Threading.CancellationToken pCancellationToken = default(System.Threading.CancellationToken))
        {
            // Returns early when nothing runs, so Stop is not called and no wait happens.
            if (CheckIsStopped())
            {
                return true;
            }
            if (!Stop())
            {
                return false;
            }
            // Same timeout rule as StartAndWaitForReady; a default timeout means the configured
            // WaitTimeout is used.
            WaitForExit(pTimeout != default(TimeSpan) ? pTimeout : Config.WaitTimeout, pCancellationToken);
            return true;
        }

        /// <summary>
        /// Gracefully kills all controlled processes, without waiting for termination.
        /// </summary>
        /// <returns><see langword="true"/> if entry in command queue was successfully dispatched. <see langword="false"/> if kill command enqueing failed. Note: Kill command execution may take some time.</returns>
        public bool Kill()
        {
            if (CheckIsStopped())
            {
                return true;
            }
            // Pausing first stops PreHandleCommand from queuing a replacement while the kill-all
            // command is pending or running.
            AutomaticProcessSpawningPaused = true;
            return EnqueueKillAllProcessesCommand();
        }

        /// <summary>
        /// Kills all controlled processes and waits till the instance has stopped.
        /// </summary>
        /// <param name="pTimeout">An optional timeout. If specified, the method is allowed to block no longer than the specified <see cref="TimeSpan"/> instance. Otherwise the timeout from the current configuration is used.</param>
        /// <param name="pCancellationToken">Cancels the wait for the instance to stop.</param>
        public bool KillAndWaitForExit(TimeSpan pTimeout = default(TimeSpan), System.Threading.CancellationToken pCancellationToken = default(System.Threading.CancellationToken))
        {
            if (CheckIsStopped())
            {
                return true;
            }
            if (!Kill())
            {
                return false;
            }
            WaitForExit(pTimeout != default(TimeSpan) ? pTimeout : Config.WaitTimeout, pCancellationToken);
            return true;
        }

        protected void WaitForExit(TimeSpan pTimeout, System.Threading.CancellationToken pCancellationToken = default(System.Threading.CancellationToken))
        {
            var start = DateTime.Now;
            // Polls every 100 ms, so the actual wait can exceed pTimeout by up to one interval.
            // Cancellation ends the loop quietly without an exception.
            while (!CheckIsStopped() && !pCancellationToken.IsCancellationRequested)
            {
                if (DateTime.Now >= start.Add(pTimeout))
                {
                    throw new TimeoutException(string.Format(CultureInfo.CurrentCulture, Resources.ProcessManagerBase__WaitForExitTimedOut, pTimeout.ToString("g", CultureInfo.CurrentCulture)));
                }
                System.Threading.Thread.Sleep(100);
            }
        }

        protected void WaitForReady(TimeSpan pTimeout, System.Threading.CancellationToken pCancellationToken = default(System.Threading.CancellationToken))
        {
            var start = DateTime.Now;
            // Same polling as WaitForExit: 100 ms steps, TimeoutException on expiry, and a quiet
            // return on cancellation.
            while (!CheckIsReady() && !pCancellationToken.IsCancellationRequested)
            {
                if (DateTime.Now >= start.Add(pTimeout))
                {
                    throw new TimeoutException(string.Format(CultureInfo.CurrentCulture, Resources.ProcessManagerBase__WaitForReadyTimedOut, pTimeout.ToString("g", CultureInfo.CurrentCulture)));
                }
                System.Threading.Thread.Sleep(100);
            }
        }

        protected virtual bool CheckIsReady()
        {
            // Ready needs at least one process that is started, has not signalled exit and is
            // still running; an empty dictionary is never ready.
            return CurrentControlledProcesses != null && CurrentControlledProcesses.Any(x => x.Value.State == ControlledProcessStates.Started && !x.Value.IsProcessExitSignalReceived && x.Value.CheckIsRunning());
        }

        protected virtual bool CheckIsStopped()
        {
            // Stopped means no spawn is pending and every remaining process has either signalled
            // exit or is no longer running; an empty dictionary counts as stopped.
            return NumberOfProcessesRequestedToSpawn == 0 && (CurrentControlledProcesses.IsNull() || CurrentControlledProcesses.All(x => x.Value.IsProcessExitSignalReceived || !x.Value.CheckIsRunning()));
        }

        /// <summary>
        /// Replaces the current process controller configuration with the specified instance.
        /// </summary>
        protected void Reconfigure(MultiProcessControllerConfiguration pProcessControllerConfiguration)
        {
            Config = pProcessControllerConfiguration;
        }

        protected TProcess RetrieveProcessWithIdForCommandHandling(Guid pInternalProcessId, string pCommandName)
        {
            if (CurrentControlledProcesses.TryGetValue(pInternalProcessId, out var retrievedProcess))
            {
                return retrievedProcess;
            }
            // An unknown ID is logged as a warning and yields null, so callers must handle null
            // rather than expect an exception.
            SimpleWindowsEventLog.Write(string.Format(CultureInfo.CurrentCulture, Resources.ProcessManagerBase__NoProcessForCommandHandlingFound, QueuedCommandWorkerId, pCommandName, pInternalProcessId), System.Diagnostics.EventLogEntryType.Warning, true);
            return null;
        }

        protected override bool InitializeBeforeStart()
        {
            return true;
        }

        // ReSharper disable once CognitiveComplexity - the outer if is only one complexity point
        protected override void PreHandleCommand()
        {
            // Runs before every queued command. A paused controller, one not told to keep a
            // process alive, or one that reached the failure threshold never respawns on its own.
            // For example, with a threshold of 3, the third unexpected exit ends automatic
            // spawning until Start resets the count.
            if (
                // ReSharper disable once ConvertIfStatementToSwitchStatement - false positive
                !AutomaticProcessSpawningPaused && Config.KeepAtLeastOneProcessRunning && UnexpectedProcessExitCount < Config.ProcessAutoSpawnFailureThreshold)
            {
                // Spawns only when no process exists and none is pending, so repeated passes
                // through the loop never queue a second spawn for the same gap.
                if (CurrentControlledProcesses.Count == 0 && NumberOfProcessesRequestedToSpawn == 0)
                {
                    EnqueueSpawnNewProcessCommand();
                }
            }
            // Exited processes are dropped before the memory and lifespan checks, so those checks
            // only see processes that have not signalled exit.
            RemoveExitedProcesses();
            // A limit of zero or less turns memory recycling off.
            if (Config.ProcessRecycleMemoryLimitInMb > 0)
            {
                WatchProcessesMemoryAndRecycleIfNeeded();
            }
            // A non-positive lifespan turns lifetime recycling off.
            if (Config.ProcessRecycleMaxLifeSpan.Ticks > 0)
            {
                WatchProcessesLifeSpanAndRecycleIfNeeded();
            }
        }

        protected override void CleanUpBeforeStop(bool pWaitTillFinished)
        {
            // The kill-all command is only queued here, so it runs only if the worker still
            // processes its queue during the stop.
            EnqueueKillAllProcessesCommand();
        }

        protected override void CleanUpAfterStop(bool pWaitTillFinished)
        {
        }

        protected virtual void WatchProcessesMemoryAndRecycleIfNeeded()
        {
            foreach (var processEntry in CurrentControlledProcesses.Where(x => x.Value.CheckIsMemoryLimitExceeded()))
            {
                // A process found over its limit but already stopped or no longer running is
                // skipped, so it is not recycled and no spare replacement is spawned.
                if (processEntry.Value.State == ControlledProcessStates.Stopped || !processEntry.Value.CheckIsRunning())
                {
                    continue;
                }
                // The replacement is only queued, while the kill runs right away on the worker
                // thread; the new process therefore starts after the old one is gone, when the
                // queue reaches the spawn command.
                EnqueueSpawnNewProcessCommand();
                HandleKillProcessCommand(processEntry.Value.InternalId);
                SimpleWindowsEventLog.Write(string.Format(CultureInfo.CurrentCulture, Resources.ProcessManagerBase__RecyclingProcessBecauseMemoryLimitExceeded, StartupConfig.ProcessControllerId, processEntry.Value.InternalId, Config.ProcessRecycleMemoryLimitInMb), System.Diagnostics.EventLogEntryType.Information, true);
            }
        }

        protected virtual void WatchProcessesLifeSpanAndRecycleIfNeeded()
        {
            foreach (var processEntry in CurrentControlledProcesses.Where(x => x.Value.IsLifeSpanElapsed))
            {
                if (processEntry.Value.State == ControlledProcessStates.Stopped || !processEntry.Value.CheckIsRunning())
                {
                    continue;
                }
                // Same order as the memory recycle: the replacement spawn is queued first, then
                // the expired process is killed directly.
                EnqueueSpawnNewProcessCommand();
                HandleKillProcessCommand(processEntry.Value.InternalId);
                SimpleWindowsEventLog.Write(string.Format(CultureInfo.CurrentCulture, Resources.ProcessManagerBase__RecyclingProcessBecauseLifespanExceeded, StartupConfig.ProcessControllerId, processEntry.Value.InternalId, Config.ProcessRecycleMaxLifeSpan.ToString("g", CultureInfo.CurrentCulture)), System.Diagnostics.EventLogEntryType.Information, true);
            }
        }

        protected virtual void RemoveExitedProcesses()
        {
            foreach (var processEntry in CurrentControlledProcesses)
            {
                if (!processEntry.Value.IsProcessExitSignalReceived || !CurrentControlledProcesses.TryRemove(processEntry.Key, out var exitedProcess))
                {
                    continue;
                }
                exitedProcess.Dispose();
            }
        }

        /// <summary>
        /// Enqueues the command to spawn a new controlled process.
        /// </summary>
        /// <returns><see langword="true"/> if entry in command queue was successfully dispatched.</returns>
        public bool EnqueueSpawnNewProcessCommand()
        {
            var queuedCommand = new QueuedCommandAction(HandleSpawnProcessCommand, nameof(HandleSpawnProcessCommand));
            var successfullyEnqueued = EnqueueCommand(queuedCommand);
            if (!successfullyEnqueued)
            {
                return false;
            }
            // ReSharper disable once InconsistentlySynchronizedField - Race condition is benign (Only count number of requested spawn commands) and the max actual processes is still correct (by design)
            var initialValue = NumberOfProcessesRequestedToSpawn;
            NumberOfProcessesRequestedToSpawn = initialValue + 1;
            return true;
        }

        /// <summary>
        /// Enqueues the command to kill the specified managed <see cref="IControlledProcess"/> instance.
        /// </summary>
        /// <param name="pInternalProcessId">The internal ID of the <see cref="IControlledProcess"/> instance to kill.</param>
        /// <returns><see langword="true"/> if entry in command queue was successfully dispatched.</returns>
        public bool EnqueueKillProcessCommand(Guid pInternalProcessId)
        {
            // IDs that are not currently tracked are refused before queuing, so no command is
            // queued for them.
            if (!CurrentControlledProcesses.ContainsKey(pInternalProcessId))
            {
                return false;
            }
            var queuedCommand = new QueuedCommandAction(() => HandleKillProcessCommand(pInternalProcessId), nameof(HandleKillProcessCommand));
            return EnqueueCommand(queuedCommand);
        }

        /// <summary>
        /// Enqueues the command to kill all managed <see cref="IControlledProcess"/> instances.
        /// </summary>
        /// <returns><see langword="true"/> if entry in command queue was successfully dispatched.</returns>
        public bool EnqueueKillAllProcessesCommand()
        {
            var queuedCommand = new QueuedCommandAction(HandleKillAllProcessesCommand, nameof(HandleKillAllProcessesCommand));
            return EnqueueCommand(queuedCommand);
        }

        /// <summary>
        /// Handles the command to spawn a new controlled process instance.
        /// </summary>
        protected virtual void HandleSpawnProcessCommand()
        {
            var newControlledProcess = CreateProcess();
            try
            {
                // Only ProcessControllingException is caught and logged; any other exception from
                // Start leaves this method without disposing the new process.
                newControlledProcess.Start();
            }
            catch (ProcessControllingException ex)
            {
                SimpleWindowsEventLog.Write(string.Format(CultureInfo.CurrentCulture, Resources.ProcessManagerBase_ProcessSpawningFailed, StartupConfig.ProcessControllerId, ex), System.Diagnostics.EventLogEntryType.Error);
                newControlledProcess.Dispose();
                NumberOfProcessesRequestedToSpawn--;
                // Counts toward the spawn failure threshold, so a program that cannot start is not
                // respawned without end.
                UnexpectedProcessExitCount++;
                return;
            }
            // If the ID is already present the new process is disposed, yet the exit handler below
            // is still attached and the spawn counter is still decremented, so every spawn command
            // lowers the pending count exactly once.
            if (!CurrentControlledProcesses.TryAdd(newControlledProcess.InternalId, newControlledProcess))
            {
                newControlledProcess.Dispose();
            }
            // The handler's flag is treated as "this exit was unexpected"; only those exits count
            // toward ProcessAutoSpawnFailureThreshold, which stops automatic respawning once
            // reached.
            newControlledProcess.ProcessExited += (s, e) =>
            {
                if (!e.Value)
                {
                    return;
                }
                UnexpectedProcessExitCount++;
            };
            // Balances the increment in EnqueueSpawnNewProcessCommand. A failed start returns
            // early above after lowering the pending count there instead.
            var initialValue = NumberOfProcessesRequestedToSpawn;
            NumberOfProcessesRequestedToSpawn = initialValue - 1;
        }

        /// <summary>
        /// Handles the command to kill all controlled processes.
        /// </summary>
        protected virtual void HandleKillAllProcessesCommand()
        {
            foreach (var processEntry in CurrentControlledProcesses)
            {
                HandleKillProcessCommand(processEntry.Value.InternalId);
            }
        }

        protected override void Dispose(bool pDisposeManaged)
        {
            if (_disposed)
            {
                return;
            }
            if (pDisposeManaged)
            {
                // Disposes processes still tracked but does not remove them from the dictionary,
                // and _disposed keeps this from running twice.
                foreach (var pCurrentControlledProcess in CurrentControlledProcesses)
                {
                    pCurrentControlledProcess.Value.Dispose();
                }
            }
            _disposed = true;
            base.Dispose(pDisposeManaged);
        }
    }
}
