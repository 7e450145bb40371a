/*
 * Keeps the entry assembly to one running instance per machine and hands control to the instance
 * already running. A named global mutex, created when the lazy singleton is first read, tells
 * whether this process is first. A later process finds the other process's window and shows and
 * focuses it, sends it data, or posts a registered message. Dispose releases and closes the mutex.
 */
using System.Windows;
namespace Jam.Utils
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using Win32Wrapper;
    using Windows;
    using Window = Windows.Window;
    public class SingleInstance: IDisposable
    {
        /// <summary>
        /// Registered from the entry assembly's full name, so every instance of that assembly gets
        /// the same id.
        /// </summary>
        private int                               _showFirstInstanceMessageId;
        private bool                              _isDisposed;
        public int ShowFirstInstanceMessageId
        {
            get => _showFirstInstanceMessageId;
            private set => _showFirstInstanceMessageId = value;
        }
        public bool IsFirstInstance
        {
            get
            {
                // An abandoned mutex still passes ownership to the caller, so it counts as first.
                try
                {
                    // A zero timeout makes this a non-blocking ownership test.
                    return (_singleProcessMutex.WaitOne(TimeSpan.Zero));
                }
                catch (AbandonedMutexException)
                {
                    // The mutex has been abandoned, meaning the process
                    // that mutex exited without destroying the mutex.
                    return (true);
                }
            }
        }
        private static readonly Lazy<SingleInstance>   _instance = new Lazy<SingleInstance>(() => new SingleInstance());
        public static SingleInstance Instance => _instance.Value;
        /// <summary>
        /// The Global prefix puts the name in the machine-wide namespace. Initial ownership only
        /// applies if this call creates the mutex.
        /// </summary>
        private readonly Mutex                         _singleProcessMutex = new Mutex(true, @"Global\" + Assembly.GetEntryAssembly().FullName);
        private SingleInstance()
        {
            ShowFirstInstanceMessageId = WindowMessageApi.RegisterWindowMessage(CustomMessages.SHOW_FIRST_INSTANCE_MESSAGE_NAME, Assembly.GetEntryAssembly().FullName);
        }
        private static IntPtr BringProcessToFront()
        {
            var currentProcess = Process.GetCurrentProcess();
            // Single needs exactly one other process with this name; none or several throw
            // InvalidOperationException.
            var process = Process.GetProcessesByName(currentProcess.ProcessName).Single(e => e.Id != currentProcess.Id);
            // The main window handle is kept unless it is zero or its class name matches the
            // resource string. Otherwise the handle is looked up by process id.
            if (process.MainWindowHandle != IntPtr.Zero && !WindowClassApi.GetClassName(process.MainWindowHandle).Equals(ResourceStrings.dvr(18791), StringComparison.Ordinal))
            {
                return (process.MainWindowHandle);
            }
            var  windowHandle = WindowStationDesktopApi.GetMainWindowHandle(process.Id);
            return (windowHandle);
        }
        public void SendMessage(string pMessage, params object[] pArgs)
        {
            var windowHandle = BringProcessToFront();
            if (windowHandle == IntPtr.Zero)
            {
                return;
            }
            WindowMessageApi.CopyData(windowHandle, pMessage, pArgs);
        }
        public void ShowFirstInstance()
        {
            var windowHandle = BringProcessToFront();
            if (windowHandle == IntPtr.Zero)
            {
                return;
            }
            var window = new Window(windowHandle);

            try
            {
                // A hidden window is shown and sent a show-window notification, and a minimized
                // one is only shown. Both then get focus.
                if (!window.IsVisible)
                {
                    window.ShowWindow(ShowWindowOption.Show);
                    WindowMessageApi.SendShowWindowMessage(windowHandle, true, ShowWindowMessageOption.ParentOpening);
                }
                else if(window.IsIconic)
                {
                    window.ShowWindow(ShowWindowOption.Show);
                }
                window.SetForegroundWindow();
            }
            catch (System.ComponentModel.Win32Exception pWin32Ex)
            {
                // Any other Win32 error propagates. On error 5 the window is asked to show itself
                // through the registered message instead.
                if (pWin32Ex.NativeErrorCode != 5)
                {
                    throw;
                }
                WindowMessageApi.SendMessage(windowHandle, ShowFirstInstanceMessageId);
            }
        }
        public bool IsDisposed
        {
            get => _isDisposed;
            private set => _isDisposed = value;
        }
        ~SingleInstance()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only an explicit Dispose touches the mutex. The finalizer path just marks the object
        /// disposed.
        /// </summary>
        protected virtual void Dispose(bool pDisposing)
        {
            if (IsDisposed)
            {
                return;
            }
            if (pDisposing && (_singleProcessMutex != null))
            {
                try
                {
                    _singleProcessMutex.ReleaseMutex();
                }
                catch (ApplicationException)
                {
                    // The calling thread does not own the mutex, so there is nothing to release.
                }
                _singleProcessMutex.Dispose();
            }
            IsDisposed = true;
        }
    }
}
