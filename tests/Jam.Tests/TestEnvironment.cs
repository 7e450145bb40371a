using System;
using System.Diagnostics;
using System.IO;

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
                pAction();
            }
            finally
            {
                BrineFen.CoreObject = lOld;
            }
        }
    }
}
