using System;
using System.Globalization;
using Jam.Logging;

namespace Jam.Diagnostics.Logging
{
    using LogLevel = Jam.Logging.LogLevel;

    /// <summary>
    /// Extension of BaseAppender that permits to format output
    /// </summary>
    public abstract class BaseTextAppender : BaseAppender
    {
        private const string DefaultDateFormat = "yyyy-MM-dd";
        /// <summary>
        /// The number before the dot is an alignment width. A negative width left-aligns and pads,
        /// so -9 pads the level to nine characters.
        /// </summary>
        private const string DefaultMessageFormat = "{$date$} {$time$} [{$-4.section$}] {$-9.LEVEL$} {$message$}\n{$exception$}";
        private const string DefaultTimeFormat = "HH:mm:ss,fff";
        private const string EndPatternChar = "$}";
        private const string StartPatternChar = "{$";
        private string mDateFormat = DefaultDateFormat;
        private string mMessageFormat = DefaultMessageFormat;
        private string mTimeFormat = DefaultTimeFormat;

        /// <summary>
        /// Gets or sets the date format (see DateTime.ToString())
        /// </summary>
        public string DateFormat
        {
            get
            {
                return mDateFormat;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    mDateFormat = DefaultDateFormat;
                }
                else
                {
                    mDateFormat = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the message format. This property use specific syntax to print fields to output in different formats.
        /// We could use:
        /// 1 - "date" that corresponds with message date (eg: {$date$})
        /// 2 - "time" that corresponds with message time (eg: {$time$})
        /// 3 - "section" that corresponds with section where the event (eg: {$section$} or {$-8.section$} if you need to expand and align text from left to right)
        /// 4 - "exception" that corresponds with full exception string (eg: {$exception$}) it obtains the full serialization of exception
        /// 5 - "level" that corresponds to message level (eg: {$Level$} and returns its ToString() value or {$LEVEL$} and returns its ToString().ToUpperInvariant() or {$level$} and returns its ToString().ToLowerInvariant())
        /// 6 - "message" that corresponds to message parameter
        /// </summary>
        public string MessageFormat
        {
            get
            {
                return mMessageFormat;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    mMessageFormat = DefaultMessageFormat;
                    // Only a non-default format is test-parsed, so an empty or null value never
                    // throws here.
                    return;
                }
                else
                {
                    mMessageFormat = value;
                }

                // Force a parse for format
                GetFormattedMessage(string.Empty, string.Empty, LogLevel.None, null);
            }
        }

        /// <summary>
        /// Gets or sets the time format (see DateTime.ToString())
        /// </summary>
        public string TimeFormat
        {
            get
            {
                return mTimeFormat;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    mTimeFormat = DefaultTimeFormat;
                }
                else
                {
                    mTimeFormat = value;
                }
            }
        }

        /// <summary>
        /// Writes a line into current appender.
        /// </summary>
        /// <param name="pMessage">Associated message of log operation</param>
        /// <param name="pSection">Section (category or layer) where the message was triggered</param>
        /// <param name="pLevel">Level of error evaluated with LogLevel enum</param>
        /// <param name="pException">The Exception that occurred and ha to be logged</param>
        public sealed override void Write(string pMessage, string pSection, LogLevel pLevel, System.Exception pException)
        {
            // Entries below the appender's LogLevel are dropped before any formatting work is
            // done.
            if (pLevel < LogLevel)
            {
                return;
            }

            WriteInternal(GetFormattedMessage(pMessage, pSection, pLevel, pException), pLevel);
        }

