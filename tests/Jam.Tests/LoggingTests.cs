using System;
using System.Diagnostics;
using System.IO;
using Jam.Diagnostics.Logging;
using Jam.Diagnostics.Logging.GenericLog;
using Jam.Diagnostics.Logging.GenericLog.Appender;
using Jam.Logging;
using Xunit;
using LogLevel = Jam.Logging.LogLevel;

namespace Jam.Tests
{
    [Collection("Logging")]
    public class LoggingTests
    {
        /// <summary>
        /// Trace.Listeners is process-wide; the listener is removed in finally so later tests do
        /// not write into it.
        /// </summary>
        private static string Capture(System.Action pAction)
        {
            var lWriter = new StringWriter();
            var lListener = new TextWriterTraceListener(lWriter);
            Trace.Listeners.Add(lListener);
            // Flushed before reading, as the listener may hold text back.
            try { pAction(); lListener.Flush(); }
            finally { Trace.Listeners.Remove(lListener); }
            return lWriter.ToString();
        }

        // Runs pAction with Console.Out and Console.Error redirected; returns both texts.
        private static (string Out, string Error) CaptureConsole(System.Action pAction)
        {
            // Kept so finally restores the real console even when pAction throws.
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
                // The default logger hides Info.
                lLog.Info("hidden");
            });
            Assert.Contains("WARNING X [w]", lText);
            Assert.DoesNotContain("hidden", lText);
        }

        [Fact]
        public void DummyLoggerFactoryTurnsLoggingOff()
        {
            // LoggerFactory is static, so the old one is restored in finally.
            ILoggerFactory lOld = LogManager.LoggerFactory;
            LogManager.LoggerFactory = new DummyLoggerFactory();
            try
            {
                string lText = Capture(() =>
                {
                    ILog lLog = LogManager.GetLogger("A");
                    // The dummy factory hands out one logger for any name or type.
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
            // Log.Appenders is shared; the appender is removed in finally.
            Log.Appenders.Add(lAppender);
            try
            {
                var lText = CaptureConsole(() =>
                {
                    using (new LogSection("SEC", "setup"))
                    {
                        Log.LogWarning("msg");
                        Log.LogWarning("see {$x$}");
                        Log.LogError("bad");
                        // Debug lies below the appender's Information level.
                        Log.LogDebug("below the appender's level");
                    }
                    Log.LogInfo("after");
                });
                // The first line is the section start written by LogSection; the section is padded
                // to "SEC ".
                Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d,\d{3} \[SEC \] INFO      - Starting -+ setup\r?$", lText.Out.Split('\n')[0]);
                Assert.Matches(@"\d\d:\d\d:\d\d,\d{3} \[SEC \] WARNING   msg", lText.Out);
                // A field marker in the message is text, not a field.
                Assert.Contains("[SEC ] WARNING   see {$x$}", lText.Out);
                Assert.Contains("[SEC ] INFO      - Finishing", lText.Out);
                // Outside a section the tag is four blanks.
                Assert.Contains("[    ] INFO      after", lText.Out);
                // Errors go to standard error only.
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
                // Only the writes after this line use the new format.
                lAppender.MessageFormat = "{$Level.Upper$}|{$8.SECTION$}|{$Message$}";
                lAppender.Write("i", LogLevel.Info, "ab", null);
                lAppender.Write("{$x$}", LogLevel.Info, "ab", null);
            });
            // The default format pads the section to at least 4 characters ("cat ") and the level
            // to 10; "category" stays whole.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d,\d{3} \[cat \] Warning   w\r?$", lText.Out.Split('\n')[0]);
            // {$8.SECTION$} right-aligns to 8, "ab" becoming six blanks and "ab"; the value keeps
            // its case.
            Assert.Contains("INFO|      ab|i", lText.Out);
            Assert.Contains("INFO|      ab|{$x$}", lText.Out);
            Assert.Contains("[category] Error     e", lText.Error);
            // Error lines never reach standard output.
            Assert.DoesNotContain(" e", lText.Out);
        }

        [Fact]
        public void TraceSourceEventsReachTheNamedLogger()
        {
            var lSource = new TraceSource("LoggingTests", SourceLevels.All);
            lSource.Listeners.Clear();
            // Clearing drops the default listener, so events reach only the log listener.
            lSource.Listeners.Add(new LogTraceListener("trace"));
            string lText = Capture(() =>
            {
                lSource.TraceEvent(TraceEventType.Warning, 1, "warn {0}", 7);
                lSource.TraceData(TraceEventType.Error, 2, "a", "b");
                lSource.TraceEvent(TraceEventType.Information, 3, "info hidden");
                lSource.TraceEvent(TraceEventType.Warning, 5, "literal {x}");
                lSource.TraceData(TraceEventType.Warning, 6, "data {y}");
            });
            Assert.Contains("WARNING trace [warn 7]", lText);
            Assert.Contains("ERROR trace [a", lText);
            Assert.DoesNotContain("info hidden", lText);
            // Braces in a plain message or in data are text, not a format.
            Assert.Contains("WARNING trace [literal {x}]", lText);
            Assert.Contains("WARNING trace [data {y}]", lText);
            // Start events are not taken: the listener throws ArgumentException.
            Assert.Throws<ArgumentException>(() => lSource.TraceEvent(TraceEventType.Start, 4, "start"));
        }

        [Fact]
        public void GenericLogRoutesByLevelCategoryAndType()
        {
            var lLog = new GenericLog();
            lLog.AddAppender(new GenericConsoleAppender { MessageFormat = "W {$message$}" }, LogLevel.Warning);
            lLog.AddAppender(new GenericConsoleAppender { MessageFormat = "C {$message$}" }, "Setup");
            // A string-typed appender also gets plain string writes, hence "T info".
            lLog.AddAppender(new GenericConsoleAppender { MessageFormat = "T {$message$}" }, typeof(string));
            lLog.AddAppender(new GenericConsoleAppender { MessageFormat = "I {$message$}" }, typeof(int));
            var lText = CaptureConsole(() =>
            {
                lLog.Write(LogLevel.Info, "info", "Other");
                lLog.Write(LogLevel.Info, "setup info", "setup");
                // Write<T> is matched on T (string here), not on the wrapper's type.
                lLog.Write(LogLevel.Warning, "object", new GenericLogStringWrapper("wrapped"), "Other");
            });
            Assert.DoesNotContain("W info", lText.Out);
            Assert.DoesNotContain("C info", lText.Out);
            Assert.Contains("T info", lText.Out);
            Assert.Contains("C setup info", lText.Out);
            Assert.Contains("W object wrapped", lText.Out);
            Assert.Contains("T object wrapped", lText.Out);
            // Nothing is written as int, so that appender stays silent.
            Assert.DoesNotContain("I ", lText.Out);
        }

        [Fact]
        public void GenericLogHandsAFailingAppendersErrorToTheErrorHandlers()
        {
            var lLog = new GenericLog();
            lLog.AddAppender(new GenericConsoleAppender { MessageFormat = "{$nosuchfield$}" }, LogLevel.Debug);
            // With no error handler the appender's FormatException reaches the caller.
            Assert.Throws<FormatException>(() => lLog.WriteError("lost"));
            lLog.AddErrorHandlingAppender(new GenericConsoleAppender { MessageFormat = "{$message$} {$exception$}" });
            var lText = CaptureConsole(() => lLog.WriteError("lost"));
            // With a handler the failure is written to standard error instead of thrown.
            Assert.Contains("Error while logging: lost", lText.Error);
            Assert.Contains("Unknown log placeholder 'nosuchfield'", lText.Error);
        }
    }
}
