using System;
using Jam.Win32Wrapper;

namespace Jam
{
    #region LogicalComparer

    /// <summary>
    /// A string comparer that compares strings based on their logical values as their name suggest.
    /// For example "Folder10" is greater then "Folder8" when comparing based on their natural values unlike 
    /// a normal string comparison where "Folder10" is always less then "Folder8".
    /// This comparer is designed to be used in contexts where strings that have a logical sequence embeded in it.  
    /// </summary>
    public class LogicalComparer : StringComparer
    {
        /// <summary>
        /// Compares two objects and returns a value indicating whether one is less than, equal to, 
        /// or greater than the other.
        /// </summary>
        /// <param name="pStringX">The first string to compare.</param>
        /// <param name="pStringY">The second string to compare.</param>
        /// <returns>
        /// Less than zero if strX is less than strY; zero if strX equals strY, or greater than zero if strX is greater than strY. 
        /// </returns>
        public override Int32 Compare(String pStringX, String pStringY)
        {
            // Same reference or both null counts as equal, so two nulls compare as 0.
            if (pStringX == pStringY) return 0;
            // A null sorts before any non-null string.
            if (pStringX == null) return -1;
            if (pStringY == null) return 1;

            return StringApi.CompareLogical(pStringX, pStringY);
        }


        /// <summary>
        /// Determines whether the specified strings are equal.
        /// </summary>
        /// <param name="pStringX">The first string to compare.</param>
        /// <param name="pStringY">The second string to compare.</param>
        /// <returns>True if strX equals strY, false otherwise.</returns>
        public override Boolean Equals(String pStringX, String pStringY)
        {
            if (pStringX == pStringY) return true;
            if ((pStringX == null) || (pStringY == null)) return false;
            // Strings of different length are never equal here, even where the logical comparison
            // would return zero.
            if (pStringX.Length != pStringY.Length) return false;
            // Only equal-length strings reach the logical comparison, so Equals stays at least as
            // strict as length equality.
            return 0 == Compare(pStringX, pStringY);
        }


        /// <summary>Gets the hashcode for a specified string using ordinal case insensitive comparison.</summary>
        /// <param name="pString">The string to hash.</param>
        public override Int32 GetHashCode(String pString)
        {
            // A null cannot be hashed, unlike Compare and Equals, which accept null.
            if (pString == null)
                throw new ArgumentNullException(codebase.decrypt("DxxtMB3+nlTze44fUm3coNcfEyqCNXVtS8tSL7FgM2vWMCrOReAY7Q=="));
            // Hashing ignores case, so strings that differ only by case get the same hash code.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(pString);
        }

    }

    #endregion
}
