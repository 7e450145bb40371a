/*
 * Bit flags for keyboard input, combinable with "|"; the values match the Win32 keyboard event
 * flags.
 */
using System;

namespace Jam.Win32Wrapper
{
    [Flags]
    public enum KeyboardInputOption
    {
        ExtendedKey = 0x1,
        KeyUp = 0x2,
        Unicode = 0x4,
        ScanCode = 0x8
    }
}
