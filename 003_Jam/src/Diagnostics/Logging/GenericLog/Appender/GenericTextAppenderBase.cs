using System;
using System.Globalization;
using Jam.Logging;

namespace Jam.Diagnostics.Logging.GenericLog.Appender
{
   using LogLevel = Jam.Logging.LogLevel;

   /// <summary>
   /// Base class for appenders that write formatted text lines
   /// </summary>
   public abstract class GenericTextAppenderBase : GenericAppenderBase
   {
      /// <summary>
      /// Format Constants
      /// </summary>
      private const string DEFAULT_DATE_FORMAT = "yyyy-MM-dd";

      /// <summary>
      /// Placeholder names here are lower case; ParsePlaceholders matches them ignoring case.
      /// </summary>
      private const string DEFAULT_MESSAGE_FORMAT = "{$date$} {$time$} [{$-4.section$}] {$-9.LEVEL$} {$message$}\n{$exception$}";

      private const string DEFAULT_TIME_FORMAT = "HH:mm:ss,fff";

      private const string MIDDLETEMPLATE_ENDING = "$}";

      private const string MIDDLETEMPLATE_START = "{$";

      private const string LOG_OBJECT_SEPARATOR = " ";

      private const string UNKNOWN_PLACEHOLDER_MESSAGE = "Unknown log placeholder '{0}'";

      #region Formatting Constants

      /// <summary>
      /// Each field starts at its default; the setters below bring the default back for null or
      /// empty input.
      /// </summary>
      private string _dateFormat = DEFAULT_DATE_FORMAT;
      private string _messageFormat = DEFAULT_MESSAGE_FORMAT;
      private string _timeFormat = DEFAULT_TIME_FORMAT;

      #endregion Formatting Constants

      #region Abstract Methods

      /// <summary>
      /// writes the already formatted message
      /// </summary>
      protected abstract void WriteInternal(string pMessage, LogLevel pLevel);

      #endregion Abstract Methods

      #region Public Properties

      public string DateFormat
      {
         get { return _dateFormat; }
         set
         {
            // Null or empty restores the default, so the field is never null or empty.
            _dateFormat = string.IsNullOrEmpty(value)
                             ? DEFAULT_DATE_FORMAT
                             : value;
         }
      }

      public string MessageFormat
      {
         get { return _messageFormat; }
         set
         {
            _messageFormat = string.IsNullOrEmpty(value)
                                ? DEFAULT_MESSAGE_FORMAT
                                : value;
         }
      }

      public string TimeFormat
      {
         get { return _timeFormat; }
         set
         {
            _timeFormat = string.IsNullOrEmpty(value)
                             ? DEFAULT_TIME_FORMAT
                             : value;
         }
      }

      #endregion Public Properties

      #region Public Overrides

      /// <summary>
      /// pLogObject must not be null, because ToString is called on it directly.
      /// </summary>
      public override void Write<T>(string pMessage, LogLevel pLevel, string pCategory, Exception pException, T pLogObject)
      {
         string message = pMessage + LOG_OBJECT_SEPARATOR + pLogObject.ToString();
         WriteInternal(Format(message, pCategory, pLevel, pException), pLevel);
      }

      public override void Write(string pMessage, LogLevel pLevel, string pCategory, Exception pException)
      {
         WriteInternal(Format(pMessage, pCategory, pLevel, pException), pLevel);
      }

      #endregion Public Overrides

      #region Private Methods

