using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using Jam.ProcessControlling.Exceptions;

namespace Jam.ProcessControlling.Processes
{
    public abstract partial class ControlledProcessBase
    {
        private int _ExitHandled;

        public event EventHandler<StringEventArgs> OutputDataReceived;
        public event EventHandler<StringEventArgs> ErrorDataReceived;

        /// <summary>
        /// Starts the process from the configured start info. A process object starts once: a
        /// second call returns false. A start the operating system refuses is thrown as
        /// <see cref="ProcessControllingException"/>.
        /// </summary>
        public virtual bool Start()
        {
            if (State != ControlledProcessStates.Created)
                return false;

            Process = new Process { StartInfo = _Config.ProcessStartInfo, EnableRaisingEvents = true };
            Process.Exited += OnProcessExitedOnceHandler;

            bool isStarted;
            try
            {
                isStarted = Process.Start();
            }
            catch (Exception e) when (e is Win32Exception || e is InvalidOperationException || e is PlatformNotSupportedException)
            {
                throw new ProcessControllingException(e.Message, e);
            }

            if (!isStarted)
                return false;

            // A process that has already exited again stays Stopped.
            if (State == ControlledProcessStates.Created)
                State = ControlledProcessStates.Spawned;
            return true;
        }

        /// <summary>
        /// Ends the process at once and waits up to five seconds for it to go. An exit caused here
        /// is not reported as unexpected.
        /// </summary>
        public bool Kill()
        {
            if (!CheckIsRunning())
                return true;

            State = ControlledProcessStates.ShuttingDown;
            try
            {
                Process.Kill();
            }
            catch (InvalidOperationException)
            {
                // The process has exited in between.
                return true;
            }
            catch (Win32Exception)
            {
                return false;
            }

            return Process.WaitForExit((int)WaitForProcessExitTime.TotalMilliseconds);
        }

        /// <summary>
        /// Reads the physical memory (working set) of the process in MiB.
        /// </summary>
        protected bool TryRetrieveCurrentPhysicalMemoryUsageInMb(out double pResult, bool pRefresh)
        {
            pResult = 0;
            if (!CheckIsRunning())
                return false;

            try
            {
                if (pRefresh)
                    Process.Refresh();

                pResult = Process.WorkingSet64 / 1024d / 1024d;
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Reports the exit once and then moves the state on to Stopped. Mono may raise Exited twice
        /// (from WaitForExit and from its own wait callback); the second one is ignored.
        /// </summary>
        private void OnProcessExitedOnceHandler(object pSender, EventArgs pE)
        {
            if (Interlocked.Exchange(ref _ExitHandled, 1) != 0)
                return;

            OnProcessExitedHandler(pSender, pE);
            State = ControlledProcessStates.Stopped;
        }
    }
}
