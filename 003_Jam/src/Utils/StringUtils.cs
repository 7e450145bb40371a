namespace Jam.Utils
{
    /// <summary>
    /// String helpers.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// pText with every pOldValue replaced by pNewValue (ordinal, as string.Replace).
        /// </summary>
        public static string Replace(string pText, string pOldValue, string pNewValue)
        {
            // A null or empty pOldValue throws, as string.Replace does; a null pNewValue removes
            // every match.
            return pText.Replace(pOldValue, pNewValue);
        }
    }
}
