namespace Jam.Enumerators
    {
    /// <summary>
    /// Walks a hierarchy one entry at a time.
    /// </summary>
    public interface IHierarchicalEnumerator
        {
        /// <summary>
        /// Moves to the next entry; false when the walk is done.
        /// </summary>
        bool Next();

        /// <summary>
        /// The full path of the current entry.
        /// </summary>
        object GetFullPath();

        /// <summary>
        /// Starts the walk again from the top.
        /// </summary>
        void Reset();
        }
    }
