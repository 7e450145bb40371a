namespace Jam.Interop
{
  using System;

  /// <summary>
  /// Provides conversions of values passed through COM.
  /// </summary>
  public static class COMConverter
  {
    /// <summary>
    /// Converts an enum value to the enum type <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">The target enum type.</typeparam>
    /// <param name="pEnum">The enum value.</param>
    /// <returns>The converted value.</returns>
    /// <exception cref="System.ArgumentException">If <typeparamref name="T"/> or the value is no enum.</exception>
    public static T EnumConvert<T>(object pEnum)
    {
      // Both checks run before the cast so that a non-enum argument fails with ArgumentException
      // rather than InvalidCastException.
      if ((!typeof(T).IsEnum))
      {
        throw new ArgumentException(StringResources.GetString(19898));
      }

      if ((!pEnum.GetType().IsEnum))
      {
        throw new ArgumentException(StringResources.GetString(19814));
      }

      // Unboxing succeeds only when both enums share the same underlying type; otherwise it throws
      // InvalidCastException.
      return (T)pEnum;
    }
  }
}
