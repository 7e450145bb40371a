using System;

namespace Jam.Collections
{
    /// <summary>
    /// A queued object could not be loaded or has used up its attempts.
    /// </summary>
    [Serializable]
    public class QueueFailedException : Exception
    {
        /// <summary>
        /// Only a message is carried; there is no inner exception.
        /// </summary>
        public QueueFailedException(string pMessage)
            : base(pMessage)
        {
        }
    }
}
