/*
 * Throws on a null stream; otherwise returns whatever kd.dwc produces for it.
 */
using System;
using System.IO;

namespace Jam.Utils
{
    internal sealed class StreamValidator
    {
        internal static Stream ValidateStream(Stream e)
        {
            if ((e == null) == true)
                throw new InvalidOperationException(StringLookup.dsb("", 60751));
            Stream s = kd.dwc(e);
            return s;
        }
    }
}
