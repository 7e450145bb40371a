using System;
using System.Runtime.InteropServices;


namespace Jam.ExtensionMethods
{
    /// <summary>
    /// This class provides extension methods for the <see cref="ValueType"/> class.
    /// </summary>
    public static class ValueTypeExtensions
    {
        /// <summary>
        /// This function copies a structure into memory and return an <see cref="IntPtr"/> to the allocated memory.
        /// </summary>
        /// <param name="pStruct">The structure to copy to memory.</param>
        /// <remarks>IMPORTANT: You must take care of freeing the memory yourself!</remarks>
        public static IntPtr ToPtr(this ValueType pStruct)
        {
            if (pStruct == null) throw new ArgumentNullException(ResourceStrings.dvr(11105));

            // Marshal.SizeOf gives the unmanaged layout size, which can differ from the managed
            // size. The caller owns the block and must release it with Marshal.FreeHGlobal.
            var pPointer = Marshal.AllocHGlobal(Marshal.SizeOf(pStruct));
            // false because the block is freshly allocated and has no old contents to release.
            Marshal.StructureToPtr(pStruct, pPointer, false);

            return pPointer;
        }
    }
}
