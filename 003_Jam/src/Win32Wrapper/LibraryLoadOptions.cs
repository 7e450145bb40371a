/*
 * Resource image kinds and bit flags for loading images from files or modules.
 */
using System;

namespace Jam.Win32Wrapper
{
    public enum ResourceImageType
    {
        Bitmap = 0,
        Icon = 1,
        Cursor = 2
    }

    [Flags]
    public enum LoadImageOptions
    {
        /// <summary>
        /// Zero adds nothing when combined, so it is the result when no flag is set.
        /// </summary>
        DefaultColor = 0,
        Monochrome = 1,
        VgaColor = 128,
        LoadFromFile = 16,
        Shared = 32768,
        DefaultSize = 64,
        LoadMap3DColors = 4096,
        LoadTransparent = 32,
        CreateDibSection = 8192
    }
}
