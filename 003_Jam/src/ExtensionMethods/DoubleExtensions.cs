using System;

namespace Jam.ExtensionMethods
{

    /// <summary>
    /// Class containing extension methods for the double class.
    /// </summary>
    public static class DoubleExtensions
    {

        /// <summary>
        /// Method for determining whether the given double has a fractal part (none zero).
        /// </summary>
        /// <param name="pSource">The double to check for a fractal.</param>
        /// <returns>Born true if the double has a fraction otherwise false.</returns>
        public static bool HasFraction(this double pSource)
        {
            // The remainder keeps the sign, so -2.5 gives -0.5 and Abs is needed. NaN and
            // infinities give NaN, which yields false.
            return Math.Abs(pSource % 1) > 0;
        }
    }
}
