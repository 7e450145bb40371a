using System;

namespace Jam.Net
{
    /// <summary>
    /// All is 0, so HasFlag(All) is true for any value; Server and Clients are the separate bits 2
    /// and 4, Both sets the two.
    /// </summary>
    [Flags]
    public enum ComputerTypes
    {
        All = 0,
        Server = 2,
        Clients = 4,
        Both = Server | Clients
    }
}
