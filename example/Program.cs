using System;
using System.Diagnostics;
using Jam.Logging;

namespace Example
{
    // Does what a host program does with the library.
    internal static partial class Program
    {
        private static int Main()
        {
            // The logger of a Debug build of Jam.dll writes through System.Diagnostics.Debug.
            Trace.Listeners.Add(new ConsoleTraceListener());

            // Product data and kernel start-up (Program.BrineFen.cs).
            StartKernel();

            // A native host's use of the COM object (Program.COM.cs).
            HostComObject();

            ILog lLog = LogManager.GetLogger("Example");
            lLog.Warn("The example host has started.");
            lLog.Error("An error line, written through the default logger factory.");
            return 0;
        }

        static partial void StartKernel();

        static partial void HostComObject();
    }
}
