/*
 * Registry access mask flags: single rights 0x0001 to 0x0020, WOW64 view bits, and composite
 * masks. WOW64_Res (0x0300) ORs both WOW64 bits, and Read and Execute share one value, 0x00020019.
 */
using System;
using System.Linq;

namespace Jam.ExtensionMethods
{
    // Copied from https://msdn.microsoft.com/en-us/library/system.security.accesscontrol.registryrights(v=vs.110).aspx
    [Flags]
    public enum RegSAM
    {
        QueryValue = 0x0001,
        SetValue = 0x0002,
        CreateSubKey = 0x0004,
        EnumerateSubKeys = 0x0008,
        Notify = 0x0010,
        CreateLink = 0x0020,
        WOW64_32Key = 0x0200,
        WOW64_64Key = 0x0100,
        WOW64_Res = 0x0300,
        Read = 0x00020019,
        Write = 0x00020006,
        Execute = 0x00020019,
        AllAccess = 0x000f003f
    }
}
