using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Jam.Diagnostics;
using Jam.Diagnostics.Logging;
using Jam.Diagnostics.Logging.GenericLog;
using Jam.Diagnostics.Logging.GenericLog.Appender;
using Xunit;
using LogLevel = Jam.Logging.LogLevel;

namespace Jam.Tests
{
    /// <summary>
    /// The event log (SimpleWindowsEventLog) is static state shared with the diagnostics tests, hence their collection.
    /// </summary>
    [Collection("Logging")]
    public class LoggingEventLogTests
    {
        // Mono keeps the event log in files under this folder (its default one drops entries); the variable is read
        // at every EventLog use, so it is set before the first.
        static LoggingEventLogTests()
        {
            TestEnvironment.UseFileBackedEventLog();
        }

        private static EventLogEntry[] Entries()
        {
            // Reads the log the event log appenders write into.
            using (var lLog = new EventLog(SimpleWindowsEventLog.WindowsEventLog.Log))
                return lLog.Entries.Cast<EventLogEntry>().ToArray();
        }

        [Fact]
        public void EventLogAppenderWritesIntoTheProductLog()
        {
            TestEnvironment.WithCoreObject(new BrineFenObject { Product = "My App" }, () =>
            {
                // Cleared so the names asserted below are derived from this test's Product.
                EventLogAppender.LogName = null;
                EventLogAppender.LogNameAlternative = null;
                var lAppender = new EventLogAppender { LogLevel = LogLevel.Warning };
                // Below the appender's Warning level, so never written.
                lAppender.Write("info dropped", "SEC", LogLevel.Information, null);
                lAppender.Write("first", "SEC", LogLevel.Warning, null);
                lAppender.Write("second", "SEC", LogLevel.Error, null);
                // The space in "My App" is dropped from the log name.
                Assert.Equal("MyApp", EventLogAppender.LogName);
                Assert.Equal("Personal MyApp Log", EventLogAppender.LogNameAlternative);
                EventLogEntry[] lEntries = Entries();
                Assert.Contains(lEntries, e => e.EntryType == EventLogEntryType.Warning && e.Message.Contains("Message: first") && e.Message.Contains("Section: SEC"));
                Assert.Contains(lEntries, e => e.EntryType == EventLogEntryType.Error && e.Message.Contains("Message: second"));
                Assert.DoesNotContain(lEntries, e => e.Message.Contains("info dropped"));
            });
        }

        [Fact]
        public void GenericEventLogAppenderNamesTheLogAfterTheProductWithoutLogTag()
        {
            TestEnvironment.WithCoreObject(new BrineFenObject { Product = "My App" }, () =>
            {
                GenericEventLogAppender.LogName = null;
                GenericEventLogAppender.LogNameAlternative = null;
                var lLog = new GenericLog();
                lLog.AddAppender(new GenericEventLogAppender(), LogLevel.Warning);
                lLog.Write(LogLevel.Warning, "generic warning", "CAT");
                lLog.Write(LogLevel.Info, "generic info dropped", "CAT");
                Assert.Equal("MyApp", GenericEventLogAppender.LogName);
                // The generic appender's alternative is "Alt-" + name, unlike "Personal MyApp Log"
                // above.
                Assert.Equal("Alt-MyApp", GenericEventLogAppender.LogNameAlternative);
                EventLogEntry[] lEntries = Entries();
                Assert.Contains(lEntries, e => e.EntryType == EventLogEntryType.Warning && e.Message.Contains("Core = generic warning") && e.Message.Contains("Category = CAT"));
                Assert.DoesNotContain(lEntries, e => e.Message.Contains("generic info dropped"));
            });
        }
    }

    public class LoggingFileTests : IDisposable
    {
        /// <summary>
        /// A new folder per test instance, so tests never see each other's files; Dispose removes
        /// it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "jam-filelog-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        [Fact]
        public void GenericFileAppenderRotatesBySizeAndTrimsWithoutBackup()
        {
            var lLog = new GenericLog();
            // Every line is at least 7 bytes with its newline, so two never fit in 10 and each
            // write rotates; with two backups "one000" falls off.
            lLog.AddAppender(new GenericFileAppender { FilePath = Path.Combine(_folder, "log.txt"), MessageFormat = "{$message$}", BackupMode = FileBackupMode.Size, MaxFileSize = 10, MaxBackupFiles = 2 }, LogLevel.Debug);
            // No backups: past 12 bytes the file is cut down instead of rotated.
            lLog.AddAppender(new GenericFileAppender { FilePath = Path.Combine(_folder, "trim.txt"), MessageFormat = "{$message$}", BackupMode = FileBackupMode.None, MaxFileSize = 12 }, LogLevel.Debug);
            // With no backups kept, each rotation still replaces the one copy.
            lLog.AddAppender(new GenericFileAppender { FilePath = Path.Combine(_folder, "zero.txt"), MessageFormat = "{$message$}", BackupMode = FileBackupMode.Size, MaxFileSize = 4, MaxBackupFiles = 0 }, LogLevel.Debug);
            foreach (string lLine in new[] { "one", "two", "three", "four" })
            {
                lLog.Write(LogLevel.Info, lLine + "000");
            }
            Assert.StartsWith("four000", File.ReadAllText(Path.Combine(_folder, "log.txt")));
            Assert.StartsWith("three000", File.ReadAllText(Path.Combine(_folder, "log.txt.1")));
            Assert.StartsWith("two000", File.ReadAllText(Path.Combine(_folder, "log.txt.2")));
            // Only two backups are kept.
            Assert.False(File.Exists(Path.Combine(_folder, "log.txt.3")));
            string lTrim = File.ReadAllText(Path.Combine(_folder, "trim.txt"));
            Assert.DoesNotContain("three", lTrim);
            Assert.EndsWith("four000" + Environment.NewLine, lTrim);
            Assert.Equal("four000" + Environment.NewLine, File.ReadAllText(Path.Combine(_folder, "zero.txt")));
            Assert.StartsWith("three000", File.ReadAllText(Path.Combine(_folder, "zero.txt.1")));
        }

        [Fact]
        public void GenericFileAppenderKeepsADatedCopyEveryDay()
        {
            var lAppender = new GenericFileAppender { FilePath = Path.Combine(_folder, "log.txt"), MessageFormat = "{$message$}", BackupMode = FileBackupMode.EveryDay };
            lAppender.Write("yesterday", LogLevel.Info, "", null);
            // Mono on Linux reports the last write time as the creation time; set both.
            File.SetCreationTime(lAppender.FilePath, DateTime.Now.AddDays(-1));
            File.SetLastWriteTime(lAppender.FilePath, DateTime.Now.AddDays(-1));
            lAppender.Write("today", LogLevel.Info, "", null);
            Assert.Equal("today" + Environment.NewLine, File.ReadAllText(lAppender.FilePath));
            // The copy holding yesterday's line is named with today's date.
            Assert.StartsWith("yesterday", File.ReadAllText(lAppender.FilePath + "." + DateTime.Now.ToString("yyyy-MM-dd")));
        }
    }
}
