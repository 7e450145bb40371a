namespace Jam.Text
{
    public enum TimeUnit
    {
        /// <summary>
        /// Ordered from smallest to largest, ms (0) to h (3).
        /// </summary>
        ms = 0,
        s = 1,
        min = 2,
        h = 3
    }
}
