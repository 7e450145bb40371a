/*
 * Implements every ILog level by checking the subclass's Is*Enabled flag and then passing the
 * message to the single abstract Write. Subclasses only decide which levels are on and where
 * output goes. Formatted variants build the string only after the level check passes, so disabled
 * levels never call string.Format. Every formatted call goes through FormatMessage with the
 * current FormatProvider. A formatting failure becomes the logged text instead of an exception
 * thrown to the caller.
 */
using System;
using System.Globalization;

namespace Jam.Diagnostics.Logging
{
    /// <summary>
    /// Abstract implementation of ILog.
    /// </summary>
    public abstract class AbstractLogger : ILog
    {
        /// <summary>
        /// Invariant culture by default, so numbers and dates in formatted messages don't change
        /// with the thread's culture. Setting null makes string.Format use the current culture.
        /// </summary>
        private IFormatProvider _formatProvider = CultureInfo.InvariantCulture;
        public IFormatProvider FormatProvider { get { return _formatProvider; } set { _formatProvider = value; } }

        /// <summary>
        /// Whether the logger is currently enabled for debug output.
        /// </summary>
        public abstract bool IsDebugEnabled { get; }

        /// <summary>
        /// The message object reaches Write unformatted; turning it into text is left to the
        /// subclass.
        /// </summary>
        public void Debug(object pMessage, Exception pException = null)
        {
            if (IsDebugEnabled)
            {
                Write(LogLevel.Debug, pMessage, pException);
            }
        }

        public void DebugFormat(string pFormat, params object[] pArgs)
        {
            // The cast binds the call to the overload with an exception parameter, so the null is
            // not taken as one more format argument.
            DebugFormat(pFormat, (Exception)null, pArgs);
        }

        public void DebugFormat(string pFormat, Exception pException, params object[] pArgs)
        {
            if (IsDebugEnabled)
            {
                // Formatting sits inside the check, so a disabled level skips building the string.
                Write(LogLevel.Debug, FormatMessage(FormatProvider, pFormat, pArgs), pException);
            }
        }

        /// <summary>
        /// Whether the logger is currently enabled for error output.
        /// </summary>
        public abstract bool IsErrorEnabled { get; }

        public void Error(object pMessage, Exception pException = null)
        {
            if (IsErrorEnabled)
            {
                Write(LogLevel.Error, pMessage, pException);
            }
        }

        public void ErrorFormat(string pFormat, params object[] pArgs)
        {
            // Same delegation as DebugFormat: a null exception and the same argument array.
            ErrorFormat(pFormat, (Exception)null, pArgs);
        }

        public void ErrorFormat(string pFormat, Exception pException, params object[] pArgs)
        {
            if (IsErrorEnabled)
            {
                Write(LogLevel.Error, FormatMessage(FormatProvider, pFormat, pArgs), pException);
            }
        }

        /// <summary>
        /// Whether the logger is currently enabled for fatal error output.
        /// </summary>
        public abstract bool IsFatalEnabled { get; }

        public void Fatal(object pMessage, Exception pException = null)
        {
            if (IsFatalEnabled)
            {
                Write(LogLevel.Fatal, pMessage, pException);
            }
        }

        public void FatalFormat(string pFormat, params object[] pArgs)
        {
            // Same delegation as DebugFormat: a null exception and the same argument array.
            FatalFormat(pFormat, (Exception)null, pArgs);
        }

        public void FatalFormat(string pFormat, Exception pException, params object[] pArgs)
        {
            if (IsFatalEnabled)
            {
                Write(LogLevel.Fatal, FormatMessage(FormatProvider, pFormat, pArgs), pException);
            }
        }

        /// <summary>
        /// Whether the logger is currently enabled for informational output.
        /// </summary>
        public abstract bool IsInfoEnabled { get; }

        public void Info(object pMessage, Exception pException = null)
        {
            if (IsInfoEnabled)
            {
                Write(LogLevel.Info, pMessage, pException);
            }
        }

        public void InfoFormat(string pFormat, params object[] pArgs)
        {
            // Same delegation as DebugFormat: a null exception and the same argument array.
            InfoFormat(pFormat, (Exception)null, pArgs);
        }

        public void InfoFormat(string pFormat, Exception pException, params object[] pArgs)
        {
            if (IsInfoEnabled)
            {
                Write(LogLevel.Info, FormatMessage(FormatProvider, pFormat, pArgs), pException);
            }
        }

        /// <summary>
        /// Whether the logger is currently enabled for warning output.
        /// </summary>
        public abstract bool IsWarnEnabled { get; }

        public void Warn(object pMessage, Exception pException = null)
        {
            if (IsWarnEnabled)
            {
                // Warning and Warn share the value 400, so this level equals LogLevel.Warn as
                // well.
                Write(LogLevel.Warning, pMessage, pException);
            }
        }

        public void WarnFormat(string pFormat, params object[] pArgs)
        {
            WarnFormat(pFormat, (Exception)null, pArgs);
        }
        public void WarnFormat(string pFormat, Exception pException, params object[] pArgs)
        {
            if (IsWarnEnabled)
            {
                Write(LogLevel.Warning, FormatMessage(FormatProvider, pFormat, pArgs), pException);
            }
        }

        /// <summary>
        /// Write the pMessage to the log.
        /// </summary>
        protected abstract void Write(LogLevel pLogLevel, object pMessage, Exception pException);

        /// <summary>
        /// Format the message using the <see cref="string.Format(IFormatProvider, string, object[])"/> method.
        /// </summary>
        protected virtual string FormatMessage(IFormatProvider pFormatProvider, string pFormat, object[] pArgs)
        {
            // Catches, for example, a FormatException from "{1}" given one argument. That call
            // yields "Exception while formatting message [{1}]: " plus the exception text.
            try
            {
                if (pFormat == null)
                {
                    // A null format gives a null message, which Write still receives.
                    return null;
                }
                else if (pArgs == null)
                {
                    // Only an explicit null array reaches here, and its braces are left as is. A
                    // call with no arguments passes an empty array and still goes through
                    // string.Format.
                    return pFormat;
                }
                else
                {
                    return string.Format(pFormatProvider, pFormat, pArgs);
                }
            }
            catch (Exception e)
            {
                return "Exception while formatting message [" + pFormat + "]: " + e.Message;
            }
        }
    }
}
