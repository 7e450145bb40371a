using System;

namespace Jam.Utils
{
    /// <summary>
    /// Handler of ArrayListWithEvents.Changed.
    /// </summary>
    public delegate void ChangedEventHandler(object sender, EventArgs e);

    /// <summary>
    /// A task of CustomizableThreadPool; it should stop when pCancelRequest.Cancel turns true.
    /// </summary>
    public delegate void CancellableAction(CancelRequest pCancelRequest);
}
