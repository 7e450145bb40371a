using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;

namespace Jam.IO
{
    /// <summary>
    /// Encapsulates a COM IStream with .NET capabilities.
    /// </summary>
    [Obsolete("use ManagedIStream instead. 10.11.2015")]
    [Guid("77617C4E-BFD0-4164-B3DA-79586E63F84A")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComVisible(true)]
    public class IStreamClass : IStream
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="IStreamClass"/> class.
        /// </summary>
        public IStreamClass()
        {
            // The backing HGLOBAL starts at zero bytes and is moveable, so the stream can grow it
            // on write; passing true frees it when the stream is released, so this class never
            // frees it itself.
            Marshal.ThrowExceptionForHR(CreateStreamOnHGlobal(GlobalAlloc(GMEM_MOVEABLE | GMEM_DISCARDABLE, 0), true, ref m_IStream));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IStreamClass"/> class.
        /// </summary>
        /// <param name="pValue">The byte[] to initialize this <see cref="IStreamClass"/> with.</param>
        public IStreamClass(byte[] pValue)
        {
            // The stream comes from ToIStream, so its seek pointer sits at the end of the copied
            // bytes, not at zero.
            m_IStream = ToIStream(pValue);
        }
        #endregion

        /// <summary>
        /// Gets the length of this IStream instance in bytes.
        /// </summary>
        public int Length
        {
            get
            {
                System.Runtime.InteropServices.ComTypes.STATSTG lStatus;
                Stat(out lStatus, 0);

                // cbSize is a 64-bit count; the cast keeps only the low 32 bits, so streams of 2
                // GB or more give a wrong or negative length.
                return (int) lStatus.cbSize;
            }
        }

        /// <summary>
        /// Converts the bytes to an IStream.
        /// </summary>
        /// <param name="pValue">The bytes to convert.</param>
        /// <returns>The converted bytes.</returns>
        public static IStream ToIStream(byte[] pValue)
        {
            IStream lIStream = null;
            int lBytesWritten;
            IntPtr pcbWritten;

            // The HGLOBAL is sized to the array up front, so the write below fills it without
            // growing; an empty array gives a zero-byte block and a zero-length stream.
            Marshal.ThrowExceptionForHR(CreateStreamOnHGlobal(GlobalAlloc(GMEM_MOVEABLE | GMEM_DISCARDABLE, pValue.Length), true, ref lIStream));

            // Write reports the byte count through a native pointer, so a buffer is allocated to
            // receive it and freed in the finally block even when Write throws.
            pcbWritten = Marshal.AllocCoTaskMem(IntPtr.Size);
            try
            {
                lIStream.Write(pValue, pValue.Length, pcbWritten);

                // Only four bytes are read because the written count is a 32-bit ULONG.
                lBytesWritten = Marshal.ReadInt32(pcbWritten);
            }
            finally
            {
                Marshal.FreeCoTaskMem(pcbWritten);
            }

            // A short write would leave a truncated stream, so it is reported as an IOException
            // instead of being returned.
            if (lBytesWritten != pValue.Length)
            {
                throw new IOException("Cannot write all data provided.");
            }

            // The returned stream's seek pointer is at the end of the data; callers reading it
            // must seek to zero first, as ToBytes does.
            return lIStream;
        }

        /// <summary>
        /// Creates a clone of this instance.
        /// </summary>
        /// <param name="ppstm">On successful return, a pointer to the new stream object.</param>
        public void Clone(out IStream ppstm)
        {
            m_IStream.Clone(out ppstm);
        }

        /// <summary>Ensures that any changes made to a stream object that is open in
        /// transacted mode are reflected in the parent storage.</summary>
        /// <param name="grfCommitFlags">Specifies how changes are
        /// committed.</param>
        public void Commit(int grfCommitFlags)
        {
            m_IStream.Commit(grfCommitFlags);
        }

        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            m_IStream.CopyTo(pstm, cb, pcbRead, pcbWritten);
        }

