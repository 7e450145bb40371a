using System;
using Jam.Logging;

namespace Jam.Diagnostics.Logging
{
    using LogLevel = Jam.Logging.LogLevel;

    /// <summary>
    /// Implements an ILogAppender object to send information to console
    /// </summary>
    public class ConsoleAppender : BaseTextAppender
    {
        /// <summary>
        /// Writes a message to console using extended capabilities
        /// </summary>
        /// <param name="pMessage">Message to write</param>
        /// <param name="pLevel">Log level for current appender</param>
        protected override void WriteInternal(string pMessage, LogLevel pLevel)
        {
            // Only Warning and Fail change colour; other levels use the current console colour.
            switch (pLevel)
            {
                case LogLevel.Warning: Console.ForegroundColor = ConsoleColor.Yellow; break;
                case LogLevel.Fail: Console.ForegroundColor = ConsoleColor.Red; break;
            }
            
            // Fail goes to standard error so it can be redirected apart from normal output.
            if (pLevel == LogLevel.Fail)
            {
                Console.Error.WriteLine(pMessage);
            }
            else
            {
                Console.WriteLine(pMessage);
            }

            // The colour is reset after every write so it does not carry over to later console
            // output.
            Console.ResetColor();
        }
    }
}
