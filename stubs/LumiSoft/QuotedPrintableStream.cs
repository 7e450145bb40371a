// Stand-in for LumiSoft.Net.IO.QuotedPrintableStream (LumiSoft.Net mail library, not available as a package
// here). Does real quoted-printable work (RFC 2045 6.7): Read decodes the quoted-printable data of the
// underlying stream, Write encodes raw bytes into it. Encoding writes printable ASCII other than '=' as is,
// every other byte as "=XX" (upper-case hex), keeps CR LF as a hard line break and ends a line with a soft
// break "=" CR LF before it grows beyond 76 characters.
using System;
using System.IO;

namespace LumiSoft.Net.IO
{
    public class QuotedPrintableStream : Stream
    {
        private const int MaxLineLength = 76;
        private static readonly byte[] HexDigits = { (byte)'0', (byte)'1', (byte)'2', (byte)'3', (byte)'4', (byte)'5', (byte)'6', (byte)'7', (byte)'8', (byte)'9', (byte)'A', (byte)'B', (byte)'C', (byte)'D', (byte)'E', (byte)'F' };

        private readonly SmartStream mStream;
        private readonly FileAccess mAccess;

        // Reading: raw bytes of the underlying stream and the decoded bytes of the current line.
        private readonly byte[] mRaw = new byte[32000];
        private int mRawOffset;
        private int mRawCount;
        private readonly MemoryStream mLine = new MemoryStream();
        private byte[] mDecoded = new byte[0];
        private int mDecodedOffset;

        // Writing: length of the current encoded line and a CR waiting for its LF.
        private int mLineLength;
        private bool mPendingCR;

        public QuotedPrintableStream(SmartStream pStream, FileAccess pAccess)
        {
            mStream = pStream ?? throw new ArgumentNullException(nameof(pStream));
            mAccess = pAccess;
        }

        public override bool CanRead => (mAccess & FileAccess.Read) != 0;
        public override bool CanSeek => false;
        public override bool CanWrite => (mAccess & FileAccess.Write) != 0;
        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override long Seek(long pOffset, SeekOrigin pOrigin) => throw new NotSupportedException();
        public override void SetLength(long pValue) => throw new NotSupportedException();

        public override int Read(byte[] pBuffer, int pOffset, int pCount)
        {
            if (!CanRead)
                throw new NotSupportedException();
            var lTotal = 0;
            while (lTotal < pCount)
            {
                if (mDecodedOffset >= mDecoded.Length && !DecodeNextLine())
                    break;
                var lCount = Math.Min(pCount - lTotal, mDecoded.Length - mDecodedOffset);
                Array.Copy(mDecoded, mDecodedOffset, pBuffer, pOffset + lTotal, lCount);
                mDecodedOffset += lCount;
                lTotal += lCount;
            }
            return lTotal;
        }

        private int ReadRawByte()
        {
            if (mRawOffset >= mRawCount)
            {
                mRawCount = mStream.Read(mRaw, 0, mRaw.Length);
                mRawOffset = 0;
                if (mRawCount <= 0)
                {
                    mRawCount = 0;
                    return -1;
                }
            }
            return mRaw[mRawOffset++];
        }

        /// <summary>
        /// Reads one encoded line (up to and including LF) and decodes it. False at the end of the data.
        /// </summary>
        private bool DecodeNextLine()
        {
            mLine.SetLength(0);
            int lByte;
            while ((lByte = ReadRawByte()) != -1)
            {
                mLine.WriteByte((byte)lByte);
                if (lByte == '\n')
                    break;
            }
            if (mLine.Length == 0)
                return false;

            var lLine = mLine.GetBuffer();
            var lEnd = (int)mLine.Length;
            var lBreak = 0;
            if (lLine[lEnd - 1] == '\n')
                lBreak = lEnd > 1 && lLine[lEnd - 2] == '\r' ? 2 : 1;
            lEnd -= lBreak;
            // Trailing white space of an encoded line is transport padding and is dropped.
            while (lEnd > 0 && (lLine[lEnd - 1] == ' ' || lLine[lEnd - 1] == '\t'))
                lEnd--;
            // A line ending in '=' is a soft break: the line goes on without a line break.
            var lSoftBreak = lEnd > 0 && lLine[lEnd - 1] == '=';
            if (lSoftBreak)
                lEnd--;

            var lOut = new MemoryStream(lEnd + 2);
            for (var i = 0; i < lEnd; i++)
            {
                int lHigh, lLow;
                if (lLine[i] == '=' && i + 2 < lEnd && (lHigh = HexValue(lLine[i + 1])) >= 0 && (lLow = HexValue(lLine[i + 2])) >= 0)
                {
                    lOut.WriteByte((byte)(lHigh << 4 | lLow));
                    i += 2;
                }
                else
                {
                    lOut.WriteByte(lLine[i]);
                }
            }
            // A hard line break is kept as it came (CR LF or LF).
            if (!lSoftBreak && lBreak > 0)
                lOut.Write(lLine, (int)mLine.Length - lBreak, lBreak);
            mDecoded = lOut.ToArray();
            mDecodedOffset = 0;
            return true;
        }

        private static int HexValue(byte pByte)
        {
            if (pByte >= '0' && pByte <= '9') return pByte - '0';
            if (pByte >= 'A' && pByte <= 'F') return pByte - 'A' + 10;
            if (pByte >= 'a' && pByte <= 'f') return pByte - 'a' + 10;
            return -1;
        }

        public override void Write(byte[] pBuffer, int pOffset, int pCount)
        {
            if (!CanWrite)
                throw new NotSupportedException();
            for (var i = pOffset; i < pOffset + pCount; i++)
            {
                var lByte = pBuffer[i];
                if (mPendingCR)
                {
                    mPendingCR = false;
                    if (lByte == '\n')
                    {
                        WriteRaw(new[] { (byte)'\r', (byte)'\n' });
                        mLineLength = 0;
                        continue;
                    }
                    WriteEncoded((byte)'\r');
                }
                if (lByte == '\r')
                    mPendingCR = true;
                else
                    WriteEncoded(lByte);
            }
        }

        private void WriteEncoded(byte pByte)
        {
            var lToken = (pByte >= 33 && pByte <= 126 && pByte != '=')
                ? new[] { pByte }
                : new[] { (byte)'=', HexDigits[pByte >> 4], HexDigits[pByte & 0x0F] };
            // One place is kept for the '=' of a soft break.
            if (mLineLength + lToken.Length > MaxLineLength - 1)
            {
                WriteRaw(new[] { (byte)'=', (byte)'\r', (byte)'\n' });
                mLineLength = 0;
            }
            WriteRaw(lToken);
            mLineLength += lToken.Length;
        }

        private void WriteRaw(byte[] pBytes) => mStream.Write(pBytes, 0, pBytes.Length);

        /// <summary>
        /// Writes a CR still waiting for its LF (as "=0D") and flushes the underlying stream.
        /// </summary>
        public override void Flush()
        {
            if (mPendingCR)
            {
                mPendingCR = false;
                WriteEncoded((byte)'\r');
            }
            mStream.Flush();
        }
    }
}
