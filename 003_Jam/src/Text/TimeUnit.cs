namespace Jam.Text
{
    public enum TimeUnit
    {
        /// <summary>
        /// Ordered from smallest to largest, Ticks (0) to Years (9). The names are the key prefixes
        /// of the Jam.Properties.TimeUnit texts.
        /// </summary>
        Ticks = 0,
        Microseconds = 1,
        Milliseconds = 2,
        Seconds = 3,
        Minutes = 4,
        Hours = 5,
        Days = 6,
        Weeks = 7,
        Months = 8,
        Years = 9
    }
}
