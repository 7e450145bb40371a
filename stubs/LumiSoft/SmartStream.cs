// Stand-in for LumiSoft.Net.IO.SmartStream (LumiSoft.Net mail library, not available as a package here): a
// stream wrapper that passes every call on to the wrapped stream and closes it only when it owns it.
using System;
using System.IO;

namespace LumiSoft.Net.IO
{
    public class SmartStream : Stream
    {
        private readonly Stream mStream;
        private readonly bool mOwner;

        public SmartStream(Stream pStream, bool pOwner)
        {
            mStream = pStream ?? throw new ArgumentNullException(nameof(pStream));
            mOwner = pOwner;
        }

        public override bool CanRead => mStream.CanRead;
        public override bool CanSeek => mStream.CanSeek;
        public override bool CanWrite => mStream.CanWrite;
        public override long Length => mStream.Length;

        public override long Position
        {
            get => mStream.Position;
            set => mStream.Position = value;
        }

        public override void Flush() => mStream.Flush();
        public override int Read(byte[] pBuffer, int pOffset, int pCount) => mStream.Read(pBuffer, pOffset, pCount);
        public override long Seek(long pOffset, SeekOrigin pOrigin) => mStream.Seek(pOffset, pOrigin);
        public override void SetLength(long pValue) => mStream.SetLength(pValue);
        public override void Write(byte[] pBuffer, int pOffset, int pCount) => mStream.Write(pBuffer, pOffset, pCount);

        protected override void Dispose(bool pDisposing)
        {
            if (pDisposing && mOwner)
                mStream.Dispose();
            base.Dispose(pDisposing);
        }
    }
}
