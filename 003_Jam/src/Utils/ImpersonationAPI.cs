using System.ComponentModel;

namespace Jam.Utils
{
    /// <summary>
    /// Helpers for the Win32 calls made when running or impersonating as another user.
    /// </summary>
    public static class ImpersonationAPI
    {
        /// <summary>
        /// The system's message for a Win32 error code, e.g. "Access is denied" for 5.
        /// </summary>
        public static string GetErrorMessage(int pErrorCode)
        {
            // Win32Exception looks up the system text for the code; nothing is thrown here.
            return new Win32Exception(pErrorCode).Message;
        }
    }
}