      /// <summary>
      /// Replaces each {$...$} placeholder in MessageFormat one at a time, left to right, then trims
      /// the result.
      /// </summary>
      private string Format(string message, string category, LogLevel level, Exception exception)
      {
         string result = MessageFormat;

         int indexStart = 0;
         int indexEnd = 0;
         int padLeft = 0;

         //determine the start of the next placeholder template
         while ((indexStart = result.IndexOf(MIDDLETEMPLATE_START, indexStart, StringComparison.OrdinalIgnoreCase)) >= 0)
         {
            //determine the ending of the placeholder template
            indexEnd = result.IndexOf(MIDDLETEMPLATE_ENDING, indexStart, StringComparison.OrdinalIgnoreCase);
            // A start marker without an ending leaves the rest of the template unchanged.
            if (indexEnd < 0)
            {
               break;
            }

            //use the innermost placeholder start before the ending
            int indexNext;
            // Moves to the last start marker before the ending, so in "{$a{$TIME$}" only
            // "{$TIME$}" is replaced.
            while ((indexNext = result.IndexOf(MIDDLETEMPLATE_START, indexStart + MIDDLETEMPLATE_START.Length, StringComparison.OrdinalIgnoreCase)) >= 0 &&
                   indexNext < indexEnd)
            {
               indexStart = indexNext;
            }

            // Both markers are two characters long, so "{$time$}" at 0 gives indexEnd 6 and
            // Substring(2, 4) returns "time".
            string currentValue = result.Substring(indexStart + MIDDLETEMPLATE_START.Length, indexEnd - indexStart - 2);

            //get all available parts
            string[] formatParts = currentValue.Split(new[] { '.' });
            // A placeholder without a length gets no padding, whatever the one before it had.
            padLeft = 0;

            //placeholders can carry a length before the content (for example: {$time$} just the content, {$-4.level$} with a length)
            if (formatParts.Length == 2)
            {
               //get first the length parameter that is always the first part
               if (int.TryParse(formatParts[0], out padLeft))
               {
                  // "LEVEL.UPPER" also splits into two parts, but "LEVEL" is not a number, so the
                  // whole name is kept and padLeft is 0.
                  currentValue = formatParts[1];
               }
               else
               {
                  //no length given
                  padLeft = 0;
               }
            }

            //now replace this placeholder
            string newValue = ParsePlaceholders(currentValue, message, category, level, exception);

            int postfixLength = result.Length - indexEnd - MIDDLETEMPLATE_ENDING.Length;
            result = ReplacePlaceholder(result, newValue, indexStart, indexEnd, padLeft);
            // The search resumes after the inserted value, so "{$...$}" text inside it is not
            // parsed as a placeholder.
            indexStart = result.Length - postfixLength;
         }

         // Trim removes the trailing line break when the exception part is empty.
         return result.Trim();
      }

      private string ParsePlaceholders(string pPlaceholder, string message, string category, LogLevel level, Exception exception)
      {
         // The match ignores case, and any other name throws a FormatException that the log
         // call passes on.
         switch (pPlaceholder.ToUpperInvariant())
         {
            case "DATE":
               return DateTime.Now.ToString(DateFormat, CultureInfo.CurrentCulture);

            case "EXCEPTION":
               return exception != null
                      ? PrintableException.BuildString(exception, false)
                      : string.Empty;

            case "LEVEL":
               return level.ToString();

            case "LEVEL.UPPER":
               return level.ToString().ToUpperInvariant();

            case "LEVEL.LOWER":
               return level.ToString().ToLowerInvariant();

            case "MESSAGE":
               return message;

            case "SECTION":
               return category;

            case "TIME":
               return DateTime.Now.ToString(TimeFormat, CultureInfo.CurrentCulture);

            default:
               throw new FormatException(string.Format(CultureInfo.CurrentCulture,
                                                       UNKNOWN_PLACEHOLDER_MESSAGE,
                                                       pPlaceholder));
         }
      }

      /// <summary>
      /// Replaces the placeholder from indexStart through its ending marker with newValue.
      /// </summary>
      private static string ReplacePlaceholder(string oldString, string newValue, int indexStart, int indexEnd, int padLeft)
      {
         //part 1 from start upt to the placeholder
         string prefix = oldString.Substring(0, indexStart);

         //part 2 from ending of placeholder to end of string
         string postfix = oldString.Substring(indexEnd + 2, oldString.Length - indexEnd - 2);

         // Builds an alignment format from padLeft, so -4 gives "{0,-4}" (left-aligned, padded).
         string value = string.Format(CultureInfo.InvariantCulture,
                                      "{0" + "," + padLeft + "}",
                                      newValue);

         //construct the new complete template
         return prefix + value + postfix;
      }

      #endregion Private Methods
   }
}
