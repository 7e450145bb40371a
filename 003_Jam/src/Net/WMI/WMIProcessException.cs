using System;
using System.Globalization;

namespace Jam.Net.WMI
{
    /// <summary>
    /// Thrown when Win32_Process.Create did not start the process; the message names its return value.
    /// </summary>
    [Serializable]
    public class WMIProcessException : Exception
    {
        /// <summary>
        /// The invariant culture keeps the message the same on every machine.
        /// </summary>
        public WMIProcessException(int pReturnValue)
            : base(string.Format(CultureInfo.InvariantCulture, "The process could not be started: {0} ({1}).",
                GetReason(pReturnValue), pReturnValue))
        {
        }

        private static string GetReason(int pReturnValue)
        {
            // The codes below are return values of Win32_Process.Create.
            switch (pReturnValue)
            {
                case 2:
                    return "access denied";
                case 3:
                    return "insufficient privilege";
                case 8:
                    return "unknown failure";
                case 9:
                    return "path not found";
                case 21:
                    return "invalid parameter";
                default:
                    // 0 also lands here, because it is not a failure.
                    return "unknown return value";
            }
        }
    }
}
