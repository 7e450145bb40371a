/*
 * Writes log lines to the System.Diagnostics.Debug output, with one minimum level shared by every
 * logger instance, and a factory that creates a new logger on each request. A line holds a
 * timestamp, the managed thread id, the upper-cased level, the logger name and the message in
 * brackets, followed on a new line by the exception's ToString when one is given.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

namespace Jam.Logging
{
	namespace DebugLogger
	{
		public class DebugLogger : AbstractLogger
		{
			/// <summary>
			/// Static, so setting LogLevel changes the enabled flags of all existing and future
			/// DebugLogger instances at once.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private static LogLevel logLevel = LogLevel.Warning;

			private readonly string loggerName;

			/// <summary>
			/// A level is on when the configured minimum is at or below it in the enum's order.
			/// </summary>
			public override bool IsDebugEnabled => LogLevel <= LogLevel.Debug;
			public override bool IsErrorEnabled => LogLevel <= LogLevel.Error;
			public override bool IsFatalEnabled => LogLevel <= LogLevel.Fatal;
			public override bool IsInfoEnabled => LogLevel <= LogLevel.Info;
			public override bool IsWarnEnabled => LogLevel <= LogLevel.Warning;

			public static LogLevel LogLevel
			{
				get => logLevel;
				set => logLevel = value;
			}

			public DebugLogger(string pLoggerName)
			{
				loggerName = pLoggerName;
			}

			protected override void Write(LogLevel pLogLevel, object pMessage, Exception pException)
			{
				// Both parts are empty without an exception, so the line then ends right after the
				// message bracket.
				string newLine = pException == null ? string.Empty : Environment.NewLine;
				string exceptionMessage = pException?.ToString() ?? string.Empty;

				System.Diagnostics.Debug.WriteLine(
					string.Format(
						CultureInfo.InvariantCulture,
						"[{0:yyyy'-'MM'-'dd' 'HH':'mm':'ss'.'ffff}]({1}) {2,-5} {3} [{4}]"
							+ "{5}"
							+ "{6}",
						DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff", CultureInfo.InvariantCulture),
						Thread.CurrentThread.ManagedThreadId,
						pLogLevel.ToString().ToUpperInvariant(),
						loggerName,
						pMessage,
						newLine,
						exceptionMessage
					)
				);
			}
		}

		public class DebugLoggerFactory : ILoggerFactory
		{
			public ILog GetLogger(string pName)
			{
				return new DebugLogger(pName);
			}

			public ILog GetLogger(Type pType)
			{
				// Uses the type's full name, namespace included, as the logger name.
				return new DebugLogger(pType.FullName);
			}
		}
	}
}
