// Stand-in for LumiSoft.Net.IO.MemoryStreamEx (LumiSoft.Net mail library, not available as a package here):
// a read/write stream that keeps its data in memory up to a given size and moves it to a temporary file
// (deleted on close) once it grows beyond that.
using System.IO;

namespace LumiSoft.Net.IO
{
    public class MemoryStreamEx : Stream
    {
        private readonly int mMaxMemSize;
        private Stream mStream = new MemoryStream();
        private bool mInFile;

        public MemoryStreamEx(int pMemSize)
        {
            mMaxMemSize = pMemSize;
        }

        public override bool CanRead => true;
        public override bool CanSeek => true;
        public override bool CanWrite => true;
        public override long Length => mStream.Length;

        public override long Position
        {
            get => mStream.Position;
            set => mStream.Position = value;
        }

        public override void Flush() => mStream.Flush();
        public override int Read(byte[] pBuffer, int pOffset, int pCount) => mStream.Read(pBuffer, pOffset, pCount);
        public override long Seek(long pOffset, SeekOrigin pOrigin) => mStream.Seek(pOffset, pOrigin);

        public override void SetLength(long pValue)
        {
            SwitchToFileIfNeeded(pValue);
            mStream.SetLength(pValue);
        }

        public override void Write(byte[] pBuffer, int pOffset, int pCount)
        {
            SwitchToFileIfNeeded(mStream.Position + pCount);
            mStream.Write(pBuffer, pOffset, pCount);
        }

        private void SwitchToFileIfNeeded(long pNeededLength)
        {
            if (mInFile || pNeededLength <= mMaxMemSize)
                return;
            var lFile = new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 32000, FileOptions.DeleteOnClose);
            var lPosition = mStream.Position;
            mStream.Position = 0;
            mStream.CopyTo(lFile);
            lFile.Position = lPosition;
            mStream.Dispose();
            mStream = lFile;
            mInFile = true;
        }

        protected override void Dispose(bool pDisposing)
        {
            if (pDisposing)
                mStream.Dispose();
            base.Dispose(pDisposing);
        }
    }
}
