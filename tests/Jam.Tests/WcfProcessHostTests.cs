using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Jam.ServiceModel;
using Xunit;

namespace Jam.Tests
{
    /// <summary>
    /// Starts, stops and restarts JamWcfHelper.exe (tests/WcfHelper), which Jam.Tests.csproj puts beside Jam.dll.
    /// The helper serves on WCFServiceHost's default HTTP port 8072.
    /// </summary>
    [Collection("Wcf")]
    public class WcfProcessHostTests
    {
        [Fact]
        public void N3_StopEndsTheHelperThroughShutdownApplication_AlsoAfterARestart()
        {
            var lExitCodes = new ConcurrentQueue<int>();
            // ProductName must match the helper's, or HostInstance would not point at the helper's
            // endpoint.
            using (var lProcessHost = new WCFProcessHost("JamWcfHelper") { ProductName = "JamWcfHelper" })
            {
                lProcessHost.HostInstance.Server = "127.0.0.1";
                lProcessHost.HostInstance.WcfBinding.SendTimeout = TimeSpan.FromSeconds(20);

                for (var lRound = 0; lRound < 2; lRound++)
                {
                    Assert.True(lProcessHost.StartHostProcess());
                    Assert.True(lProcessHost.IsHostProcessRunning);
                    // Subscribed only in the first round; expecting two exit codes means the
                    // subscription carries over to the restarted process.
                    if (lRound == 0)
                        lProcessHost.OnHostProcessExited += (s, e) => lExitCodes.Enqueue(((Process)s).ExitCode);

                    Assert.True(lProcessHost.StopHostProcess());
                    Assert.False(lProcessHost.IsHostProcessRunning);
                }

                // Exit notices can arrive after StopHostProcess returns; wait at most 50 × 100 ms
                // = 5 s.
                for (var lWait = 0; lWait < 50 && lExitCodes.Count < 2; lWait++)
                    Thread.Sleep(100);
            }

            // Exit code 0: ended by ShutdownApplication, not killed and not timed out.
            Assert.Equal(new[] { 0, 0 }, lExitCodes.ToArray());
        }
    }
}
