namespace Jam.Enumerators
    {
    /// <summary>
    /// An enumerator in the .NET form (MoveNext, Current, Reset) that also hands out the current
    /// entry through GetCurrent.
    /// </summary>
    public interface IDotNetEnumerator
        {
        bool MoveNext();

        object Current { get; }

        object GetCurrent();

        /// <summary>
        /// In the .NET form, Reset puts the walk before the first entry.
        /// </summary>
        void Reset();
        }
    }
