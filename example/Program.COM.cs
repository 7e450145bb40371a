using System;
using System.Threading;
using Jam.Interop;

namespace Example
{
    internal static partial class Program
    {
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
        static partial void HostComObject()
        {
            var lComObject = (IBrineFenCOMObject)Activator.CreateInstance(typeof(BrineFenCOMObject));
            lComObject.Events = new InteropEventsSink();
            lComObject.Initialize();
            Console.WriteLine("COM object initialized on thread {0} for {1} {2}.",
                Thread.CurrentThread.ManagedThreadId, lComObject.Product, lComObject.VersionStr);

            try
            {
                throw new InvalidOperationException("The host's operation failed.");
            }
            catch (Exception lException)
            {
                lComObject.HandleException(lException);
            }
        }
    }
}
