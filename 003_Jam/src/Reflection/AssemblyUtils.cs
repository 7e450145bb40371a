using System.IO;

namespace Jam.Reflection
{
  public static class AssemblyUtils
  {
    /// <summary>
    /// Throws if the file cannot be opened. A file without the MZ and PE signatures, or too short
    /// to hold the offsets read, is no assembly.
    /// </summary>
    public static bool IsAssembly(string pFilePath)
    {
      using(FileStream fileStream = new FileStream(pFilePath, FileMode.Open, FileAccess.Read))
      using(BinaryReader binaryReader = new BinaryReader(fileStream))
      {
        if (fileStream.Length < 0x40 || binaryReader.ReadUInt16() != 0x5A4D) // "MZ"
          return false;

        // PE Header pointer at 0x3C (60), contains offset

        fileStream.Position = 0x3C;

        uint peHeaderPointer = binaryReader.ReadUInt32();

        fileStream.Position = peHeaderPointer;
        if (peHeaderPointer + 4L > fileStream.Length || binaryReader.ReadUInt32() != 0x00004550) // "PE\0\0"
          return false;

        // Skips the 4-byte PE signature and the 20-byte file header. For example, a pointer of
        // 0x80 leads to the optional header at 0x98.
        peHeaderPointer += 24u; // PESignature (4) + PEHeader (20) = 24u

        fileStream.Position = peHeaderPointer;

        // Read the optional header magic (0x10b for PE32)

        ushort magic = binaryReader.ReadUInt16();

        // Data directories start 96 bytes into a PE32 optional header and 112 bytes into a PE32+
        // one.
        var peOptionalHeaderPosition = peHeaderPointer + (magic == 0x10b ? 0x60 /* 96u */ : 0x70 /* 112u */);

        fileStream.Position = peOptionalHeaderPosition;

        // The CLR runtime header is the 15th data directory, so it sits 14 × 8 = 112 bytes past
        // the first one.
        var clrHeaderDataDirectoryOffsetPosition = peOptionalHeaderPosition + 0x70 /* 112u */;

        if (clrHeaderDataDirectoryOffsetPosition + 8L > fileStream.Length)
          return false;

        fileStream.Position = clrHeaderDataDirectoryOffsetPosition;

        // The directory's RVA and size are read together, so it counts as present if either one is
        // nonzero.
        bool hasCliHeaderDataDirectory = binaryReader.ReadUInt64() != 0;

        return hasCliHeaderDataDirectory;
      }
    }
  }
}
