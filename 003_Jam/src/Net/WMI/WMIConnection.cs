using System.Management;

namespace Jam.Net.WMI
{
    /// <summary>
    /// Opens the WMI namespaces of a computer, with the given account or, without one, as the
    /// calling user.
    /// </summary>
    internal static class WMIConnection
    {
        internal static ManagementScope Connect(string pHost, string pNamespace, string pUsername, string pPassword)
        {
            ConnectionOptions lOptions = new ConnectionOptions();
            // Impersonate lets the provider act with the caller's identity on the target machine.
            lOptions.Impersonation = ImpersonationLevel.Impersonate;
            lOptions.EnablePrivileges = true;
            // Without a user name the connection runs as the calling user, and the password is
            // ignored.
            if (!string.IsNullOrEmpty(pUsername))
            {
                lOptions.Username = pUsername;
                lOptions.Password = pPassword;
            }

            // For host "PC1" and root\cimv2 this gives \\PC1\root\cimv2.
            ManagementScope lScope = new ManagementScope(@"\\" + pHost + @"\" + pNamespace, lOptions);
            // Connects here so that a wrong host or account throws at once.
            lScope.Connect();
            return lScope;
        }
    }
}
