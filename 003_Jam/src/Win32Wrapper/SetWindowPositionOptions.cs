/*
 * Window positioning flags as bit values, meant to be combined with bitwise OR into one options
 * value.
 */
using System;

namespace Jam.Win32Wrapper
{
    [Flags()]
    public enum SetWindowPositionOptions
    {
        AsynchronousWindowPosition = 0x4000,
        DeferErase = 0x2000,
        DrawFrame = 0x0020,
        /// <summary>
        /// Same bit as DrawFrame, so the two names are interchangeable; NoChangeOwnerZOrder and
        /// NoReposition likewise share 0x0200.
        /// </summary>
        FrameChanged = 0x0020,
        HideWindow = 0x0080,
        NoActivate = 0x0010,
        NoCopyBits = 0x0100,
        IgnoreMove = 0x0002,
        NoChangeOwnerZOrder = 0x0200,
        NoRedraw = 0x0008,
        NoReposition = 0x0200,
        NoSendChangingEvent = 0x0400,
        IgnoreResize = 0x0001,
        IgnoreZOrder = 0x0004,
        ShowWindow = 0x0040
    }
}
