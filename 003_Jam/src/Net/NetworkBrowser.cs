using Jam.ComponentModel;
using Jam.Net;

using System;
using System.Runtime.InteropServices;

namespace Jam.Windows
{
    /// <summary>
    /// Lists the computers that the browser service of the network knows (Netapi32 NetServerEnum).
    /// </summary>
    public static class NetworkBrowser
    {
        /// <summary>
        /// Asks NetServerEnum to allocate one buffer large enough for all entries.
        /// </summary>
        private const int cMaxPreferredLength = -1;
        private const int cErrorMoreData = 234;
        private const int cSvTypeWorkstation = 0x00000001;
        private const int cSvTypeServer = 0x00000002;
        private const int cSvTypeDomainCtrl = 0x00000008;
        private const int cSvTypeDomainBakCtrl = 0x00000010;
        private const int cSvTypeServerNT = 0x00008000;

        /// <summary>
        /// SERVER_INFO_100, the entry of a level 100 enumeration.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ServerInfo100
        {
            public int sv100_platform_id;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string sv100_name;
        }

        /// <summary>
        /// Thread start of EnumeratingThread: enumerates all computers and hands the names to the
        /// FinishedEnumeratingDelegate of the given ThreadParameter.
        /// </summary>
        public static void EnumerateNetworkComputers(object p)
        {
            // p must be a ThreadParameter, or the cast throws InvalidCastException.
            SortableBindingList<string> lNetworkComputers = Enumerate(cSvTypeWorkstation | cSvTypeServer);
            ((ThreadParameter)p).FinishedEnumeratingDelegate(lNetworkComputers);
        }

        /// <summary>
        /// The names of the computers that run a server system or are domain controllers.
        /// </summary>
        public static SortableBindingList<string> EnumerateServers()
        {
            // Servers, domain controllers and backup domain controllers.
            return Enumerate(cSvTypeServerNT | cSvTypeDomainCtrl | cSvTypeDomainBakCtrl);
        }

        private static SortableBindingList<string> Enumerate(int pServerType)
        {
            SortableBindingList<string> lComputers = new SortableBindingList<string>();
            IntPtr lBuffer = IntPtr.Zero;
            try
            {
                int lEntriesRead;
                int lTotalEntries;
                int lResumeHandle;
                // A null server name asks the local machine; a null domain means its primary
                // domain.
                int lResult = NativeMethods.NetServerEnum(null, 100, ref lBuffer, cMaxPreferredLength,
                    out lEntriesRead, out lTotalEntries, pServerType, null, out lResumeHandle);
                // ERROR_MORE_DATA still hands over the entries read so far.
                if (lResult == 0 || lResult == cErrorMoreData)
                {
                    // The entries follow each other in one block, each lSize bytes long.
                    int lSize = Marshal.SizeOf(typeof(ServerInfo100));
                    for (int i = 0; i < lEntriesRead; i++)
                    {
                        // ToInt64 keeps the address whole on 64-bit processes.
                        IntPtr lEntry = new IntPtr(lBuffer.ToInt64() + (long)i * lSize);
                        ServerInfo100 lInfo = (ServerInfo100)Marshal.PtrToStructure(lEntry, typeof(ServerInfo100));
                        lComputers.Add(lInfo.sv100_name);
                    }
                }
            }
            catch (DllNotFoundException)
            {
                // No Netapi32 (not Windows): no browser service, so no computers are found.
            }
            catch (EntryPointNotFoundException)
            {
                // As above.
            }
            finally
            {
                // The buffer is allocated by NetServerEnum and must be released with
                // NetApiBufferFree, whatever the result was.
                if (lBuffer != IntPtr.Zero)
                {
                    NativeMethods.NetApiBufferFree(lBuffer);
                }
            }
            // Any other error code gives an empty list, not an exception.
            return lComputers;
        }
    }
}
