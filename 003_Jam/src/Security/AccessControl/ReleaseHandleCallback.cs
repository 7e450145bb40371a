/*
 * Releases a native handle and returns a bool for success.
 */
using System;

namespace Jam.Security.AccessControl
{
    public delegate bool ReleaseHandleCallback(IntPtr pHandle);
}
