/*
 * Gets the shell icon for a file path with SHGetFileInfo, copies it into a managed Icon and
 * destroys the native handle. The other methods are shortcuts that choose the IconType or convert
 * the result to a bitmap.
 */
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
            // The IconType value is passed unchanged as SHGetFileInfo's flags argument.
            // Marshal.SizeOf gives the struct size the API expects.
            SHFILEINFO psfi = new SHFILEINFO();
            Win32Api.SHGetFileInfo(path, 0, ref psfi, (uint)Marshal.SizeOf(psfi), (uint)type);
            // FromHandle does not own the handle. Clone yields an icon independent of psfi.hIcon,
            // which is what lets DestroyIcon run on the next line.
            Icon icon = (Icon)Icon.FromHandle(psfi.hIcon).Clone();
            DestroyIcon(psfi.hIcon);
            return icon;
        }

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        public static Image GetImage(string path, IconType type)
        {
            // The temporary icon is disposed after ToBitmap, because the returned bitmap does not
            // need it.
            using (var icon = GetIcon(path, type))
            {
                return icon.ToBitmap();
            }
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
