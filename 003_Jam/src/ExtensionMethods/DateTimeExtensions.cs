/*
 * Turns DateTime values into rounded OLE Automation dates, and formats them as sortable
 * invariant-culture strings. The overloads without a decimals count round to 10 places.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Jam.ExtensionMethods
{
  [SuppressMessage( "Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses" )]
  public static class DateTimeExtensions
  {
    public static double ToDouble( this DateTime pDateTime )
    {
      return ToDouble( pDateTime, 10 );
    }

    public static double ToDouble( this DateTime pDateTime, int pDecimals )
    {
      // ToOADate counts whole days plus the fraction of the day, so 6:00 in the morning
      // contributes .25. Math.Round then limits the result to pDecimals places.
      return Math.Round( pDateTime.ToOADate(), pDecimals );
    }

    public static double ToDouble( this DateTime? pDateTime )
    {
      return ToDouble( pDateTime, 10 );
    }

    public static double ToDouble( this DateTime? pDateTime, int pDecimals )
    {
      // Reading .Value on a null DateTime? throws InvalidOperationException.
      return Math.Round( pDateTime.Value.ToOADate(), pDecimals );
    }

    public static string ToSortableString( this DateTime pDateTime )
    {
      return pDateTime.ToString( "s", CultureInfo.InvariantCulture );
    }

    public static string ToUniversalSortableString( this DateTime pDateTime )
    {
      // The "u" format appends "Z" but does not convert the value to UTC, so a local time keeps
      // its clock value.
      return pDateTime.ToString( "u", CultureInfo.InvariantCulture );
    }
  }
}
