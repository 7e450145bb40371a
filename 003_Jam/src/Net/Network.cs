using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace Jam.Net
{
    /// <summary>
    /// Tells whether a host name or address means this machine.
    /// </summary>
    public static class Network
    {
        /// <summary>
        /// The name of this machine.
        /// </summary>
        public static string LocalHost
        {
            get { return Environment.MachineName; }
        }

        /// <summary>
        /// True for an empty host, "localhost", ".", a loopback address, this machine's name or
        /// full name, and the addresses of its network interfaces. A leading \\ is ignored.
        /// </summary>
        public static bool IsLocalHost(string pHost)
        {
            if (string.IsNullOrEmpty(pHost))
            {
                return true;
            }

            // "\\PC1" and "PC1 " both become "PC1".
            string lHost = pHost.TrimStart('\\').Trim();
            // Nothing but backslashes and spaces counts as this machine, like an empty host.
            if (lHost.Length == 0 || lHost == "."
                || string.Equals(lHost, "localhost", StringComparison.OrdinalIgnoreCase)
                || string.Equals(lHost, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            IPGlobalProperties lProperties = IPGlobalProperties.GetIPGlobalProperties();
            // The full name is only built when a domain is set, so "name." never matches.
            if (string.Equals(lHost, lProperties.HostName, StringComparison.OrdinalIgnoreCase)
                || (!string.IsNullOrEmpty(lProperties.DomainName)
                    && string.Equals(lHost, lProperties.HostName + "." + lProperties.DomainName, StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }

            IPAddress lAddress;
            // Any other name is not resolved through DNS and counts as remote.
            if (!IPAddress.TryParse(lHost, out lAddress))
            {
                return false;
            }

            if (IPAddress.IsLoopback(lAddress))
            {
                return true;
            }

            // Compares with every unicast address of every interface, down interfaces included.
            return NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(i => i.GetIPProperties().UnicastAddresses)
                .Any(a => a.Address.Equals(lAddress));
        }
    }
}
