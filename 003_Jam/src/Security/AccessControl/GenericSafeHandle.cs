/*
 * A SafeHandle whose release step is a callback supplied by the caller, with
 * NativeMethods.CloseHandle as the default. A zero handle counts as invalid, so the callback does
 * not run for it.
 */
using System.Runtime.InteropServices;

namespace Jam.Security.AccessControl
{
    public class GenericSafeHandle : SafeHandle
    {
        private readonly ReleaseHandleCallback mReleaseCallback;

        public GenericSafeHandle(nint pHandle, ReleaseHandleCallback pReleaseCallback)
            : base(System.IntPtr.Zero, true)
        {
            // The base starts from Zero and the real value is set afterwards. The callback's
            // return value becomes the release result.
            SetHandle(pHandle);
            mReleaseCallback = pReleaseCallback;
        }

        public GenericSafeHandle(nint pHandle)
            : this(pHandle, new ReleaseHandleCallback(NativeMethods.CloseHandle))
        {
        }

        public GenericSafeHandle(nint pNewHandle, GenericSafeHandle pOldHandle)
            : this(pNewHandle, pOldHandle.mReleaseCallback)
        {
            // The new handle reuses the old one's callback. Closing the old handle then releases
            // its native handle through that same callback.
            pOldHandle.Close();
        }

        public override bool IsInvalid => handle == System.IntPtr.Zero;

        protected override bool ReleaseHandle() => mReleaseCallback(handle);
    }
}
