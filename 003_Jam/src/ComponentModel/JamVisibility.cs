/*
 * Bit flags: Always 1, OnDemand 2 and Expert 4 combine; None (0) sets none.
 */
using System;

namespace Jam.ComponentModel
{
    [Flags]
    public enum JamVisibility
    {
        None = 0,
        Always = 1,
        OnDemand = 2,
        Expert = 4,
    }
}