        private string GetFormattedMessage(string pMessage, string pSection, LogLevel pLevel, System.Exception pException)
        {
            var lParseMessage = mMessageFormat;
            var lStartPos = lParseMessage.IndexOf(StartPatternChar, 0, StringComparison.OrdinalIgnoreCase);

            while (lStartPos >= 0)
            {
                var lEndPos = lParseMessage.IndexOf(EndPatternChar, lStartPos, StringComparison.OrdinalIgnoreCase);

                if (lEndPos < 0)
                {
                    break;
                }

                // Use the last start pattern found before the end pattern
                var lNextStartPos = lParseMessage.IndexOf(StartPatternChar, lStartPos + 2, StringComparison.OrdinalIgnoreCase);

                while (lNextStartPos >= 0 && lNextStartPos < lEndPos)
                {
                    lStartPos = lNextStartPos;
                    lNextStartPos = lParseMessage.IndexOf(StartPatternChar, lStartPos + 2, StringComparison.OrdinalIgnoreCase);
                }

                var lPaddingSpace = 0;
                var lPatternField = lParseMessage.Substring(lStartPos + 2, lEndPos - lStartPos - 2);
                var lParsedPatternField = lPatternField.Split('.');

                // A width prefix is taken only when there is exactly one dot and the part before
                // it parses as an integer. Otherwise the whole text, dots included, is looked up
                // as the field name.
                if (lParsedPatternField.Length == 2)
                {
                    if (int.TryParse(lParsedPatternField[0], out lPaddingSpace))
                    {
                        lPatternField = lParsedPatternField[1];
                    }
                    else
                    {
                        lPaddingSpace = 0;
                    }
                }

                var lPatternReplaced = GetPatternFieldValue(lPatternField, pMessage, pSection, pLevel, pException);
                var lRightLength = lParseMessage.Length - lEndPos - EndPatternChar.Length;
                lParseMessage = InsertFixingLength(lParseMessage, lPatternReplaced, lStartPos, lEndPos, lPaddingSpace);
                // The search resumes after the inserted value, so "{$...$}" text inside it is
                // not parsed as a field.
                lStartPos = lParseMessage.IndexOf(StartPatternChar, lParseMessage.Length - lRightLength, StringComparison.OrdinalIgnoreCase);
            }

            // Trim removes the trailing newline the default format leaves when there is no
            // exception.
            return lParseMessage.Trim();
        }

        private string GetPatternFieldValue(string pPattern, string pMessage, string pSection, LogLevel pLevel, System.Exception pException)
        {
            // Field names are case-sensitive. Only the three spellings of level differ in output;
            // for example "Date" throws.
            switch (pPattern)
            {
                case "date":
                    return DateTime.Now.ToString(mDateFormat, CultureInfo.CurrentCulture);
                case "time":
                    return DateTime.Now.ToString(mTimeFormat, CultureInfo.CurrentCulture);
                case "section":
                    return pSection;
                case "exception":
                    return (pException != null) ? PrintableException.BuildString(pException, false) : string.Empty;
                case "Level":
                    return pLevel.ToString();
                case "LEVEL":
                    return pLevel.ToString().ToUpperInvariant();
                case "level":
                    return pLevel.ToString().ToLowerInvariant();
                case "message":
                    return pMessage;
                default:
                    throw new System.FormatException(string.Format(CultureInfo.CurrentCulture, "Pattern for field {0} doesn't exist", pPattern));
            }
        }

        private static string InsertFixingLength(string pString, string pValueToInsert, int pStartPos, int pEndPos, int pPaddingValue)
        {
            var lStringLeft = pString.Substring(0, pStartPos);
            var lStringRight = pString.Substring(pEndPos + 2, pString.Length - pEndPos - 2);
            // With width -4 this builds "{0,-4}". Values longer than the width are not truncated.
            string lFormat = string.Format(CultureInfo.InvariantCulture, "{{0,{0}}}", pPaddingValue.ToString());
            var lStringFormatted = string.Format(CultureInfo.InvariantCulture, lFormat, pValueToInsert);

            return lStringLeft + lStringFormatted + lStringRight;
        }

        /// <summary>
        /// Writes formatted message to destination appender
        /// </summary>
        /// <param name="pMessage">Message to write</param>
        /// <param name="pLevel">Log level for current appender</param>
        protected abstract void WriteInternal(string pMessage, LogLevel pLevel);
    }
}
