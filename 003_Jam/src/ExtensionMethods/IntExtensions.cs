/*
 * Inclusive range checks on an int, plus conversion of an int to a native IntPtr.
 */
namespace Jam.ExtensionMethods
{
    public static class IntExtensions
    {
        public static bool InRange(this int pValue, int pMinValue, int pMaxValue)
        {
            // Both bounds count, so 5.InRange(1, 5) is true; if the minimum exceeds the maximum,
            // no value is in range.
            return pValue >= pMinValue
                   && pValue <= pMaxValue;
        }

        public static bool NotInRange(this int pValue, int pMinValue, int pMaxValue)
        {
            return !pValue.InRange(pMinValue, pMaxValue);
        }

        public static System.IntPtr ToPtr(this int pValue)
        {
            return new System.IntPtr(pValue);
        }
    }
}
