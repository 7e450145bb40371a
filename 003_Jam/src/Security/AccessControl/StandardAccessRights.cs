using System;
using System.Linq;

namespace Jam.Security.AccessControl
{
    // Copied from MSDN ( https://msdn.microsoft.com/en-us/library/windows/desktop/hh448449(v=vs.85).aspx )
    [Flags]
    public enum StandardAccessRights
    {
        Delete = 0x00010000,
        ReadControl = 0x00020000,
        Synchronize = 0x00100000,
        WriteDac = 0x00040000,
        WriteOwner = 0x00080000,
        /// <summary>
        /// All (0x001F0000) covers the five bits from 0x00010000 to 0x00100000; Required
        /// (0x000F0000) covers the lower four.
        /// </summary>
        All = 0x001F0000,
        Execute = 0x00020000,
        Read = 0x00020000,
        Required = 0x000F0000,
        Write = 0x00020000,
        /// <summary>
        /// ACCESS_SYSTEM_SECURITY: the right to read and change the audit rules (SACL).
        /// </summary>
        AccessSystemSecurity = 0x01000000
    }
}
