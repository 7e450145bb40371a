using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Jam.Diagnostics;
using Jam.Diagnostics.Logging.WindowsEventLog;
using Jam.Diagnostics.Testsuite;
using Jam.Diagnostics.Testsuite.Interfaces;
using Jam.Diagnostics.Testsuite.Results;
using Jam.Diagnostics.Testsuite.Tests.FileSystem;
using Jam.Diagnostics.Testsuite.Tests.Network;
using Jam.Diagnostics.Testsuite.Tests.OperatingSystem;
using Jam.Diagnostics.Testsuite.TestSuites;
using Jam.Diagnostics.Testsuite.Utils;
using Microsoft.Win32;
using Xunit;

namespace Jam.Tests
{
    public class DiagnosticsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, which
        /// Dispose removes.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "jamdiag_" + Guid.NewGuid().ToString("N"));

        public DiagnosticsTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string NewFile(string pName)
        {
            string lPath = Path.Combine(_dir, pName);
            File.WriteAllText(lPath, "x");
            return lPath;
        }

        /// <summary>A recurring test whose outcome the test sets.</summary>
        private class DiskCheck : DiagnosticRecurringTestBase
        {
            private readonly DiagnosticTestState _state;

            /// <summary>
            /// The history file carries the outcomes from one instance to the next. The 2 shows in
            /// the messages as "of 2 times".
            /// </summary>
            public DiskCheck(string pFile, DiagnosticTestState pState) : base(pFile, 2, false)
            {
                _state = pState;
            }

            public override IDiagnosticTestResult Execute()
            {
                return new DiagnosticDefaultTestResult(_state, "disk full");
            }
        }

        [Fact]
        public void SuiteReportsTheWorstStateAndTheCounts()
        {
            bool lFailureReacted = false;
            var lSuite = new DiagnosticTestSuiteBase();
            lSuite.RegisterTest(new FileExistsTest(NewFile("a.txt")));
            // An empty path counts as a warning and a missing file as a failure, which runs
            // FailureReaction. The three tests therefore give one of each.
            lSuite.RegisterTest(new FileExistsTest(string.Empty));
            lSuite.RegisterTest(new FileExistsTest(Path.Combine(_dir, "missing.txt")) { FailureReaction = () => lFailureReacted = true });

            DiagnosticWorkerResult lResult = lSuite.ExecuteAllTests();

            Assert.Equal(DiagnosticTestState.Failure, lResult.State);
            Assert.Equal("3 tests: 1 passed, 1 warnings, 1 failed, 0 not executed", lResult.Message);
            Assert.True(lFailureReacted);
        }

        [Theory]
        [InlineData(DiagnosticBreakBehaviour.AlwaysContinue, 4)]
        [InlineData(DiagnosticBreakBehaviour.BreakOnWarning, 2)]
        [InlineData(DiagnosticBreakBehaviour.BreakOnError, 3)]
        public void SuiteStopsAsItsBreakBehaviourSays(DiagnosticBreakBehaviour pBehaviour, int pRun)
        {
            string lFile = NewFile("a.txt");
            var lSuite = new DiagnosticTestSuiteBase { BreakBehaviour = pBehaviour };
            // The outcomes in order are success, warning (null path), failure, success. The test
            // that causes the break is still counted: on a warning 2 results, on an error 3,
            // otherwise 4.
            lSuite.RegisterTests(new IDiagnosticExecutable[]
            {
                new FileExistsTest(lFile), new FileExistsTest(null), new FileExistsTest(lFile + ".no"), new FileExistsTest(lFile)
            });

            Assert.Equal(pRun, lSuite.ExecuteAllTests().TestResults.Count);
        }

        [Fact]
        public void FileSuiteChecksExistenceAndAccessOfEachFile()
        {
            // FileTestFlags.All gives two tests per file, existence then access, so two files make
            // 4 tests and the missing file fails both.
            var lSuite = new FileTestSuite(new[] { NewFile("there.txt"), Path.Combine(_dir, "gone.txt") }, FileTestFlags.All);

            DiagnosticWorkerResult lResult = lSuite.ExecuteAllTests();

            Assert.Equal(DiagnosticTestState.Failure, lResult.State);
            Assert.Equal("4 tests: 2 passed, 0 warnings, 2 failed, 0 not executed", lResult.Message);
            Assert.Equal("File Access", ((IDiagnosticTest)lSuite.Tests[1]).Name);
        }

