/*
 * Bit flags for loading a library module; the values match the Win32 LoadLibraryEx flags.
 */
using System;

namespace Jam.Win32Wrapper
{
    [Flags]
    public enum LoadLibraryOptions
    {
        /// <summary>
        /// Each member is a distinct power of two, listed out of numeric order, so any combination
        /// can be tested bit by bit.
        /// </summary>
        AlteredSearchPath = 0x00000008,
        IgnoreCodeAuthenticationLevel = 0x00000010,
        LoadAsDataFile = 0x00000002,
        LoadAsDataFileExclusive = 0x00000040,
        LoadAsImageResource = 0x00000020,
        SearchApplicationDirectory = 0x00000200,
        SearchDefaultDirectories = 0x00001000,
        SearchDllLoadDirectory = 0x00000100,
        SearchSystem32 = 0x00000800,
        SearchUserDirectories = 0x00000400
    }
}
