using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.ServiceModel.Channels;

namespace Jam.ServiceModel
{
    public partial class WcfMessageTracer
    {
        /// <summary>
        /// The file in _LogFileFolder that all tracers of this process append to.
        /// </summary>
        private const string C_LOG_FILE_NAME = "WcfMessages.log";

        private static readonly object LogFileLock = new object();

        /// <summary>
        /// Appends the time, the location, the caption and the message text to the log file (and to the debug
        /// output when asked), and returns a fresh copy of the message for WCF to go on with.
        /// </summary>
        private Message TraceMessage(MessageBuffer pBuffer, LoggingLocation pLocation, string pCaption)
        {
            var lMessage = pBuffer == null ? null : pBuffer.CreateMessage();
            var lText = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1}: {2}{3}{4}{3}{3}",
                DateTime.Now, pLocation, pCaption, Environment.NewLine, lMessage == null ? "(no message)" : lMessage.ToString());

            if (_OutputMessageToDebugConsole)
                Debug.WriteLine(lText);

            lock (LogFileLock)
            {
                Directory.CreateDirectory(_LogFileFolder);
                File.AppendAllText(Path.Combine(_LogFileFolder, C_LOG_FILE_NAME), lText);
            }

            return pBuffer == null ? null : pBuffer.CreateMessage();
        }
    }
}
