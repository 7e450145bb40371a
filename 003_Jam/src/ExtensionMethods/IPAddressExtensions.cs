namespace Jam.ExtensionMethods
{
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.CompilerServices;
    using Jam.Net;

    public static class IPAddressExtensions
    {
        private static readonly IPAddressRange PrivateAddressRange10;
        private static readonly IPAddressRange PrivateAddressRange172;
        private static readonly IPAddressRange PrivateAddressRange192;

        /// <summary>
        /// Converts an IP address into its unsigned integer representation.
        /// </summary>
        /// <param name="pIPAddress">An IP address to convert.</param>
        /// <returns>An unsigned integer representation of the IP address supplied.</returns>
        public static uint ToUint32(this IPAddress pIPAddress)
        {
            byte[] addressBytes = pIPAddress.GetAddressBytes();

            return ((uint) addressBytes[0] << 24)
                    | ((uint) addressBytes[1] << 16)
                    | ((uint) addressBytes[2] << 8)
                    | addressBytes[3];
        }

        /// <summary>
        /// Indicates whether or not an IP Address is classified as private.
        /// </summary>
        /// <returns>Returns true if the current IP address is private, otherwise, false.</returns>
        public static bool IsIPv4PrivateAddress(this IPAddress pIPAddress)
        {
            switch (pIPAddress.AddressFamily)
            {
                case AddressFamily.InterNetwork:
                {
                    if (!PrivateAddressRange10.Contains(pIPAddress) &&
                        !PrivateAddressRange172.Contains(pIPAddress) &&
                        !PrivateAddressRange192.Contains(pIPAddress))
                        return false;

                    break;
                }

                default:
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The three ranges are parsed once, before any member of this class runs, so the checks
        /// never re-parse them.
        /// </summary>
        static IPAddressExtensions()
        {
            PrivateAddressRange10 = IPAddressRange.Parse(IPAddressRange.PrivateClassA);
            PrivateAddressRange172 = IPAddressRange.Parse(IPAddressRange.PrivateClassB);
            PrivateAddressRange192 = IPAddressRange.Parse(IPAddressRange.PrivateClassC);
        }
    }
}
