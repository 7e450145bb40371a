/*
 * Bit flags for access rights on a desktop object.
 */
using System;

namespace Jam.Security.AccessControl
{
    [Flags]
    public enum DesktopAccessRights
    {
        /// <summary>
        /// ORs all nine single rights, 0x0001 through 0x0100, which gives 0x01FF; members may name
        /// ones declared later.
        /// </summary>
        AllAccess = (ReadObjects | WriteObjects | CreateWindow | CreateMenu | HookControl | JournalRecord |
            JournalPlayback | Enumerate | SwitchDesktop),
        CreateMenu = 0x0004,
        CreateWindow = 0x0002,
        Enumerate = 0x0040,
        HookControl = 0x0008,
        JournalPlayback = 0x0020,
        JournalRecord = 0x0010,
        ReadObjects = 0x0001,
        SwitchDesktop = 0x0100,
        WriteObjects = 0x0080
    }
}
