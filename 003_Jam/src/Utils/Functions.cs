using System;
using System.Security.Principal;

namespace Jam.Utils
{
    /// <summary>
    /// Small general helpers.
    /// </summary>
    public static class Functions
    {
        /// <summary>
        /// A new array holding pFirst followed by pSecond.
        /// </summary>
        public static byte[] ConcatArrays(byte[] pFirst, byte[] pSecond)
        {
            var lResult = new byte[pFirst.Length + pSecond.Length];
            Buffer.BlockCopy(pFirst, 0, lResult, 0, pFirst.Length);
            // The second array starts right after the first: with lengths 3 and 2 it fills indexes
            // 3 and 4.
            Buffer.BlockCopy(pSecond, 0, lResult, pFirst.Length, pSecond.Length);
            return lResult;
        }

        /// <summary>
        /// True when the current user is in the Administrators role.
        /// </summary>
        public static bool IsAdmin()
        {
            // The identity holds a token handle, so it is disposed once the role check is done.
            using (WindowsIdentity lIdentity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(lIdentity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}
