/*
 * Adapts a managed Stream to the COM IStream interface so COM callers can read, write, seek,
 * resize and query it. Each supported call forwards to the wrapped stream. Counts and positions go
 * back through native pointers, written only when the caller supplies one. Clone, CopyTo, Commit,
 * Revert and region locking throw NotSupportedException.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using jz = global::FxResources.Jam.Utils.Strings;

namespace Jam.IO
{
    [Obsolete("When you need this class adopt it and fix the suppressed warnings. Otherwise it will be removed. (19.02.2019)")]
    public sealed class ManagedIStream : IStream
    {
        /// <summary>
        /// The wrapped stream that every supported call forwards to; this class has no Dispose, so
        /// closing it stays with whoever passed it in.
        /// </summary>
        private readonly Stream stream;

        public ManagedIStream(Stream pIoStream)
        {
            // Rejecting null here means later interface calls cannot fail on a missing stream.
            if (pIoStream == null)
            {
                throw new ArgumentNullException(jz.dvr(14721));
            }

            stream = pIoStream;
        }

        void IStream.Read(byte[] buffer, int bufferSize, IntPtr bytesReadPtr)
        {
            // Reads always fill the buffer from index 0. The count returned may be below
            // bufferSize, such as 0 at the end of the stream, and that actual count is what gets
            // reported.
            int bytesRead = stream.Read(buffer, 0, bufferSize);

            // COM allows a null out pointer, so the count is written only when one is supplied.
            if (bytesReadPtr != IntPtr.Zero)
            {
                Marshal.WriteInt32(bytesReadPtr, bytesRead);
            }
        }

        void IStream.Seek(long offset, int origin, IntPtr newPositionPtr)
        {
            SeekOrigin seekOrigin;

            // Maps the COM seek origins 0, 1 and 2 to Begin, Current and End; any other value
            // throws.
            switch (origin)
            {
                case 0:
                {
                    seekOrigin = SeekOrigin.Begin;

                    break;
                }
                case 1:
                {
                    seekOrigin = SeekOrigin.Current;

                    break;
                }
                case 2:
                {
                    seekOrigin = SeekOrigin.End;

                    break;
                }
                default:
                {
                    throw new ArgumentOutOfRangeException(jz.dvr(14731));
                }
            }

            long newPosition = stream.Seek(offset, seekOrigin);

            if (newPositionPtr != IntPtr.Zero)
            {
                // A 64-bit write, because the new position is a long.
                Marshal.WriteInt64(newPositionPtr, newPosition);
            }
        }

        void IStream.SetSize(long libNewSize)
        {
            stream.SetLength(libNewSize);
        }

        void IStream.Stat(out System.Runtime.InteropServices.ComTypes.STATSTG streamStats, int grfStatFlag)
        {
            streamStats = new System.Runtime.InteropServices.ComTypes.STATSTG();

            // Type 2 is STGTY_STREAM. grfMode takes STGM access values: 0 read, 1 write, 2
            // read/write.
            streamStats.type = 2;
            streamStats.cbSize = stream.Length;
            streamStats.grfMode = 0;

            if (stream.CanRead && stream.CanWrite)
            {
                streamStats.grfMode |= 2;
            }
            else if (stream.CanRead)
            {
                streamStats.grfMode |= 0;
            }
            else if (stream.CanWrite)
            {
                streamStats.grfMode |= 1;
            }
            else
            {
                // A stream that can neither read nor write has no access mode to report.
                throw new IOException(jz.dvr(13938));
            }
        }

        void IStream.Write(byte[] buffer, int bufferSize, IntPtr bytesWrittenPtr)
        {
            stream.Write(buffer, 0, bufferSize);

            if (bytesWrittenPtr != IntPtr.Zero)
            {
                // Stream.Write either writes every requested byte or throws, so bufferSize is
                // reported as the count written.
                Marshal.WriteInt32(bytesWrittenPtr, bufferSize);
            }
        }

        void IStream.Clone(out IStream streamCopy)
        {
            // An out parameter must be assigned before the method leaves, even by throwing.
            streamCopy = null;
            throw new NotSupportedException();
        }

        void IStream.CopyTo(IStream targetStream, long bufferSize, IntPtr buffer, IntPtr bytesWrittenPtr)
        {
            throw new NotSupportedException();
        }

        void IStream.Commit(int flags)
        {
            throw new NotSupportedException();
        }

        void IStream.LockRegion(long offset, long byteCount, int lockType)
        {
            throw new NotSupportedException();
        }

        void IStream.Revert()
        {
            throw new NotSupportedException();
        }

        void IStream.UnlockRegion(long offset, long byteCount, int lockType)
        {
            throw new NotSupportedException();
        }
    }
}
