namespace Jam.Utils
{
    /// <summary>
    /// Shared constant texts.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The parameter name given when a required type is null.
        /// </summary>
        public const string ArgumentNull_Type = "type";
    }
}
