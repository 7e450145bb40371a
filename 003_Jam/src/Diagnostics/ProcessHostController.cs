/*
 * Starts an external program, watches it on a background thread and shuts it down on disposal.
 * Each constructor calls Init. When single-instance mode is on, Init first closes processes with
 * the same file name, then starts the program and a thread that checks for exit every 100 ms. On
 * exit, UnexpectedExit subscribers receive a BoolEventArgs created as true, and if it stays true
 * Init runs again with a fresh process and thread. Closing asks the main window to close, waits up
 * to ProcessCloseTimeout milliseconds, then kills.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.IO;

namespace Jam.Diagnostics
{
    public class ProcessHostController : IDisposable
    {
        /// <summary>
        /// Replaced on every Init, so after a restart it refers to the newest watcher, and Dispose
        /// aborts only that one.
        /// </summary>
        private Thread _waitThread;
        private bool _disposed;

        private EventHandler<BoolEventArgs> _unexpectedExit;

        /// <summary>
        /// Milliseconds to wait after CloseMainWindow; unused for windowless processes, which are
        /// killed at once.
        /// </summary>
        private int _processCloseTimeout = 500;
        /// <summary>
        /// Read inside Init, which the constructor already runs, so changing it afterwards only
        /// affects restarts.
        /// </summary>
        private bool _singleInstance = true;

        private Process _process;

        private readonly ProcessStartInfo _processStartInfo;

        public ProcessHostController(String pFilePath)
        {
            // Only this constructor checks the path; the ProcessStartInfo overload takes its
            // argument as given.
            if (!File.Exists(pFilePath))
            {
                throw new FileNotFoundException("The path of the process to start was not found.", pFilePath);
            }
            // With CreateNoWindow set, CloseProcess never tries CloseMainWindow and goes straight
            // to Kill.
            _processStartInfo = new ProcessStartInfo(pFilePath) { CreateNoWindow = true };
            Init();
        }

        public ProcessHostController(ProcessStartInfo pProcessStartInfo)
        {
            _processStartInfo = pProcessStartInfo;
            Init();
        }

        ~ProcessHostController()
        {
            Dispose(false);
        }

        public event EventHandler<BoolEventArgs> UnexpectedExit
        {
            add
            {
                var initialValue = _unexpectedExit;
                EventHandler<BoolEventArgs> @delegate;
                EventHandler<BoolEventArgs> currentValue;
                do
                {
                    currentValue = initialValue;
                    // Lock-free subscribe: combine with the snapshot and publish only if the field
                    // still holds that snapshot; if another thread changed it in between, retry so
                    // no handler is lost.
                    @delegate = (EventHandler<BoolEventArgs>)Delegate.Combine(currentValue, value);
                    initialValue = Interlocked.CompareExchange(ref _unexpectedExit, @delegate, currentValue);
                } while (initialValue != currentValue);
            }
            remove
            {
                var initialValue = _unexpectedExit;
                EventHandler<BoolEventArgs> @delegate;
                EventHandler<BoolEventArgs> currentValue;
                do
                {
                    currentValue = initialValue;
                    @delegate = (EventHandler<BoolEventArgs>)Delegate.Remove(currentValue, value);
                    initialValue = Interlocked.CompareExchange(ref _unexpectedExit, @delegate, currentValue);
                } while (initialValue != currentValue);
            }
        }

        public Process Process
        {
            get { return _process; }
            private set { _process = value; }
        }

        public int ProcessCloseTimeout
        {
            get { return _processCloseTimeout; }
            set { _processCloseTimeout = value; }
        }

        public ProcessStartInfo ProcessStartInfo
        {
            get { return _processStartInfo; }
        }

        public bool SingleInstance
        {
            get { return _singleInstance; }
            set { _singleInstance = value; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing; from the finalizer only the flag is set and the child
            // process is left running.
            if (_disposed) return;

            if (disposing)
            {
                // The watcher is stopped before the process is closed, so the deliberate shutdown
                // is not reported as an unexpected exit and restarted.
                _waitThread.Abort();
                
                CloseProcess(Process);

                if (Process != null)
                {
                    Process.Dispose();
                }
            }

            _disposed = true;
        }

        private void InitWaitThread()
        {
            _waitThread = new Thread(WaitProc);
            _waitThread.Start();
        }

        private void CloseProcess(Process process)
        {
            if (process == null)
            {
                // close all running processes started from the same file
                Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(ProcessStartInfo.FileName));

                for (Int32 index = 0; index < processes.Length; index++)
                {
                    Process runningProcess = processes[index];
                    try
                    {
                        CloseProcess(runningProcess);
                    }
                    catch (Win32Exception)
                    {
                        // the process belongs to another user or session and cannot be accessed. skip it.
                    }
                }
                return;
            }

            // ask the process to close its main window
            var byClose = !ProcessStartInfo.CreateNoWindow;
            // Windowless processes have no main window to close, so they go straight to Kill; an
            // exited process has none either and is skipped.
            if (byClose && !process.HasExited)
            {
                process.CloseMainWindow();

                // wait until the process has closed or timeout has exceeded
                var start = DateTime.Now;
                // Polls every 10 ms; with the default 500 ms timeout that is roughly 50 checks
                // before falling through to Kill.
                while (process != null && !process.HasExited && start.AddMilliseconds(ProcessCloseTimeout) > DateTime.Now)
                {
                    Thread.Sleep(10);
                }
            }

            // do we have to kill it?
            if (process != null && !process.HasExited)
            {
                try
                {
                    process.Kill();
                }
                catch (Win32Exception)
                {
                    // the process has exited in between. swallow it.
                }
            }
        }

        private void OnUnexpectedExit(BoolEventArgs e)
        {
            // Copying to a local keeps a concurrent unsubscribe from nulling the delegate between
            // the check and the call.
            var handler = _unexpectedExit;
            if (handler != null) handler(this, e);
        }

        private void WaitProc()
        {
            // Sleep moves the thread to WaitSleepJoin, but the state is read only after waking,
            // when it is Running again.
            while (_waitThread.ThreadState == System.Threading.ThreadState.Running)
            {
                Thread.Sleep(100);

                if (!Process.HasExited) continue;

                var @event = new BoolEventArgs(true);
                OnUnexpectedExit(@event);

                // Handlers can turn this to false to stop the restart; either way this watcher
                // ends after one exit.
                if (@event.Value)
                {
                    // Runs on the watcher thread: starts a new process and a new watcher, then
                    // this thread breaks out and finishes.
                    Init();
                }
                break;
            }
        }

        private void Init()
        {
            if (SingleInstance)
            {
                CloseProcess(null);
            }

            Process = Process.Start(ProcessStartInfo);
            Process.EnableRaisingEvents = true;
            InitWaitThread();
        }
    }
}
