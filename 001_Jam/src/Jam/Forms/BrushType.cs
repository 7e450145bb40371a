namespace Jam.Forms
{
    /// <summary>
    /// Brush Type
    /// </summary>
    public enum BrushType
    {
        /// <summary>
        /// Solid is value zero and so the default brush type.
        /// </summary>
        Solid,
        Gradient
    }
}
