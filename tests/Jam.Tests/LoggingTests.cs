using System.Diagnostics;
using System.IO;
using Jam.Logging;
using Xunit;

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
    }
}
