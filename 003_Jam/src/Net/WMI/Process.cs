using System;
using System.Globalization;
using System.Management;

namespace Jam.Net.WMI
{
    /// <summary>
    /// Starts processes on a computer through WMI.
    /// </summary>
    public static class Process
    {
        /// <summary>
        /// Runs the command line on the host (Win32_Process.Create) and returns the method's return
        /// value: 0 when the process was started.
        /// </summary>
        public static int StartProcess(string pHost, string pCommandLine, string pUsername = null, string pPassword = null)
        {
            // Connects anew on every call; the scope is not kept.
            ManagementScope lScope = WMIConnection.Connect(pHost, @"root\cimv2", pUsername, pPassword);
            using (ManagementClass lProcessClass = new ManagementClass(lScope, new ManagementPath("Win32_Process"), new ObjectGetOptions()))
            using (ManagementBaseObject lInParams = lProcessClass.GetMethodParameters("Create"))
            {
                // The command line runs on pHost, so paths in it must exist there.
                lInParams["CommandLine"] = pCommandLine;
                using (ManagementBaseObject lOutParams = lProcessClass.InvokeMethod("Create", lInParams, null))
                {
                    // A non-zero value is returned as it is, not thrown; WMIProcessException can
                    // name it.
                    return Convert.ToInt32(lOutParams["ReturnValue"], CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
