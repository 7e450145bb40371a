/*
 * Declares an internal class with no members beyond an empty parameterless constructor.
 */
using System.Collections.Concurrent;
using System.Resources;
using System.Runtime;

internal class Resfinder
{
    public Resfinder()
    {

    }
}
