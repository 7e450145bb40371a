/*
 * Static entry point that hands out loggers by name, type or generic type through a replaceable
 * factory.
 */
using System;
using System.Diagnostics;

namespace Jam.Logging
{
	using DebugLogger;

	public static class LogManager
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private static ILoggerFactory loggerFactory = new DebugLoggerFactory();

		/// <summary>
		/// Static initializers run in textual order, so loggerFactory is already set here; created
		/// once, so a later LoggerFactory change leaves DefaultLogger as it is.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private static readonly ILog defaultLogger = GetLogger(nameof(LogManager));

		public static ILoggerFactory LoggerFactory
		{
			get => loggerFactory;
			set => loggerFactory = value;
		}

		public static ILog DefaultLogger => defaultLogger;

		public static ILog GetLogger<T>()
		{
			return GetLogger(typeof(T));
		}

		public static ILog GetLogger(string pName)
		{
			return LoggerFactory.GetLogger(pName);
		}

		public static ILog GetLogger(Type pType)
		{
			return LoggerFactory.GetLogger(pType);
		}
	}
}
