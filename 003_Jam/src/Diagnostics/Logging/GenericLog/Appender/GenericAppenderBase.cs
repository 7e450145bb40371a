/*
 * Abstract base for log appenders: it declares both write overloads of the appender interface as
 * abstract, so each concrete appender must implement both.
 */
using System;
using Jam.Diagnostics.Logging.GenericLog.Interfaces;
using Jam.Logging;

namespace Jam.Diagnostics.Logging.GenericLog.Appender
{
	using LogLevel = Jam.Logging.LogLevel;

	public abstract class GenericAppenderBase : IGenericLogAppender
	{

		public abstract void Write<T>(string pMessage, LogLevel pLevel, string pCategory, Exception pException, T pLogObject);

		public abstract void Write(string pMessage, LogLevel pLevel, string pCategory, Exception pException);

	}
}
