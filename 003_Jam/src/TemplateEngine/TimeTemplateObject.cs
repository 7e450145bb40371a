using System;
using System.Globalization;

namespace Jam.TemplateEngine
{
    /// <summary>
    /// Streotype template object, that declares variables for time informations
    /// </summary>
    public class TimeTemplateObject : CommonTemplateObject
    {
        /// <summary>
        /// Get Current Time
        /// Format: HH-mm-ss
        /// </summary>
        [TemplateEngineSource(typeof(TimeTemplateObject), "Time", "Date and Time", GroupIconResource = "clock_16")]
        [TemplateEngineToolStripIcon("clock_16")]
        public string Time
        {
            get
            {
                // Uses a 24-hour clock with hyphens in place of colons, so 14:05:09 renders as
                // "14-05-09".
                return DateTime.Now.ToString(cDateTimeTimeFormat, CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Get Current Date
        /// Format: yyyy-MM-dd
        /// </summary>
        [TemplateEngineSource(typeof(TimeTemplateObject), "Date", "Date and Time")]
        [TemplateEngineToolStripIcon("clock_16")]
        public string Date
        {
            get
            {
                // Fixed year-month-day order with zero padding, whatever the current culture's own
                // date order.
                return DateTime.Now.ToString(cDateTimeDateFormat, CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Get Current Date and Time
        /// Format: general date and time of current culture
        /// </summary>
        [TemplateEngineSource(typeof(TimeTemplateObject), "DateAndTime", "Date and Time")]
        [TemplateEngineToolStripIcon("clock_16")]
        public string DateAndTime
        {
            get
            {
                // The current culture's general format applies, so unlike the two fixed formats
                // above this output changes with culture settings.
                return DateTime.Now.ToString(CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Format for Date property
        /// </summary>
        public const string cDateTimeDateFormat = @"yyyy-MM-dd";
        
        /// <summary>
        /// Format for Time property
        /// </summary>
        public const string cDateTimeTimeFormat = @"HH-mm-ss";
    }
}
