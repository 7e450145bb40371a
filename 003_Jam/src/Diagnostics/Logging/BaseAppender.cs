using Jam.Logging;

namespace Jam.Diagnostics.Logging
{
    using LogLevel = Jam.Logging.LogLevel;

    /// <summary>
    /// Base implementation of ILogAppender interface
    /// </summary>
    public abstract class BaseAppender : ILogAppender
    {
        /// <summary>
        /// Gets or sets log level of appender. Only messages with a log level greater or equal will
        /// be redirected to appender
        /// </summary>
        public LogLevel LogLevel { get; set; }

        /// <summary>
        /// Writes a line into current appender.
        /// </summary>
        /// <param name="pMessage">Associated message of log operation</param>
        /// <param name="pSection">Section (category or layer) where the message was triggered</param>
        /// <param name="pLevel">Level of error evaluated with LogLevel enum</param>
        /// <param name="pException">The exception that was triggered</param>
        public abstract void Write(string pMessage, string pSection, LogLevel pLevel, System.Exception pException);
    }
}
