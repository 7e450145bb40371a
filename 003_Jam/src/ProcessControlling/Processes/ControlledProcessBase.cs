/*
 * Tracks one operating-system process for its config: its lifecycle state, creation time,
 * life-span and memory-limit checks, a liveness check and exit notification. When the process
 * exits, OnProcessExitedHandler sets IsProcessExitSignalReceived and raises ProcessExited. The
 * flag passed to subscribers says whether the exit happened outside the ShuttingDown state. After
 * that flag is set, CheckIsRunning returns false without asking the OS. Derived classes supply
 * Stop, and Dispose releases the Process object at most once.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Jam.ExtensionMethods;
using Jam.ProcessControlling.Processes;

namespace Jam.ProcessControlling.Processes
{
    public abstract partial class ControlledProcessBase : IControlledProcess, IDisposable
    {
        private readonly TimeSpan WaitForProcessExitTime = new TimeSpan(0, 0, 5);
        private readonly DateTime _CreationDateTime = DateTime.Now;
        private readonly ControlledProcessConfig _Config;
        private DateTime LastRunningCheckDateTime = DateTime.MinValue;
        private bool _IsDisposed;
        private EventHandler<BoolEventArgs> _ProcessExited;

        /// <summary>
        /// Subscribers are added and removed with a compare-and-swap loop instead of a lock. The
        /// combined delegate is stored only if the field still holds the handler it was built from;
        /// otherwise the loop retries with the newer value, so concurrent add/remove calls lose no
        /// subscriber.
        /// </summary>
        public event EventHandler<BoolEventArgs> ProcessExited
        {
            add
            {
                EventHandler<BoolEventArgs> handler;
                var updatedHandler = _ProcessExited;
                do
                {
                    handler = updatedHandler;
                    updatedHandler = Interlocked.CompareExchange(ref _ProcessExited, handler + value, handler);
                } while (handler != updatedHandler);
            }
            remove
            {
                EventHandler<BoolEventArgs> handler;
                var updatedHandler = _ProcessExited;
                do
                {
                    handler = updatedHandler;
                    updatedHandler = Interlocked.CompareExchange(
                        ref _ProcessExited, handler - value, handler);
                } while (handler != updatedHandler);
            }
        }

        protected ControlledProcessBase(ControlledProcessConfig pConfig)
        {
            _Config = pConfig;
            State = ControlledProcessStates.Created;
        }

        protected Process Process { get; private set; }

        public Guid InternalId => _Config.InternalProcessId;

        public ControlledProcessStates State { get; protected set; }

        public DateTime CreationDateTime => _CreationDateTime;

        public bool IsProcessExitSignalReceived { get; private set; }

        public bool IsLifeSpanElapsed
        {
            get
            {
                var processMaxLifeSpan = _Config.ProcessMaxLifeSpan;
                // A zero life span means no limit. Age is measured in local time from when this
                // object was built, not from process start. For example, an object 11 minutes old
                // with a 10-minute limit returns true.
                if (processMaxLifeSpan.Ticks == TimeSpan.Zero.Ticks)
                    return false;

                var now = DateTime.Now;
                return now.Subtract(CreationDateTime) > _Config.ProcessMaxLifeSpan;
            }
        }

        public bool CheckIsRunning()
        {
            if (Process.IsNull())
                return false;

            if (IsProcessExitSignalReceived)
                return false;

            // GetProcessById throws when no process with that id is running. Only whether it
            // throws matters; the returned object is discarded.
            try
            {
                Process.GetProcessById(Process.Id);
            }
            catch (InvalidOperationException)
            {
                //The process specified by the processId parameter is not running. The identifier might be expired.
                return false;
            }
            catch (ArgumentException)
            {
                //The process specified by the processId parameter is not running. The identifier might be expired.
                return false;
            }

            return true;
        }

        public bool CheckIsMemoryLimitExceeded()
        {
            // A limit of 0 disables the check. A memory reading that cannot be taken is also
            // treated as not exceeded.
            if (_Config.ProcessMemoryLimitInMb == 0)
                return false;

            if (!TryRetrieveCurrentPhysicalMemoryUsageInMb(out double result, false))
                return false;

            return result > _Config.ProcessMemoryLimitInMb;
        }

        public abstract bool Stop();

        protected virtual void OnProcessExitedHandler(object pSender, EventArgs pE)
        {
            IsProcessExitSignalReceived = true; //important to be true even in shutting down state

            // Any exit not preceded by the ShuttingDown state is reported as unexpected (true).
            var isUnexpectedExit = State != ControlledProcessStates.ShuttingDown;

            // Copying the field into a local means a concurrent unsubscribe cannot clear it
            // between the check and the call.
            var processExitedDelegator = _ProcessExited;
            if (processExitedDelegator.IsNull())
                return;

            processExitedDelegator(pSender, new BoolEventArgs(isUnexpectedExit));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guarded by _IsDisposed, so repeated calls do nothing. The Process is disposed only on
        /// the managed path, when pDisposeManaged is true.
        /// </summary>
        protected virtual void Dispose(bool pDisposeManaged)
        {
            if (_IsDisposed)
                return;

            if (pDisposeManaged && Process.IsNotNull())
                Process.Dispose();

            _IsDisposed = true;
        }
    }
}
