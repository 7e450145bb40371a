// Stand-in for LumiSoft.Net's Net_Utils (LumiSoft.Net mail library, not available as a package here):
// only StreamCopy, the member StringExtensions calls.
using System.IO;

namespace LumiSoft.Net
{
    public static class Net_Utils
    {
        /// <summary>
        /// Copies pSource from its current position to its end into pTarget, pBlockSize bytes at a time.
        /// </summary>
        /// <returns>The number of bytes copied.</returns>
        public static long StreamCopy(Stream pSource, Stream pTarget, int pBlockSize)
        {
            var lBuffer = new byte[pBlockSize];
            long lTotal = 0;
            int lRead;
            while ((lRead = pSource.Read(lBuffer, 0, lBuffer.Length)) > 0)
            {
                pTarget.Write(lBuffer, 0, lRead);
                lTotal += lRead;
            }
            return lTotal;
        }
    }
}
