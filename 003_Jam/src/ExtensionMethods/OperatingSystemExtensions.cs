using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Jam.ExtensionMethods
{
    public static class OperatingSystemExtensions
    {
        /// <summary>
        /// Checks if the operanting system is Windows Vista or Windows 2008 Server or above.
        /// </summary>
        /// <param name="pOs"></param>
        /// <returns></returns>
        public static bool IsVistaOrLater(this OperatingSystem pOs)
        {
            return pOs.Platform == PlatformID.Win32NT && (pOs.Version.Major >= 6);
        }

        /// <summary>
        /// Checks if the operating system is Windows 7 or Windows 2008 Server R2 or above.
        /// </summary>
        /// <param name="pOperatingSystem"></param>
        /// <returns></returns>
        public static bool IsWindows7WindowsServer2008R2OrNewer(this OperatingSystem pOperatingSystem)
        {
            switch (pOperatingSystem.Platform)
            {
                case PlatformID.Win32NT:
                    {
                        if (pOperatingSystem.Version.Major > 6
                            || (pOperatingSystem.Version.Major == 6
                                && pOperatingSystem.Version.Minor >= 1))
                            return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// pOs is ignored: the answer always describes the machine the code is running on.
        /// </summary>
        public static bool IsWindowsServer(this OperatingSystem pOs)
        {
            return IsWindowsServer();
        }

        public static bool IsWindowsServer()
        {
            return ShlwapiNative.IsServerProductType(ShlwapiNative.OS_ANYSERVER);
        }

        private static class ShlwapiNative
        {
            public const int OS_ANYSERVER = 29;

            /// <summary>
            /// The function is imported by ordinal, not by name.
            /// </summary>
            [DllImport("shlwapi.dll", SetLastError = true, EntryPoint = "#437")]
            [SecurityCritical]
            // required for operating system detection
            public static extern bool IsServerProductType(int os);
        }
    }
}
