/*
 * Writes text log messages to the console, colouring warnings yellow and errors red and sending
 * errors to standard error.
 */
using System;
using Jam.Logging;

namespace Jam.Diagnostics.Logging.GenericLog.Appender
{
	using LogLevel = Jam.Logging.LogLevel;


	public class GenericConsoleAppender : GenericTextAppenderBase
	{

		protected override void WriteInternal(string pMessage, LogLevel pLevel)
		{

			// Levels other than Warning and Error leave the current console colour unchanged.
			switch (pLevel)
			{

				case LogLevel.Warning:
					Console.ForegroundColor = ConsoleColor.Yellow;
					break;

				case LogLevel.Error:
					Console.ForegroundColor = ConsoleColor.Red;
					break;

			}

			if (pLevel == LogLevel.Error)
			{
				Console.Error.WriteLine(pMessage);
			}
			else
			{
				Console.WriteLine(pMessage);
			}

			// Restores the default colours so the next console output is not tinted.
			Console.ResetColor();

		}

	}

}
