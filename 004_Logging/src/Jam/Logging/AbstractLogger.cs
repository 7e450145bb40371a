/*
 * Base logger that turns every level-specific call into one abstract Write call. Each public
 * method first checks the matching Is*Enabled property, so a disabled level returns before any
 * formatting work is done. The *Format variants build their text with FormatMessage using
 * FormatProvider, which starts as the invariant culture. Subclasses supply only the five enabled
 * flags and Write.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace Jam.Logging
{
	public abstract class AbstractLogger : ILog
	{
		/// <summary>
		/// Invariant by default so numbers and dates in formatted messages don't depend on the
		/// machine's culture, e.g. 1.5 is written as "1.5" and never "1,5".
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private IFormatProvider formatProvider = CultureInfo.InvariantCulture;

		public abstract bool IsDebugEnabled { get; }
		public abstract bool IsErrorEnabled { get; }
		public abstract bool IsFatalEnabled { get; }
		public abstract bool IsInfoEnabled { get; }
		public abstract bool IsWarnEnabled { get; }

		/// <summary>
		/// Settable per instance; the value is handed unchanged to string.Format, which falls back
		/// to the current culture when it is null.
		/// </summary>
		public IFormatProvider FormatProvider
		{
			get => this.formatProvider;
			set => this.formatProvider = value;
		}

		public void Debug(object pMessage, Exception pException = null)
		{
			if (!IsDebugEnabled)
			{
				return;
			}

			Write(LogLevel.Debug, pMessage, pException);
		}

		/// <summary>
		/// Forwards with a null exception so the level check and formatting live only in the
		/// three-argument overload.
		/// </summary>
		public void DebugFormat(string pFormat, params object[] pArgs)
		{
			DebugFormat(pFormat, null, pArgs);
		}

		/// <summary>
		/// The enabled check comes before FormatMessage, so a disabled level never pays for
		/// string.Format or argument ToString calls.
		/// </summary>
		public void DebugFormat(string pFormat, Exception pException, params object[] pArgs)
		{
			if (!IsDebugEnabled)
			{
				return;
			}

			Write(LogLevel.Debug, this.FormatMessage(this.FormatProvider, pFormat, pArgs), pException);
		}

		public void Error(object pMessage, Exception pException = null)
		{
			if (!IsErrorEnabled)
			{
				return;
			}

			Write(LogLevel.Error, pMessage, pException);
		}

		public void ErrorFormat(string pFormat, params object[] pArgs)
		{
			ErrorFormat(pFormat, null, pArgs);
		}

		public void ErrorFormat(string pFormat, Exception pException, params object[] pArgs)
		{
			if (!IsErrorEnabled)
			{
				return;
			}

			Write(LogLevel.Error, this.FormatMessage(this.FormatProvider, pFormat, pArgs), pException);
		}

		public void Fatal(object pMessage, Exception pException = null)
		{
			if (!IsFatalEnabled)
			{
				return;
			}

			Write(LogLevel.Fatal, pMessage, pException);
		}

		public void FatalFormat(string pFormat, params object[] pArgs)
		{
			FatalFormat(pFormat, null, pArgs);
		}

		public void FatalFormat(string pFormat, Exception pException, params object[] pArgs)
		{
			if (!IsFatalEnabled)
			{
				return;
			}

			Write(LogLevel.Fatal, this.FormatMessage(this.FormatProvider, pFormat, pArgs), pException);
		}

		public void Info(object pMessage, Exception pException = null)
		{
			if (!IsInfoEnabled)
			{
				return;
			}

			Write(LogLevel.Info, pMessage, pException);
		}

		public void InfoFormat(string pFormat, params object[] pArgs)
		{
			InfoFormat(pFormat, null, pArgs);
		}

		public void InfoFormat(string pFormat, Exception pException, params object[] pArgs)
		{
			if (!IsInfoEnabled)
			{
				return;
			}

			Write(LogLevel.Info, this.FormatMessage(this.FormatProvider, pFormat, pArgs), pException);
		}

		/// <summary>
		/// Warn methods log under LogLevel.Warning; no level is named Warn.
		/// </summary>
		public void Warn(object pMessage, Exception pException = null)
		{
			if (!IsWarnEnabled)
			{
				return;
			}

			Write(LogLevel.Warning, pMessage, pException);
		}

		public void WarnFormat(string pFormat, params object[] pArgs)
		{
			WarnFormat(pFormat, null, pArgs);
		}

		public void WarnFormat(string pFormat, Exception pException, params object[] pArgs)
		{
			if (!IsWarnEnabled)
			{
				return;
			}

			Write(LogLevel.Warning, this.FormatMessage(this.FormatProvider, pFormat, pArgs), pException);
		}

		/// <summary>
		/// A null format gives a null message, and null args return the format untouched, so "{0}"
		/// stays literal; otherwise string.Format runs. Any exception becomes text instead of
		/// escaping the log call, e.g. "{1}" with one argument yields FormatError on "{1}":
		/// followed by the exception message.
		/// </summary>
		protected virtual string FormatMessage(IFormatProvider pFormatProvider, string pFormat, object[] pArgs)
		{
			try
			{
				if (pFormat == null)
				{
					return null;
				}

				if (pArgs == null)
				{
					return pFormat;
				}

				return string.Format(pFormatProvider, pFormat, pArgs);
			}
			catch (Exception ex)
			{
				return "FormatError on \"" + pFormat + "\": " + ex.Message;
			}
		}

		/// <summary>
		/// Called only after the level check passed; pMessage may be a formatted string, any object
		/// or null, and pException may be null.
		/// </summary>
		protected abstract void Write(LogLevel pLogLevel, object pMessage, Exception pException);
	}
}
