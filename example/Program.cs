using System;
using System.Diagnostics;
using System.Threading;
using Jam.Interop;
using Jam.Logging;

namespace Example
{
    // Does what a host program does with the library.
    internal static class Program
    {
        private static int Main()
        {
            // The logger of a Debug build of Jam.dll writes through System.Diagnostics.Debug.
            Trace.Listeners.Add(new ConsoleTraceListener());

            HostComObject();

            ILog lLog = LogManager.GetLogger("Example");
            lLog.Warn("The example host has started.");
            lLog.Error("An error line, written through the default logger factory.");
            return 0;
        }

        #region COM host part

        // The host's event sink: BrineFenCOMObject calls it for every exception handed over.
        private class InteropEventsSink : IInteropEvents
        {
            public void DotNetException(IDotNetCOMExceptionWrapper pException)
            {
                Console.WriteLine("Sink received on thread {0}: {1}: {2} (terminating: {3})",
                    Thread.CurrentThread.ManagedThreadId, pException.OriginalException.GetType().Name,
                    pException.Message, pException.IsTerminating);
            }
        }

        // A native host creates the object by COM activation (its public parameterless constructor)
        // and then talks to it only through its default interface.
        private static void HostComObject()
        {
            var lComObject = (IBrineFenCOMObject)Activator.CreateInstance(typeof(BrineFenCOMObject));
            lComObject.Events = new InteropEventsSink();
            lComObject.Initialize();
            Console.WriteLine("COM object initialized on thread {0}.", Thread.CurrentThread.ManagedThreadId);

            try
            {
                throw new InvalidOperationException("The host's operation failed.");
            }
            catch (Exception lException)
            {
                lComObject.HandleException(lException);
            }
        }

        #endregion
    }
}