        [Fact]
        public void FreeDiskspaceTestComparesTheDriveWithTheMinimum()
        {
            string lDrive = Path.GetPathRoot(_dir);

            IDiagnosticTestResult lEnough = new FreeDiskspaceTest(lDrive, 0).ExecuteTest();
            IDiagnosticTestResult lShort = new FreeDiskspaceTest(lDrive, long.MaxValue).ExecuteTest();
            // A minimum of 0 passes, while long.MaxValue cannot be met and gives only a Warning.
            // An unknown drive is a Failure, and its name is shown with a separator added.
            IDiagnosticTestResult lMissing = new FreeDiskspaceTest("NoSuchDrive", 0).ExecuteTest();

            Assert.Equal(DiagnosticTestState.Success, lEnough.State);
            Assert.Contains("on drive " + lDrive + ", needed 0B", lEnough.Message);
            Assert.Equal(DiagnosticTestState.Warning, lShort.State);
            Assert.Equal(DiagnosticTestState.Failure, lMissing.State);
            Assert.Equal("Drive NoSuchDrive" + Path.DirectorySeparatorChar + " not available", lMissing.Message);
        }

        [Fact]
        public void PortTestsReportAListeningPortAsUsed()
        {
            IPAddress lLocalHost = Dns.GetHostAddresses("LocalHost")[0];
            // Port 0 lets the system pick a free port.
            var lListener = new TcpListener(lLocalHost, 0);
            lListener.Start();
            int lPort = ((IPEndPoint)lListener.LocalEndpoint).Port;
            DiagnosticWorkerResult lUsed;
            try
            {
                // This must run while the listener is open. The same port counts as free once the
                // listener has stopped.
                lUsed = new ImportantPortTests(lPort).ExecuteAllTests();
            }
            finally
            {
                lListener.Stop();
            }
            DiagnosticWorkerResult lFree = new ImportantPortTests(lPort).ExecuteAllTests();

            Assert.Equal(DiagnosticTestState.Failure, lUsed.State);
            // The message names the first address that LocalHost resolves to.
            Assert.Equal("Port " + lPort + " on " + lLocalHost + " is used", lUsed.TestResults[0].Message);
            Assert.Equal(DiagnosticTestState.Success, lFree.State);
        }

        [Fact]
        public void PortTestConnectsWithTheAddressFamilyOfTheHost()
        {
            // Without IPv6 support there is nothing to test.
            if (!Socket.OSSupportsIPv6)
                return;
            // The listener is on the IPv6 loopback only, so the port shows as used only if the
            // test connects over IPv6.
            var lListener = new TcpListener(IPAddress.IPv6Loopback, 0);
            lListener.Start();
            try
            {
                int lPort = ((IPEndPoint)lListener.LocalEndpoint).Port;
                Assert.Equal(DiagnosticTestState.Failure, new PortAvailableTest(lPort, IPAddress.IPv6Loopback).ExecuteTest().State);
            }
            finally
            {
                lListener.Stop();
            }
        }

        // RebootPendingTest runs: the registry is kept in files under Mono.
        [Fact]
        public void RebootPendingTestReadsThePendingFileRenames()
        {
            const string cKey = @"SYSTEM\CurrentControlSet\Control\Session Manager";
            IDiagnosticTestResult lNone = new RebootPendingTest().ExecuteTest();
            // One rename entry plus an empty string is written. The value is deleted again in
            // finally, so later runs see none.
            using (RegistryKey lKey = Registry.LocalMachine.CreateSubKey(cKey))
                lKey.SetValue("PendingFileRenameOperations", new[] { @"\??\C:\old.dll", string.Empty }, RegistryValueKind.MultiString);
            IDiagnosticTestResult lPending;
            try
            {
                lPending = new RebootPendingTest().ExecuteTest();
            }
            finally
            {
                using (RegistryKey lKey = Registry.LocalMachine.OpenSubKey(cKey, true))
                    lKey.DeleteValue("PendingFileRenameOperations");
            }

            Assert.Equal(DiagnosticTestState.Success, lNone.State);
            Assert.Equal("No reboot is needed", lNone.Message);
            Assert.Equal(DiagnosticTestState.Failure, lPending.State);
            Assert.Equal("A reboot is pending", lPending.Message);
        }

