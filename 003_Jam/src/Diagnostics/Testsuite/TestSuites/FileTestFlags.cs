/*
 * File checks as bit flags; All combines Existance (1) and Access (2) into 3.
 */
using System;

namespace Jam.Diagnostics.Testsuite.TestSuites
{
    [Flags]
    public enum FileTestFlags
    {
        Existance = 1,
        Access = 2,

        All = Existance | Access
    }
}
