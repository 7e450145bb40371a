using System.Threading;
using Jam.ServiceModel;

namespace Jam.Tests.WcfHelper
{
    /// <summary>
    /// The helper process that WcfProcessHostTests starts through WCFProcessHost: it serves IApplicationControl
    /// where WCFProcessHost.HostInstance of product "JamWcfHelper" expects it, until ShutdownApplication ends it
    /// (exit code 0). After a minute it ends by itself with exit code 1, so a failed test leaves nothing running.
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            // Product and server must match what WCFProcessHost("JamWcfHelper") expects in
            // WcfProcessHostTests.
            var lHost = new WCFServiceHost { ProductName = "JamWcfHelper", Server = "127.0.0.1" };
            lHost.AddService<IApplicationControl>(typeof(ApplicationControl));
            lHost.StartServices();

            // Exit code 1 marks a run that ShutdownApplication did not end.
            Thread.Sleep(60000);
            return 1;
        }
    }
}