        [Fact]
        public void RecurringTestWarnsUntilTheThresholdIsPassed()
        {
            string lHistory = Path.Combine(_dir, "history.xml");

            // A new instance each time, as in a program started again: the history comes from the file.
            IDiagnosticTestResult[] lResults = Enumerable.Range(0, 3)
                .Select(i => new DiskCheck(lHistory, DiagnosticTestState.Failure).ExecuteTest()).ToArray();

            // After three failures in a row, the first two are warnings and the third passes the
            // threshold of 2.
            Assert.Equal(new[] { DiagnosticTestState.Warning, DiagnosticTestState.Warning, DiagnosticTestState.Failure },
                lResults.Select(r => r.State).ToArray());
            Assert.Equal("Failed 1 of 2 times: disk full", lResults[0].Message);
            Assert.Equal("Failure threshold exceeded: disk full", lResults[2].Message);
        }

        [Fact]
        public void RecurringTestStartsCountingAgainAfterASuccess()
        {
            string lHistory = Path.Combine(_dir, "history.xml");

            new DiskCheck(lHistory, DiagnosticTestState.Failure).ExecuteTest();
            new DiskCheck(lHistory, DiagnosticTestState.Failure).ExecuteTest();
            IDiagnosticTestResult lSuccess = new DiskCheck(lHistory, DiagnosticTestState.Success).ExecuteTest();
            // The success clears the history, so the next failure counts as the first again.
            IDiagnosticTestResult lAfter = new DiskCheck(lHistory, DiagnosticTestState.Failure).ExecuteTest();

            Assert.Equal(DiagnosticTestState.Success, lSuccess.State);
            Assert.Equal("Failed 1 of 2 times: disk full", lAfter.Message);
        }

        [Fact]
        public void EntryTypesMapToEventLogLevels()
        {
            // Error maps up to Critical and FailureAudit to Error, while SuccessAudit counts as
            // Information.
            Assert.Equal(EventLogLevel.Critical, EventLogEntryType.Error.ConvertToEventLogLevel());
            Assert.Equal(EventLogLevel.Error, EventLogEntryType.FailureAudit.ConvertToEventLogLevel());
            Assert.Equal(EventLogLevel.Warning, EventLogEntryType.Warning.ConvertToEventLogLevel());
            Assert.Equal(EventLogLevel.Information, EventLogEntryType.SuccessAudit.ConvertToEventLogLevel());
        }

