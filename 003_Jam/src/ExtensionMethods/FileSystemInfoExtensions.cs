/*
 * Reports whether an existing file or directory carries the Compressed attribute; a missing path
 * counts as not compressed.
 */
using System.IO;

namespace Jam.ExtensionMethods
{
  public static class FileSystemInfoExtensions
  {
    public static bool IsNtfsCompressionEnabled(this FileSystemInfo pFileSystemInfo)
    {
      if (!pFileSystemInfo.Exists)
        return false;

      return (pFileSystemInfo.Attributes & FileAttributes.Compressed) != 0;
    }
  }
}
