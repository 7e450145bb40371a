#pragma warning disable 1591
#nullable disable

using System;
using System.ComponentModel;

namespace Jam.License
{
    /// <summary>
    /// Raised before the licence key changes; setting Cancel keeps the old key.
    /// </summary>
    public class KeyChangingEventArgs : CancelEventArgs
    {
    }

    /// <summary>
    /// Raised after the licence key has changed.
    /// </summary>
    public class KeyChangedEventArgs : EventArgs
    {
        public KeyChangedEventArgs(string pNewKey)
        {
            NewKey = pNewKey;
        }

        /// <summary>
        /// The key in effect after the change, set once by the constructor.
        /// </summary>
        public string NewKey { get; }
    }
}
