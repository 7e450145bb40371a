using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using Jam.Interop;
using Xunit;

namespace Jam.Tests
{
    /// <summary>
    /// Shares the collection with FormsTests, which also read BrineFen.CoreObject.
    /// </summary>
    [Collection("BrineFen")]
    public class BrineFenCOMObjectTests
    {
        private class Sink : IInteropEvents
        {
            public IDotNetCOMExceptionWrapper Received;
            public int ThreadId;

            public void DotNetException(IDotNetCOMExceptionWrapper pException)
            {
                Received = pException;
                ThreadId = Thread.CurrentThread.ManagedThreadId;
            }
        }

        // Without a sink the exception is written to the event log, which Mono keeps only in its file-backed form.
        static BrineFenCOMObjectTests()
        {
            // Runs before any test here touches EventLog, so every entry lands in the file-backed
            // log.
            TestEnvironment.UseFileBackedEventLog();
        }

        // The COM object's product data lives on BrineFen.CoreObject: each test works on its own.
        // The sink is called on the thread that set Events.
        [Fact]
        public void HandleExceptionReachesTheSinkOnTheThreadThatSetEvents()
        {
            var lSink = new Sink();
            var lComObject = new BrineFenCOMObject();
            Dispatcher lDispatcher = null;
            var lFrame = new DispatcherFrame();
            int lHostThreadId = 0;
            var lReady = new ManualResetEventSlim();
            var lHost = new Thread(() =>
            {
                // Set on the host thread; that thread is the one the sink must be called on.
                lComObject.Events = lSink;
                lDispatcher = Dispatcher.CurrentDispatcher;
                lHostThreadId = Thread.CurrentThread.ManagedThreadId;
                lReady.Set();
                // The host thread pumps its dispatcher until the frame's Continue turns false.
                Dispatcher.PushFrame(lFrame);
            });
            lHost.Start();
            // HandleException must not run before the sink and dispatcher are in place.
            lReady.Wait();

            var lException = new InvalidOperationException("from the host");
            lComObject.HandleException(lException);
            // Ending the frame lets the host thread return so Join can finish.
            lDispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() => lFrame.Continue = false));
            // After Join the sink's fields written on the host thread are read safely here.
            lHost.Join();

            Assert.Same(lException, lSink.Received.OriginalException);
            Assert.False(lSink.Received.IsTerminating);
            Assert.Equal("from the host", lSink.Received.Message);
            Assert.Equal(lHostThreadId, lSink.ThreadId);
        }

        // Without a sink the exception goes to the event log and is thrown again.
        [Fact]
        public void HandleExceptionWithoutSinkRethrows()
        {
            TestEnvironment.WithCoreObject(new BrineFenObject(), () =>
            {
                var lComObject = new BrineFenCOMObject { Product = "JamInteropTest" };
                var lException = new InvalidOperationException("no sink");
                // The same instance comes back: rethrown, not wrapped.
                Assert.Same(lException, Assert.Throws<InvalidOperationException>(() => lComObject.HandleException(lException)));
                // Product is the event source, so the log is looked up by that source name.
                Assert.Contains(DiagnosticsEventLogTests.Entries(EventLog.LogNameFromSourceName("JamInteropTest", ".")),
                    e => e.Source == "JamInteropTest" && e.EntryType == EventLogEntryType.Error && e.Message.Contains("no sink"));
            });
        }

        // The handlers report through the object the host initialized. The host's
        // UI thread sets the sink, initializes and keeps pumping, as the handlers stay for the process.
        [Fact]
        public void InitializeRoutesUnhandledWinFormsExceptionsToTheSink()
        {
            var lSink = new Sink();
            // Instance may hold an object from an earlier test; comparing shows Initialize
            // replaced it.
            BrineFenCOMObject lEarlier = BrineFenCOMObject.Instance;
            var lComObject = new BrineFenCOMObject();
            int lHostThreadId = 0;
            var lReady = new ManualResetEventSlim();
            var lHost = new Thread(() =>
            {
                lComObject.Events = lSink;
                lComObject.Initialize();
                lHostThreadId = Thread.CurrentThread.ManagedThreadId;
                lReady.Set();
                Dispatcher.Run();
            }) { IsBackground = true };
            lHost.Start();
            lReady.Wait();
            Assert.NotSame(lEarlier, BrineFenCOMObject.Instance);
            Assert.Same(lComObject, BrineFenCOMObject.Instance);

            var lException = new ApplicationException("unhandled");
            // Raised on the test thread through the handler Initialize registered; unlike
            // HandleException it arrives with IsTerminating true.
            System.Windows.Forms.Application.OnThreadException(lException);
            Assert.Same(lException, lSink.Received.OriginalException);
            Assert.True(lSink.Received.IsTerminating);
            // The sink still runs on the host thread, not on the thread that raised the exception.
            Assert.Equal(lHostThreadId, lSink.ThreadId);
        }

        // Product data set on the COM object is what BrineFen.CoreObject reads.
        [Fact]
        public void ProductDataReachesTheCoreObjectAndLanguageIsSet()
        {
            CultureInfo lOldCulture = Thread.CurrentThread.CurrentUICulture;
            TestEnvironment.WithCoreObject(new BrineFenObject(), () =>
            {
                var lComObject = new BrineFenCOMObject
                {
                    Product = "Jam Host", ProductVarName = "JamHost", Edition = "Pro", ArticleNumber = 12,
                    ArticleGroupId = 3, ExtendedVersionInfo = "beta", VersionStr = "1..2.3.4.9",
                };
                // The empty part of "1..2.3.4.9" is skipped and parts past the fourth are dropped,
                // giving 1.2.3.4.
                Assert.Equal(new Version(1, 2, 3, 4), lComObject.Version);
                // A second VersionStr, "5.6.7", leaves the version at 1.2.3.4.
                lComObject.VersionStr = "5.6.7";
                Assert.Equal("1.2.3.4", lComObject.VersionStr);
                BrineFenObject lCore = BrineFen.CoreObject;
                Assert.Equal(new object[] { "Jam Host", "JamHost", "Pro", 12, 3, "beta", new Version(1, 2, 3, 4) },
                    new object[] { lCore.Product, lCore.ProductVarName, lCore.Edition, lCore.ArticleNumber,
                        lCore.ArticleGroupId, lCore.ExtendedVersionInfo, lCore.Version });
            });

            try
            {
                new BrineFenCOMObject().SetPreferredLanguage("de-DE");
                Assert.Equal("de-DE", Thread.CurrentThread.CurrentUICulture.Name);
                Assert.Equal("de-DE", CultureInfo.DefaultThreadCurrentUICulture.Name);
            }
            finally
            {
                // SetPreferredLanguage changes both the thread's and the process default UI
                // culture, so both are put back.
                Thread.CurrentThread.CurrentUICulture = lOldCulture;
                CultureInfo.DefaultThreadCurrentUICulture = null;
            }
        }
    }
}