        /// <summary>Restricts access to the specified range of bytes in the stream. Supporting
        /// this functionality is optional because some file systems do not
        /// implement it.</summary>
        /// <param name="libOffset">The byte offset for the beginning of the range.</param>
        /// <param name="cb">The length of the range, in bytes, to restrict.</param>
        /// <param name="dwLockType">The requested restrictions on accessing the range.</param>
        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
            m_IStream.LockRegion(libOffset, cb, dwLockType);
        }

        /// <summary>Reads a specified number of bytes from the stream object into
        /// memory, starting at the current seek pointer.</summary>
        /// <param name="pv">Buffer into which the stream is read.</param>
        /// <param name="cb">The number of bytes to read from the stream object.</param>
        /// <param name="pcbRead">A pointer to a ULONG variable that receives the actual
        /// number of bytes read from the stream object.</param>
        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            m_IStream.Read(pv, cb, pcbRead);
        }

        /// <summary>Discards all changes that have been made to a transacted stream since
        /// the last IStream.Commit call.</summary>
        public void Revert()
        {
            m_IStream.Revert();
        }

        /// <summary>Changes the seek pointer to a new location relative to the
        /// beginning of the stream, to the end of the stream, or to
        /// the current seek pointer.</summary>
        /// <param name="dlibMove">The displacement to be added to the location
        /// indicated by the dwOrigin parameter.</param>
        /// <param name="dwOrigin">The origin for the displacement specified in
        /// dlibMove.</param>
        /// <param name="plibNewPosition">A pointer to the location where this method
        /// writes the value of the new seek pointer from the
        /// beginning of the stream.</param>
        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            m_IStream.Seek(dlibMove, dwOrigin, plibNewPosition);
        }

        /// <summary>Changes the size of the stream object.</summary>
        /// <param name="libNewSize">The new size of the stream.</param>
        public void SetSize(long libNewSize)
        {
            m_IStream.SetSize(libNewSize);
        }

        /// <summary>Retrieves the STATSTG structure for this stream.</summary>
        /// <param name="pstatstg">A pointer to a buffer that the method fills with the
        /// STATSTG structure for this stream.</param>
        /// <param name="grfStatFlag">Members in the STATSTG structure that this method
        /// does not return, thus saving a memory allocation operation.</param>
        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
        {
            m_IStream.Stat(out pstatstg, grfStatFlag);
        }

        /// <summary>
        /// Returns this IStream instance as a byte array.
        /// </summary>
        /// <returns>This IStream instance as a byte array.</returns>
        public byte[] ToBytes()
        {
            IntPtr pcbRead = Marshal.AllocCoTaskMem(IntPtr.Size);
            // The buffer is sized from Length, so it carries the same 32-bit limit as that
            // property.
            byte[] lResult = new byte[Length];
            int lReadBytes;

            // Read from the beginning of the stream.
            Seek(0, 0, IntPtr.Zero);
            // Read starts at the current seek pointer, which is why the seek to the start must
            // come first; the pointer is left at the end afterwards.
            Read(lResult, lResult.Length, pcbRead);

            // If Seek, Read or ReadInt32 throws, the buffer allocated above is not freed.
            lReadBytes = Marshal.ReadInt32(pcbRead);
            Marshal.FreeCoTaskMem(pcbRead);

            // A short read means the stream reported more bytes than it delivered, so it is
            // treated as an error.
            if (lReadBytes != lResult.Length)
            {
                throw new IOException("Cannot read all data provided.");
            }

            return lResult;
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
            m_IStream.UnlockRegion(libOffset, cb, dwLockType);
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            m_IStream.Write(pv, cb, pcbWritten);
        }

        #region API

        /// <summary>
        /// These flags are passed to GlobalAlloc together, so the block is moveable and
        /// discardable.
        /// </summary>
        private const int GMEM_DISCARDABLE = 0x100;
        private const int GMEM_MOVEABLE = 0x0002;

        [DllImport("ole32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        [SecurityCritical]
        private static extern int CreateStreamOnHGlobal(IntPtr hGlobal, [MarshalAs(UnmanagedType.Bool)] bool fDeleteOnRelease, [ComAliasName("System.Runtime.InteropServices.ComTypes.LPSTREAM")] ref IStream istream);

        [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        private static extern IntPtr GlobalAlloc(int uAttribute, int dwBytes);
        #endregion
        /// <summary>
        /// Always set by a constructor, and every IStream member delegates to it.
        /// </summary>
        private IStream m_IStream;
    }
}
