/*
 * Copies the unmanaged data at a pointer into a new managed T using Marshal.
 */
namespace Jam.ExtensionMethods
{
    public static class IntPtrExtensions
    {
        public static T ToStructure<T>(this System.IntPtr pIntPtr)
        {
            return (T) System.Runtime.InteropServices.Marshal.PtrToStructure(pIntPtr, typeof(T));
        }
    }
}
