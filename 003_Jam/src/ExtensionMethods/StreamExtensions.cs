using System.IO;
using System.Text;

namespace Jam.ExtensionMethods
{
    /// <summary>
    /// Extension methods for reading what is left of a stream; the stream is neither rewound nor
    /// disposed.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads the stream from its current position to its end and returns the bytes read.
        /// </summary>
        public static byte[] ToArray(this Stream pStream)
        {
            using (var lMemoryStream = new MemoryStream())
            {
                // Copies from the current position, so an already read stream yields only the
                // rest, and an empty rest gives an empty array.
                pStream.CopyTo(lMemoryStream);
                return lMemoryStream.ToArray();
            }
        }

        /// <summary>
        /// Reads the stream from its current position to its end as text in pEncoding.
        /// </summary>
        public static StringBuilder ToStringBuilder(this Stream pStream, Encoding pEncoding)
        {
            // GetString does not skip a byte order mark, so it stays as the first character.
            return new StringBuilder(pEncoding.GetString(pStream.ToArray()));
        }
    }
}
