using System;
using System.Globalization;
using System.Management;

namespace Jam.Net.WMI
{
    /// <summary>
    /// Reads the HKEY_LOCAL_MACHINE registry of a computer through WMI (StdRegProv).
    /// </summary>
    public static class Registry
    {
        /// <summary>
        /// StdRegProv takes hDefKey as a uint32, so the constant must stay uint.
        /// </summary>
        private const uint cHKeyLocalMachine = 0x80000002;

        /// <summary>
        /// Returns the string value pName of the key pPath, or null when the key or value is missing.
        /// </summary>
        public static string GetStringValue(string pHost, string pPath, string pName, string pUsername = null, string pPassword = null)
        {
            using (ManagementClass lRegistry = GetRegistry(pHost, pUsername, pPassword))
            using (ManagementBaseObject lInParams = lRegistry.GetMethodParameters("GetStringValue"))
            {
                // Only HKEY_LOCAL_MACHINE is read.
                lInParams["hDefKey"] = cHKeyLocalMachine;
                lInParams["sSubKeyName"] = pPath;
                lInParams["sValueName"] = pName;
                using (ManagementBaseObject lOutParams = lRegistry.InvokeMethod("GetStringValue", lInParams, null))
                {
                    // On a missing key or value StdRegProv leaves sValue unset, and the as cast
                    // turns that into null.
                    return lOutParams["sValue"] as string;
                }
            }
        }

        /// <summary>
        /// True when the key pPath exists (StdRegProv.EnumKey returns 0 only for an existing key).
        /// </summary>
        public static bool CheckIfKeyExists(string pHost, string pPath, string pUsername = null, string pPassword = null)
        {
            using (ManagementClass lRegistry = GetRegistry(pHost, pUsername, pPassword))
            using (ManagementBaseObject lInParams = lRegistry.GetMethodParameters("EnumKey"))
            {
                lInParams["hDefKey"] = cHKeyLocalMachine;
                lInParams["sSubKeyName"] = pPath;
                using (ManagementBaseObject lOutParams = lRegistry.InvokeMethod("EnumKey", lInParams, null))
                {
                    // Any non-zero code, access denied included, counts as missing.
                    return Convert.ToInt32(lOutParams["ReturnValue"], CultureInfo.InvariantCulture) == 0;
                }
            }
        }

        private static ManagementClass GetRegistry(string pHost, string pUsername, string pPassword)
        {
            // StdRegProv lives in root\default, not in root\cimv2.
            ManagementScope lScope = WMIConnection.Connect(pHost, @"root\default", pUsername, pPassword);
            return new ManagementClass(lScope, new ManagementPath("StdRegProv"), new ObjectGetOptions());
        }
    }
}
