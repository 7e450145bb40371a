using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Jam.Tests
{
    // What several test classes set up the same way.
    internal static class TestEnvironment
    {
        /// <summary>
        /// Mono's default event log drops entries; the file-backed one (one folder per test run) keeps them.
        /// Set before the first use.
        /// </summary>
        internal static void UseFileBackedEventLog()
        {
            // A value set from outside wins. The process id keeps the folders of concurrent runs
            // apart.
            if (Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE") == null)
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE",
                    "local:" + Path.Combine(Path.GetTempPath(), "jam_eventlog_" + Process.GetCurrentProcess().Id));
        }

        /// <summary>
        /// Runs pAction with pCoreObject as BrineFen.CoreObject and puts the old one back.
        /// </summary>
        internal static void WithCoreObject(BrineFenObject pCoreObject, Action pAction)
        {
            BrineFenObject lOld = BrineFen.CoreObject;
            BrineFen.CoreObject = pCoreObject;
            try
            {
                // The old object comes back in finally, even when pAction throws.
                pAction();
            }
            finally
            {
                BrineFen.CoreObject = lOld;
            }
        }

        /// <summary>
        /// Runs pAction on an STA thread of its own that ends with it (under Mono WinForms stays bound to the
        /// first thread that used it), bounded to 60 s, and throws again what it threw.
        /// </summary>
        internal static void RunSta(Action pAction)
        {
            Exception lError = null;
            Thread lThread = new Thread(() =>
            {
                // Caught here because an exception left unhandled on a thread ends the whole
                // process.
                try { pAction(); }
                catch (Exception e) { lError = e; }
            });
            lThread.SetApartmentState(ApartmentState.STA);
            // Background, so a thread still stuck after the time-out does not keep the test
            // process alive.
            lThread.IsBackground = true;
            lThread.Start();
            // lError is only read after a successful Join, so it is never read while the thread
            // may still write it.
            Assert.True(lThread.Join(TimeSpan.FromSeconds(60)), "the thread did not finish within 60 s");
            if (lError != null)
                throw new Exception("on the test's STA thread", lError);
        }

        /// <summary>
        /// Polls pCondition until it holds or pMilliseconds pass; with pDoEvents the calling thread's
        /// messages are handled between the polls. False on time-out.
        /// </summary>
        internal static bool WaitUntil(Func<bool> pCondition, int pMilliseconds = 20000, bool pDoEvents = false)
        {
            Stopwatch lWatch = Stopwatch.StartNew();
            while (!pCondition())
            {
                // The condition is polled before the clock is checked, so even with 0 ms it is
                // asked once; the wait can overrun by one sleep plus one poll.
                if (lWatch.ElapsedMilliseconds > pMilliseconds)
                    return false;
                if (pDoEvents)
                    Application.DoEvents();
                // Shorter sleeps with message handling keep the UI responsive.
                Thread.Sleep(pDoEvents ? 10 : 50);
            }
            return true;
        }
    }
}
