using System;
using System.Diagnostics;
using System.IO;
using Jam.Diagnostics.Logging;
using Jam.Diagnostics.Logging.GenericLog.Appender;
using Jam.Logging;
using Xunit;
using LogLevel = Jam.Logging.LogLevel;

namespace Jam.Tests
{
    [Collection("Logging")]
    public class LoggingTests
    {
        private static string Capture(System.Action pAction)
        {
            var lWriter = new StringWriter();
            var lListener = new TextWriterTraceListener(lWriter);
            Trace.Listeners.Add(lListener);
            try { pAction(); lListener.Flush(); }
            finally { Trace.Listeners.Remove(lListener); }
            return lWriter.ToString();
        }

        // Runs pAction with Console.Out and Console.Error redirected; returns both texts.
        private static (string Out, string Error) CaptureConsole(System.Action pAction)
        {
            TextWriter lOut = Console.Out, lError = Console.Error;
            var lNewOut = new StringWriter();
            var lNewError = new StringWriter();
            Console.SetOut(lNewOut);
            Console.SetError(lNewError);
            try { pAction(); }
            finally { Console.SetOut(lOut); Console.SetError(lError); }
            return (lNewOut.ToString(), lNewError.ToString());
        }

        [Fact]
        public void GetLoggerWritesLevelledDebugLines()
        {
            string lText = Capture(() =>
            {
                ILog lLog = LogManager.GetLogger("X");
                lLog.Warn("w");
                lLog.Info("hidden");
            });
            Assert.Contains("WARNING X [w]", lText);
            Assert.DoesNotContain("hidden", lText);
        }

        [Fact]
        public void DummyLoggerFactoryTurnsLoggingOff()
        {
            ILoggerFactory lOld = LogManager.LoggerFactory;
            LogManager.LoggerFactory = new DummyLoggerFactory();
            try
            {
                string lText = Capture(() =>
                {
                    ILog lLog = LogManager.GetLogger("A");
                    Assert.Same(lLog, LogManager.GetLogger(typeof(LoggingTests)));
                    lLog.Fatal("gone");
                    lLog.ErrorFormat("gone {0}", 1);
                });
                Assert.DoesNotContain("gone", lText);
            }
            finally
            {
                LogManager.LoggerFactory = lOld;
            }
        }

        [Fact]
        public void LogSectionTagsConsoleLinesAndSendsFailToStandardError()
        {
            var lAppender = new ConsoleAppender { LogLevel = LogLevel.Information };
            Log.Appenders.Add(lAppender);
            try
            {
                var lText = CaptureConsole(() =>
                {
                    using (new LogSection("SEC", "setup"))
                    {
                        Log.LogWarning("msg");
                        Log.LogError("bad");
                        Log.LogDebug("below the appender's level");
                    }
                    Log.LogInfo("after");
                });
                Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d,\d{3} \[SEC \] INFO      - Starting -+ setup\r?$", lText.Out.Split('\n')[0]);
                Assert.Matches(@"\d\d:\d\d:\d\d,\d{3} \[SEC \] WARNING   msg", lText.Out);
                Assert.Contains("[SEC ] INFO      - Finishing", lText.Out);
                Assert.Contains("[    ] INFO      after", lText.Out);
                Assert.Contains("[SEC ] ERROR     bad", lText.Error);
                Assert.DoesNotContain("bad", lText.Out);
                Assert.DoesNotContain("below", lText.Out);
            }
            finally
            {
                Log.Appenders.Remove(lAppender);
            }
        }

        [Fact]
        public void GenericConsoleAppenderDefaultFormatPadsSectionAndLevel()
        {
            var lText = CaptureConsole(() =>
            {
                var lAppender = new GenericConsoleAppender();
                lAppender.Write("w", LogLevel.Warning, "cat", null);
                lAppender.Write("e", LogLevel.Error, "category", null);
                lAppender.MessageFormat = "{$Level.Upper$}|{$8.SECTION$}|{$Message$}";
                lAppender.Write("i", LogLevel.Info, "ab", null);
            });
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d,\d{3} \[cat \] Warning   w\r?$", lText.Out.Split('\n')[0]);
            Assert.Contains("INFO|      ab|i", lText.Out);
            Assert.Contains("[category] Error     e", lText.Error);
            Assert.DoesNotContain(" e", lText.Out);
        }
    }
}
