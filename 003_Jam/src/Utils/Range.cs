namespace Jam.Utils
{
    /// <summary>
    /// A range of indexes from Start (included) to End (excluded).
    /// </summary>
    public struct Range
    {
        public readonly int Start;

        public readonly int End;

        /// <summary>
        /// Range(2, 5) covers indexes 2, 3 and 4; the bounds are not checked.
        /// </summary>
        public Range(int pStart, int pEnd)
        {
            Start = pStart;
            End = pEnd;
        }
    }
}
