/*
 * Writes log entries to System.Diagnostics.Debug output as "[level] name: message". One static
 * threshold, Warning by default, decides which levels are on for every instance at once. An
 * exception's text goes on the line after the message.
 */
using System;

namespace Jam.Diagnostics.Logging
{
    public class DebugLogger: AbstractLogger
    {
        public DebugLogger(string pLoggerName)
        {
            _loggerName = pLoggerName;
        }

        //- Static -----------------------------------------------------------------
        private static LogLevel _logLevel = LogLevel.Warning;
        /// <summary>
        /// Static, so changing it affects all DebugLogger instances, including ones already
        /// created.
        /// </summary>
        public static LogLevel LogLevel { get { return _logLevel; } set { _logLevel = value; } }

        //- ILogger ----------------------------------------------------------------
        private readonly string _loggerName;
        /// <summary>
        /// A level is on when the threshold is at or below its value. With Warning (400), Warn,
        /// Error (500) and Fatal (550) pass, while Info (300) and Debug (100) don't. Silent (600)
        /// turns all of them off.
        /// </summary>
        public override bool IsDebugEnabled { get { return (int)LogLevel <= (int)LogLevel.Debug; } }
        public override bool IsErrorEnabled { get { return (int)LogLevel <= (int)LogLevel.Error; } }
        public override bool IsFatalEnabled { get { return (int)LogLevel <= (int)LogLevel.Fatal; } }
        public override bool IsInfoEnabled { get { return (int)LogLevel <= (int)LogLevel.Info; } }
        public override bool IsWarnEnabled { get { return (int)LogLevel <= (int)LogLevel.Warning; } }

        protected override void Write(LogLevel pLogLevel, object pMessage, Exception pException)
        {
            if (pException != null)
            {
                var exceptionAsString = pException != null ? pException.ToString() : null;
                var message = String.Format("[{0}] {1}: {2}{3}{4}", pLogLevel, _loggerName, pMessage, Environment.NewLine, exceptionAsString);
                System.Diagnostics.Debug.WriteLine(message);
            }
            else
            {
                // Entries without an exception start with a blank line instead of ending with the
                // exception text.
                var message = Environment.NewLine +
                              String.Format("[{0}] {1}: {2}", pLogLevel, _loggerName, pMessage);
                System.Diagnostics.Debug.WriteLine(message);
            }
        }
    }
}
