namespace Jam.Utils
{
    /// <summary>
    /// Edge length in pixels of a square icon.
    /// </summary>
    public enum IconSize
    {
        /// <summary>
        /// The values are the pixel edge lengths, so casting to int gives the size.
        /// </summary>
        X16 = 16,
        X32 = 32,
        X48 = 48
    }
}
