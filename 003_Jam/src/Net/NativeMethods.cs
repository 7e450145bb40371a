/*
 * P/Invoke declarations for Netapi32: NetServerEnum fills bufptr with a buffer the system
 * allocates, and that buffer must afterwards be released with NetApiBufferFree; both return an int
 * status code.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Jam.Net
{
    public static class NativeMethods
    {
        [DllImport("Netapi32", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int NetApiBufferFree(IntPtr pBuf);

        [DllImport("Netapi32")]
        public static extern int NetServerEnum([MarshalAs(UnmanagedType.LPWStr)] string servername,
            int dwLevel, ref IntPtr bufptr, int dwPrefMaxLen, out int dwEntriesRead, out int dwTotalEntries,
            int dwServerType, [MarshalAs(UnmanagedType.LPWStr)] string domain, out int dwResumeHandle);
    }
}
