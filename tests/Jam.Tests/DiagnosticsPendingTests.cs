// Not yet compiled (see Jam.Tests.csproj): DiagnosticRecurringTestBase and LogObjectBaseWindowsEventLog need
// ReflectionUtils/ObjectExtensions/TExtensions in the build (they wait for XmlFileSettingsProviderEx, GAPS M), and
// LogObjectAdapterWindowsEventLog/LogListBaseWindowsEventLog need LocalizedDescriptionAttribute and SortableBindingList
// (GAPS C/D). Delete the Compile Remove line there once they are in.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Jam.Diagnostics;
using Jam.Diagnostics.Testsuite;
using Jam.Diagnostics.Testsuite.Interfaces;
using Jam.Diagnostics.Testsuite.Results;
using Jam.Diagnostics.Testsuite.Utils;
using Xunit;

namespace Jam.Tests
{
    public class DiagnosticsRecurringTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "jamdiag_" + Guid.NewGuid().ToString("N"));

        public DiagnosticsRecurringTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>A recurring test whose outcome the test sets.</summary>
        private class DiskCheck : DiagnosticRecurringTestBase
        {
            private readonly DiagnosticTestState _state;

            public DiskCheck(string pFile, DiagnosticTestState pState) : base(pFile, 2, false)
            {
                _state = pState;
            }

            public override IDiagnosticTestResult Execute()
            {
                return new DiagnosticDefaultTestResult(_state, "disk full");
            }
        }

        // G8
        [Fact]
        public void RecurringTestWarnsUntilTheThresholdIsPassed()
        {
            string lHistory = Path.Combine(_dir, "history.xml");

            // A new instance each time, as in a program started again: the history comes from the file.
            IDiagnosticTestResult[] lResults = Enumerable.Range(0, 3)
                .Select(i => new DiskCheck(lHistory, DiagnosticTestState.Failure).ExecuteTest()).ToArray();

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
            IDiagnosticTestResult lAfter = new DiskCheck(lHistory, DiagnosticTestState.Failure).ExecuteTest();

            Assert.Equal(DiagnosticTestState.Success, lSuccess.State);
            Assert.Equal("Failed 1 of 2 times: disk full", lAfter.Message);
        }
    }

    [Collection("Logging")]
    public class DiagnosticsTypedEventLogTests
    {
        /// <summary>A typed record as a program declares it.</summary>
        public class DiskRecord : LogObjectAdapterWindowsEventLog
        {
            public string Drive { get; set; }
        }

        public DiagnosticsTypedEventLogTests()
        {
            DiagnosticsEventLogTests.UseFileBackedEventLog();
        }

        // G10
        [Fact]
        public void TypedRecordIsCutTo500CharactersAndItsDataReadBack()
        {
            string lMessage = Guid.NewGuid() + new string('x', 600);

            LogObjectBaseWindowsEventLog<DiskRecord>.Write("Disk", lMessage, new DiskRecord { Drive = "C:" },
                EventLogEntryType.Warning, LogLevel.Detailed);

            EventLogEntry lEntry = DiagnosticsEventLogTests.Entries(SimpleWindowsEventLog.WindowsEventLog.Log)
                .Single(e => e.Message.StartsWith(lMessage.Substring(0, 36)));
            var lRead = new LogObjectBaseWindowsEventLog<DiskRecord>(lEntry);
            Assert.Equal(500, lEntry.Message.Length);
            Assert.Equal(LogObjectBaseWindowsEventLog<DiskRecord>.GetEventSourceID("Disk"), lEntry.InstanceId);
            Assert.Equal("C:", lRead.Data.Drive);
            Assert.Equal(lMessage, lRead.EventMessage);
        }

        // G15
        [Fact]
        public void EventLogListLoadsTheEntriesNewestFirst()
        {
            string lFirst = "first " + Guid.NewGuid();
            string lSecond = "second " + Guid.NewGuid();
            LogObjectBaseWindowsEventLog<DiskRecord>.Write("Disk", lFirst, new DiskRecord { Drive = "C:" }, EventLogEntryType.Warning, LogLevel.Detailed);
            LogObjectBaseWindowsEventLog<DiskRecord>.Write("Disk", lSecond, new DiskRecord { Drive = "D:" }, EventLogEntryType.Error, LogLevel.Detailed);

            LogListBaseWindowsEventLog<DiskRecord> lList = LogListBaseWindowsEventLog<DiskRecord>.Instance;
            lList.Refresh();
            for (int i = 0; i < 100 && lList.InitBgThreadState != System.Threading.ThreadState.Stopped; i++)
                System.Threading.Thread.Sleep(50);

            Assert.Equal(SimpleWindowsEventLog.WindowsEventLog.Entries.Count, lList.Count);
            int lAt = lList.ToList().FindIndex(r => r.LogMessage == lSecond);
            Assert.True(lAt >= 0);
            Assert.Equal(lFirst, lList[lAt + 1].LogMessage);
            Assert.Equal("D:", lList[lAt].Drive);
            Assert.Equal(EventLogEntryType.Error, lList[lAt].LogType);
            Assert.Equal(LogObjectBaseWindowsEventLog<DiskRecord>.GetEventSourceID("Disk"), lList[lAt].InstanceId);
        }
    }
}
