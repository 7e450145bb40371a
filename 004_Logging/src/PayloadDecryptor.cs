using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

internal class PayloadDecryptor
{
    public static MemoryStream Decrypt(Stream pStreamIn)
    {
        MemoryStream lStreamOut;
        int lKeyPos;
        var lReader = new BinaryReader(pStreamIn);
        var lAes = Aes.Create();
        bool lCompressed, lEncrypted;
        lEncrypted = lReader.ReadBoolean();
        lCompressed = lReader.ReadBoolean();

        var lKeyLen = lReader.ReadUInt16();
        var lKeyBytes = new byte[lKeyLen];
        lReader.Read(lKeyBytes, 0, lKeyLen);

        var lKeyIndexBytes = new byte[4];
        lReader.Read(lKeyIndexBytes, 0, 4);
        for (lKeyPos = 0; lKeyPos < lKeyLen; lKeyPos++)
        {
            lKeyBytes[lKeyPos] = (byte)(lKeyBytes[lKeyPos] ^ lKeyIndexBytes[lKeyPos % 4]);
        }

        lReader = new BinaryReader(new MemoryStream(lKeyBytes, false));
        var lId = lReader.ReadString();
        var lWrappedKey = lReader.ReadBoolean();

        var lLenIv = lReader.ReadByte();
        var lIvBytes = new byte[lLenIv];

        lReader.Read(lIvBytes, 0, lLenIv);
        lAes.IV = lIvBytes;

        var lLenKey = lReader.ReadByte();
        var lKeyAes = new byte[lLenKey];
        lReader.Read(lKeyAes, 0, lLenKey);

        lAes.Key = lKeyAes;

        lStreamOut = new MemoryStream();
        if (lEncrypted)
        {
            using (var lCryptoStream = new CryptoStream(pStreamIn, lAes.CreateDecryptor(), CryptoStreamMode.Read))
            {
                if (lCompressed)
                {
                    using (var lGZip = new GZipStream(lCryptoStream, CompressionMode.Decompress))
                        CopyTo(lGZip, lStreamOut);
                }
                else
                {
                    CopyTo(lCryptoStream, lStreamOut);
                }
            }
        }
        else
        {
            if (lCompressed)
            {
                using (var lGZip = new GZipStream(pStreamIn, CompressionMode.Decompress))
                    CopyTo(lGZip, lStreamOut);
            }
            else
            {
                CopyTo(pStreamIn, lStreamOut);
            }
        }

        lStreamOut.Position = 0;

        return lStreamOut;
    }

    private static void CopyTo(Stream pOriginal, Stream pDestination)
    {
        byte[] lBytes = new byte[4096];

        int lRead;
        while ((lRead = pOriginal.Read(lBytes, 0, lBytes.Length)) > 0)
        {
            pDestination.Write(lBytes, 0, lRead);
        }
    }
}
