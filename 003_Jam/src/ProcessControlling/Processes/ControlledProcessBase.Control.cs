using System;
using System.ComponentModel;
using System.Diagnostics;
using Jam.ProcessControlling.Exceptions;

namespace Jam.ProcessControlling.Processes
{
    public abstract partial class ControlledProcessBase
    {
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
            // The exit is reported first, then the state moves on to Stopped.
            Process.Exited += OnProcessExitedHandler;
            Process.Exited += OnProcessStoppedHandler;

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

        private void OnProcessStoppedHandler(object pSender, EventArgs pE)
        {
            State = ControlledProcessStates.Stopped;
        }
    }
}
