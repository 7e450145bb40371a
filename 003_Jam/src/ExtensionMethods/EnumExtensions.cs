/*
 * Extension methods that test an enum value for zero, for the Flags attribute and for shared bits,
 * and split it into single-bit declared members or names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;

namespace Jam.ExtensionMethods
{
  public static class EnumExtensions
  {
    [Pure]
    public static bool IsDefault(this Enum pEnum)
    {
      return Equals(pEnum, Enum.ToObject(pEnum.GetType(), 0));
    }
    [Pure]
    public static bool IsFlagsEnum(this Enum pEnum)
    {
      if (pEnum == null)
        throw new ArgumentNullException("pEnum");

      return pEnum.GetType().IsAttributeDefined<FlagsAttribute>(true);
    }
    public static IEnumerable<Enum> GetFlags(this Enum pEnum)
    {
      // Enum.GetValues sorts ascending by unsigned magnitude, so this cursor only rises: for
      // declared 1, 2, 3, 4 it goes 1, 2, 4, and 3 is skipped.
      ulong lFlag = 1;
      foreach (var value in Enum.GetValues(pEnum.GetType()).Cast<Enum>())
      {
        ulong lBits = Convert.ToUInt64(value, CultureInfo.InvariantCulture);
        while (lFlag < lBits)
          lFlag <<= 1;
        // Binds to the instance Enum.HasFlag, not the extension below, so all bits of value must
        // be set.
        if (lFlag == lBits && pEnum.HasFlag(value))
          yield return value;
      }
    }
    public static IEnumerable<TEnum> GetFlags<TEnum>(this Enum pEnum)
    {
      ulong lFlag = 1;
      foreach (var value in Enum.GetValues(pEnum.GetType()).Cast<Enum>())
      {
        ulong lBits = Convert.ToUInt64(value, CultureInfo.InvariantCulture);
        while (lFlag < lBits)
          lFlag <<= 1;
        if (lFlag == lBits && pEnum.HasFlag(value))
          yield return (TEnum) (object) value;
      }
    }
    [Pure]
    public static bool HasFlag(this Enum pEnum, Enum pFlag)
    {
      if (pEnum == null)
        throw new ArgumentNullException("pEnum");
      if (pFlag == null)
        throw new ArgumentNullException("pFlag");

      // True when any bit is shared, e.g. 6 and 3; values outside the UInt32 range make the
      // conversion throw.
      return (Convert.ToUInt32(pEnum, CultureInfo.CurrentCulture) & Convert.ToUInt32(pFlag, CultureInfo.CurrentCulture)) > 0;
    }
    [Pure]
    public static bool IsFlagCombination(this Enum pEnum)
    {
      if (pEnum == null)
        throw new ArgumentNullException("pEnum");

      if (!pEnum.GetType().IsAttributeDefined<FlagsAttribute>(true))
        throw new ArgumentException("Enum is not flag.", "pEnum");

      // Clearing the lowest set bit leaves nonzero only if two or more bits are set: 6 & 5 = 4
      // gives true, 4 & 3 = 0 gives false.
      long lNumeric = Convert.ToInt64(pEnum, NumberFormatInfo.InvariantInfo);

      // powers of two
      return (lNumeric != 0) && ((lNumeric & (lNumeric - 1)) != 0);
    }
    public static List<T> ToList<T>(this Enum pEnum)
    {
      // Enum.Parse ignores the space left after each comma.
      return pEnum.ToString().Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(e => { return (T) Enum.Parse(typeof(T), e); }).ToList();
    }
    public static List<string> ToList(this Enum pEnum)
    {
      return pEnum.ToString().Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries).ToList();
    }
  }
}
