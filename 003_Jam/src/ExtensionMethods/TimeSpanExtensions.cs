/*
 * Formats a TimeSpan as readable text running from years down to seconds, and clamps a TimeSpan
 * between two bounds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jam.Properties;
using Jam.Utils;
using TimeUnit = Jam.Text.TimeUnit;

namespace Jam.ExtensionMethods {
    public static class TimeSpanExtensions {
        #region Public Methods and Operators

        public static string ToString(this TimeSpan pTimeSpan,
                                      int pPartsToShow,
                                      bool pShowZeroValues = false,
                                      bool pUseAbbreviations = false) {

            var valuePairs = new List<Tuple<TimeUnit, int>>();

            // Days are split into 365-day years, 30-day months and 7-day weeks, and absolute
            // values drop the sign. For example, 400 days gives 1 year, 1 month, 0 weeks and 5
            // days. Milliseconds are ignored.
            valuePairs.Add(new Tuple<TimeUnit, int>(TimeUnit.Years, Math.Abs(pTimeSpan.Days)/365));
            valuePairs.Add(new Tuple<TimeUnit, int>(TimeUnit.Months, Math.Abs(pTimeSpan.Days)%365/30));
            valuePairs.Add(new Tuple<TimeUnit, int>(TimeUnit.Weeks, Math.Abs(pTimeSpan.Days)%365%30/7));
            valuePairs.Add(new Tuple<TimeUnit, int>(TimeUnit.Days, Math.Abs(pTimeSpan.Days)%365%30%7));

            valuePairs.Add(new Tuple<TimeUnit, int>(TimeUnit.Hours, Math.Abs(pTimeSpan.Hours)));
            valuePairs.Add(new Tuple<TimeUnit, int>(TimeUnit.Minutes, Math.Abs(pTimeSpan.Minutes)));
            valuePairs.Add(new Tuple<TimeUnit, int>(TimeUnit.Seconds, Math.Abs(pTimeSpan.Seconds)));

            string print(int pValue, TimeUnit pUnit)
            {
                // With abbreviations the value is not checked; otherwise 1 takes the singular
                // name, and 0 or more than 1 takes the plural.
                var unit = pUseAbbreviations
                    ? pUnit.GetAbbreviation()
                    : pValue > 1 || pValue == 0
                        ? pUnit.GetDisplayName()
                        : pUnit.GetDisplayNameSingular();

                return string.Format(CultureInfo.InvariantCulture, "{0} {1}", pValue, unit);
            }

            var entryList = new List<string>();

            foreach (var pair in valuePairs) {
                // Leading zero units are skipped, and a later zero ends the list unless
                // pShowZeroValues is set. So 400 days and 3 hours yields only years and months,
                // because weeks is 0.
                if (pair.Item2 == 0) {
                    if (entryList.IsEmpty()) continue;
                    if (!pShowZeroValues) break;
                }

                entryList.Add(print(pair.Item2, pair.Item1));

                // A pPartsToShow of zero or less never matches the count, so no limit applies.
                if (entryList.Count == pPartsToShow) break;
            }

            if (entryList.IsEmpty()) return string.Empty;

            // With two or more parts, all but the last are joined with commas, followed by the
            // Resources.And text set off by commas, then the last part.
            var values = entryList.Count == 1 ? entryList[0] : entryList.GetRange(0, entryList.Count - 1)
                                                                        .ToString(", ") + ", " + Resources.And + ", " + entryList.Last();

            return values;
        }

        public static TimeSpan Clamp(this TimeSpan pTimeSpan, TimeSpan pMinTimeSpan, TimeSpan pMaxTimeSpan) {
            return pTimeSpan < pMinTimeSpan
                ? pMinTimeSpan
                : pTimeSpan > pMaxTimeSpan
                    ? pMaxTimeSpan
                    : pTimeSpan;
        }

        #endregion
    }
}
