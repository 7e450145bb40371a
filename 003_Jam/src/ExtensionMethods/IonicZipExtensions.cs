/*
 * Lists the entry names of a DotNetZip archive, leaving out directory entries.
 */
namespace Jam.ExtensionMethods
{
    using System.Linq;
    using Ionic.Zip;

    public static class IonicZipExtensions
    {
        public static System.Collections.Generic.IEnumerable<string> GetFileNames(this ZipFile pZipFile)
        {
            // The filtering runs when the result is enumerated, not when this is called.
            return pZipFile.Entries.Where(e => !e.IsDirectory)
                .Select(e => e.FileName);
        }
    }
}
