using System;
using System.Globalization;
using Jam.Text;

namespace Jam.Utils
{
    /// <summary>
    /// Formats counts in units.
    /// </summary>
    public static class UnitFormatter
    {
        /// <summary>
        /// Gives pBytes as a count of pUnit (bytes / 1024^unit), with up to two decimals in the
        /// current culture; the unit is the ByteUnit member.
        /// </summary>
        public static FormattedObject FormatByte(long pBytes, ByteUnit pUnit)
        {
            // The numeric unit value is the power of 1024: 1536 bytes with unit value 1 give 1.5.
            double lCount = pBytes / Math.Pow(1024, (int)pUnit);

            // "0.##" drops trailing zeros: 1.5 prints as "1.5", 2.0 as "2".
            return new FormattedObject(lCount.ToString("0.##", CultureInfo.CurrentCulture), typeof(ByteUnit)) { Index = (int)pUnit };
        }
    }
}
