/*
 * Window station access right flags; AllAccess 0x037F is the OR of all nine single rights listed.
 */
using System;

namespace Jam.Security.AccessControl
{
    [Flags]
    public enum WindowStationAccessRights
    {
        AccessClipboard = 0x0004,
        AccessGlobalAtoms = 0x0020,
        AllAccess = 0x037F,
        CreateDesktop = 0x0008,
        Enumerate = 0x0100,
        EnumerateDesktops = 0x0001,
        ExitWindows = 0x0040,
        ReadAttributes = 0x0002,
        ReadScreen = 0x0200,
        WriteAttributes = 0x0010
    }
}
