/*
 * Converts between relative and absolute file-system paths; each From method swaps its arguments
 * and calls the matching To method.
 */
using System.IO;

namespace Jam.ExtensionMethods {
    public static class StringPathExtensions {
        #region Public Methods and Operators

        public static string GetAbsolutePathFrom(this string pToPath, string pFromPath) {
            return GetAbsolutePathTo(pFromPath, pToPath);
        }
        
        public static string GetAbsolutePathTo(this string pFromPath, string pToPath) {
            var fileName = Path.GetFileName(pFromPath);
            var fromDirectoryName = pFromPath;

            // When pFromPath ends in a name, that name is cut off and the target is resolved
            // against the remaining directory, so "C:\a\b.txt" with "..\c" gives "C:\c". A
            // directory without a trailing separator is cut the same way.
            if (fileName.IsNotNullOrEmpty())
                fromDirectoryName = pFromPath.Substring(0, pFromPath.Length - fileName.Length);

            return Path.GetFullPath(Path.Combine(fromDirectoryName, pToPath));
        }

        public static string GetRelativePathFrom(this string pToPath, string pFromPath) {
            return GetRelativePathTo(pFromPath, pToPath);
        }

        public static string GetRelativePathTo(this string pFromPath, string pToPath) {
            var getFullPath = GetFullPath();

            // Directories get exactly one trailing separator, so MakeRelativeUri treats them as
            // folders rather than as files to step out of.
            var fromUri = new System.Uri(getFullPath(new FileInfo(pFromPath)));
            var toUri = new System.Uri(getFullPath(new FileInfo(pToPath)));

            // The relative URI is percent-encoded and uses forward slashes, so it is unescaped and
            // its slashes become the platform separator.
            return System.Uri.UnescapeDataString(fromUri.MakeRelativeUri(toUri).ToString()).Replace('/', Path.DirectorySeparatorChar);
        }

        #endregion

        #region Private Methods

        private static System.Func<FileSystemInfo, string> GetFullPath() {
            return e => e is DirectoryInfo directory
                ? directory.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar
                : e.FullName;
        }

        #endregion
    }
}
