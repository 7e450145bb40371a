using System;
using System.Runtime.InteropServices;

namespace Jam.Security
{
    /// <summary>
    /// Win32 calls that give the window station of this process and the desktop of a thread, whose
    /// access lists are extended before a process is started as another user.
    /// </summary>
    public static class SecurityHelper
    {
        /// <summary>
        /// Returns a handle to the window station of the calling process (not to be closed).
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr GetProcessWindowStation();

        /// <summary>
        /// Returns a handle to the desktop assigned to the specified thread (not to be closed).
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr GetThreadDesktop(uint pThreadId);

        /// <summary>
        /// Returns the native identifier of the calling thread.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();
    }
}
