namespace Jam
{
    /// <summary>
    /// Unknown is 0, so an unset or default value reads as no known product type.
    /// </summary>
    public enum ProductType
    {
        Unknown = 0,
        Evaluate,
        Freeware,
        Full,
        /// <summary>
        /// Older names of Full and Evaluate, read by the about dialog.
        /// </summary>
        Registration = Full,
        Trial = Evaluate
    }
}
