using System;
using Jam.Logging;

namespace Jam.Diagnostics.Logging
{
    using LogLevel = Jam.Logging.LogLevel;

    /// <summary>
    /// A logger that writes nothing: every level is disabled, so no message is ever formatted.
    /// </summary>
    public class DummyLogger : AbstractLogger
    {
        public override bool IsDebugEnabled => false;
        public override bool IsErrorEnabled => false;
        public override bool IsFatalEnabled => false;
        public override bool IsInfoEnabled => false;
        public override bool IsWarnEnabled => false;

        /// <summary>
        /// Even when it is called despite the disabled levels, nothing is written.
        /// </summary>
        protected override void Write(LogLevel pLogLevel, object pMessage, Exception pException)
        {
        }
    }
}