        [Fact]
        public void EventLogSourcesAreListedSortedFromTheRegistry()
        {
            const string cLog = @"SYSTEM\CurrentControlSet\Services\EventLog\jamdiagtestlog";
            // Sources are subkeys of a log's key under EventLog. zeta is created first to show
            // that the listing sorts, and the whole log key is removed in finally.
            Registry.LocalMachine.CreateSubKey(cLog + @"\zeta").Close();
            Registry.LocalMachine.CreateSubKey(cLog + @"\alpha").Close();
            try
            {
                var lSources = EventLogEx.GetSources().ToList();

                Assert.True(lSources.IndexOf("alpha") >= 0 && lSources.IndexOf("alpha") < lSources.IndexOf("zeta"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(cLog);
            }
        }
    }

    /// <summary>
    /// The event log is static state shared with the logging appenders, hence their collection.
    /// </summary>
    [Collection("Logging")]
    public class DiagnosticsEventLogTests
    {
        /// <summary>A typed record as a program declares it.</summary>
        public class DiskRecord : LogObjectAdapterWindowsEventLog
        {
            public string Drive { get; set; }
        }

        public DiagnosticsEventLogTests()
        {
            UseFileBackedEventLog();
        }

        /// <summary>
        /// The file-backed event log, and a log name as a program gives one. Set before the first use.
        /// </summary>
        internal static void UseFileBackedEventLog()
        {
            TestEnvironment.UseFileBackedEventLog();
            // A name set earlier is kept, and only an empty one gets the default.
            if (string.IsNullOrEmpty(SimpleWindowsEventLog.Name))
                SimpleWindowsEventLog.Name = "MyApp";
        }

        internal static EventLogEntry[] Entries(string pLog)
        {
            using (var lLog = new EventLog(pLog))
                return lLog.Entries.Cast<EventLogEntry>().ToArray();
        }

        [Fact]
        public void SimpleEventLogWritesToTheProductLogAndErrorsAlsoToApplication()
        {
            string lText = "text " + Guid.NewGuid();
            string lError = "failed " + Guid.NewGuid();

            SimpleWindowsEventLog.Write(lText, EventLogEntryType.Warning);
            SimpleWindowsEventLog.Write(lError, EventLogEntryType.Error);

            EventLogEntry[] lProduct = Entries(SimpleWindowsEventLog.WindowsEventLog.Log);
            Assert.Contains(lProduct, e => e.Message == lText && e.EntryType == EventLogEntryType.Warning);
            Assert.Contains(lProduct, e => e.Message == lError);
            // Only the error is expected in Application as well.
            Assert.Contains(Entries("Application"), e => e.Message == lError && e.EntryType == EventLogEntryType.Error);
        }

        [Fact]
        public void TypedRecordIsCutTo500CharactersAndItsDataReadBack()
        {
            // The GUID's 36 characters make the message unique. With the 600 x's it is 636
            // characters long, and the entry is cut to 500.
            string lMessage = Guid.NewGuid() + new string('x', 600);

            LogObjectBaseWindowsEventLog<DiskRecord>.Write("Disk", lMessage, new DiskRecord { Drive = "C:" },
                EventLogEntryType.Warning, LogLevel.Detailed);

            // The entry is found by its GUID prefix because the entry's text is cut.
            EventLogEntry lEntry = Entries(SimpleWindowsEventLog.WindowsEventLog.Log)
                .Single(e => e.Message.StartsWith(lMessage.Substring(0, 36)));
            var lRead = new LogObjectBaseWindowsEventLog<DiskRecord>(lEntry);
            Assert.Equal(500, lEntry.Message.Length);
            Assert.Equal(LogObjectBaseWindowsEventLog<DiskRecord>.GetEventSourceID("Disk"), lEntry.InstanceId);
            Assert.Equal("C:", lRead.Data.Drive);
            // The full message comes back from the record's data, not from the cut text.
            Assert.Equal(lMessage, lRead.EventMessage);

            // An entry whose bytes another program wrote is read by its text.
            string lForeign = "foreign " + Guid.NewGuid();
            // These bytes are not in the record's form, so Data stays null and the text is used
            // instead.
            SimpleWindowsEventLog.WindowsEventLog.WriteEntry(lForeign, EventLogEntryType.Information, 0, 0, new byte[] { 1, 2, 3 });
            var lOther = new LogObjectBaseWindowsEventLog<DiskRecord>(Entries(SimpleWindowsEventLog.WindowsEventLog.Log).Single(e => e.Message == lForeign));
            Assert.Null(lOther.Data);
            Assert.Equal(lForeign, lOther.EventMessage);
        }

        [Fact]
        public void EventLogListLoadsTheEntriesNewestFirst()
        {
            string lFirst = "first " + Guid.NewGuid();
            string lSecond = "second " + Guid.NewGuid();
            LogObjectBaseWindowsEventLog<DiskRecord>.Write("Disk", lFirst, new DiskRecord { Drive = "C:" }, EventLogEntryType.Warning, LogLevel.Detailed);
            LogObjectBaseWindowsEventLog<DiskRecord>.Write("Disk", lSecond, new DiskRecord { Drive = "D:" }, EventLogEntryType.Error, LogLevel.Detailed);

            LogListBaseWindowsEventLog<DiskRecord> lList = LogListBaseWindowsEventLog<DiskRecord>.Instance;
            lList.Refresh();
            // Refresh loads on a background thread. The loop waits at most 100 × 50 ms = 5 s for
            // it to stop.
            for (int i = 0; i < 100 && lList.InitBgThreadState != System.Threading.ThreadState.Stopped; i++)
                System.Threading.Thread.Sleep(50);

            Assert.Equal(SimpleWindowsEventLog.WindowsEventLog.Entries.Count, lList.Count);
            int lAt = lList.ToList().FindIndex(r => r.LogMessage == lSecond);
            Assert.True(lAt >= 0);
            // Newest first, so the second write comes just before the first in the list.
            Assert.Equal(lFirst, lList[lAt + 1].LogMessage);
            Assert.Equal("D:", lList[lAt].Drive);
            Assert.Equal(EventLogEntryType.Error, lList[lAt].LogType);
            Assert.True(DateTime.Now - lList[lAt].LogTime < TimeSpan.FromMinutes(5));
            Assert.Equal(LogObjectBaseWindowsEventLog<DiskRecord>.GetEventSourceID("Disk"), lList[lAt].InstanceId);
        }
    }
}
