/*
 * Receives the SortableBindingList of network computer names once enumeration finishes.
 */
using Jam.ComponentModel;

namespace Jam.Net
{
    public delegate void FinishedEnumeratingDelegate(SortableBindingList<string> pNetworkComputers);
}
