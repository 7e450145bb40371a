using System;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security;

namespace Jam.Win32Wrapper
{
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId="Jam")]
    [CLSCompliant(false)]
    public static class IconExtractor
    {
        public static Icon GetIcon(string path, IconType type)
        {
            SHFILEINFO psfi = new SHFILEINFO();
            Win32Api.SHGetFileInfo(path, 0, ref psfi, (uint)Marshal.SizeOf(psfi), (uint)type);
            return Icon.FromHandle(psfi.hIcon);
        }

        public static Image GetImage(string path, IconType type)
        {
            return GetIcon(path, type).ToBitmap();
        }

        public static Icon GetLargeIcon(string path)
        {
            return GetIcon(path, IconType.LargeIcon);
        }

        public static Icon GetSmallIcon(string path)
        {
            return GetIcon(path, IconType.SmallIcon);
        }
    }
}
