namespace Jam.Forms
{
    /// <summary>
    /// Animation
    /// </summary>
    public enum Animation
    {
        /// <summary>
        /// No is the default value zero, so an unset field means no animation.
        /// </summary>
        No,
        Yes
    }
}
