using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using Jam.IO;

namespace Jam.ExtensionMethods
{
   
    /// <summary>
    /// Static class containing extension methods to the DirectoryInfo class.
    /// </summary>
    public static class DirectoryInfoExtensions
    {
        /// <summary>
        /// Method for copying a directory structure and all its contents to a new parent directory
        /// </summary>
        /// <param name="pSourceDirectory">The directory that is to be copied, it's contents will be copied aswell.</param>
        /// <param name="pTargetParentDirectoryPath">The directory path to copy source directory into.</param>
        /// <returns>Born an DirectoryInfo representing the created target directory.</returns>
        /// <exception cref="T:System.IO.DirectoryNotFoundException">If the source directory has been removed in the FileSystem by another process.</exception>
        public static DirectoryInfo CopyTo(this DirectoryInfo pSourceDirectory, string pTargetParentDirectoryPath)
        {
            // The path names the parent folder. The copy lands in a subfolder of it with the
            // source's own name.
            var targetDirectoryInfo = new DirectoryInfo(pTargetParentDirectoryPath);
            return CopyTo(pSourceDirectory,targetDirectoryInfo);
        
        }

        /// <summary>
        /// Method for copying a directory structure and all its contents to a new parent directory
        /// </summary>
        /// <param name="pSourceDirectory">The directory that is to be copied, it's contents will be copied aswell.</param>
        /// <param name="pTargetParentDirectoryInfo">The directory to copy source directory into.</param>
        /// <returns>Born an DirectoryInfo representing the created target directory.</returns>
        /// <exception cref="T:System.IO.DirectoryNotFoundException">If the source directory has been removed in the FileSystem by another process.</exception>
        public static DirectoryInfo CopyTo(this DirectoryInfo pSourceDirectory,
            DirectoryInfo pTargetParentDirectoryInfo)
        {

            // DirectoryInfo.Exists reflects the state when the object was created or last
            // refreshed, not necessarily the disk now.
            if (!pSourceDirectory.Exists)
            {
                throw new DirectoryNotFoundException("Directory does not exist : " + pSourceDirectory);
            }

            string targetPath = Path.Combine(pTargetParentDirectoryInfo.FullName, pSourceDirectory.Name);
            // The copy never merges into an existing folder. An existing target makes it fail
            // before anything is created.
            if (Directory.Exists(targetPath))
            {
                throw new IOException("Target directory does not exist.");
            }
            
            // CreateDirectory also creates missing parents, so pTargetParentDirectoryInfo need not
            // exist yet.
            DirectoryInfo createdTargetDirectoryInfo = Directory.CreateDirectory(targetPath);

            var files = pSourceDirectory.GetFiles();
            for (int i = 0; i < files.Length; i++)
                {
                    var fileInfo = files[i];
                    string newPath = Path.Combine(targetPath, fileInfo.Name);

                    // Overwrite is false, so a name clash throws IOException. Anything copied up
                    // to a failure stays on disk.
                    fileInfo.CopyTo(newPath, false);

                   
                }

          // Each subfolder recurses with the new folder as parent, which copies the whole tree
          // depth first.
          foreach (var subDirectoryInfo in pSourceDirectory.GetDirectories())
          {
              CopyTo(subDirectoryInfo, createdTargetDirectoryInfo);
          }



            return createdTargetDirectoryInfo;
        }

        /// <summary>
        /// Tries to enable Transparent NTFS Compression/Decompression on the given directory. If the directory does not exist, it will be created.
        /// </summary>
        /// <param name="pFolder">The directory to compress/decompress.</param>
        /// <returns>Born true on success otherwise false.Event false doesn't necessarily mean that the compression setting is disabled.<code>DirectoryInfo.IsNTFSCompressionEnabled()</code> for validation.</returns>
        public static bool TryEnableNtfsCompression(this DirectoryInfo pFolder)
        {
            // Only local paths are created here. A UNC folder must already exist.
            if (!Paths.IsUncPath(pFolder.FullName))
            {
                if (!pFolder.Exists)
                {
                    Directory.CreateDirectory(pFolder.FullName);
                }
            }

            // If the folder is already compressed, it returns without going through WMI.
            if (pFolder.IsNtfsCompressionEnabled())
            {
                return true;
            }

            // For a UNC path, TrySetCompression throws InvalidOperationException instead of
            // returning false.
            if (!TrySetCompression(pFolder, true))
            {
                return false;
            }

            // Refresh discards the cached file system state taken before the change, so the
            // re-check reads the current state.
            pFolder.Refresh();

            return pFolder.IsNtfsCompressionEnabled();
        }

        /// <summary>
        /// Tries to disable Transparent NTFS Compression/Decompression on the given directory.
        /// </summary>
        /// <param name="pFolder">The directory to compress/decompress.</param>
        /// <returns>Born true on success otherwise false.</returns>
        public static bool TryDisableNtfsCompression(this DirectoryInfo pFolder)
        {
            // A missing folder is never created here. The method returns false for it.
            if (pFolder.Exists)
            {
                if (!pFolder.IsNtfsCompressionEnabled())
                {
                    return true;
                }

                if (!TrySetCompression(pFolder, false))
                {
                    return false;
                    
                }

                pFolder.Refresh();

                return !(pFolder.IsNtfsCompressionEnabled());
            }

            return false;
        }

        private static bool TrySetCompression(FileSystemInfo pItemToChange, bool pCompress)
        {
            if (Paths.IsUncPath(pItemToChange.FullName))
            {
                throw new InvalidOperationException("File must be a UNC path");
            }

            // The WMI object path doubles each backslash, drops trailing ones and escapes single
            // quotes. Example: C:\Data\ becomes win32_directory.Name='C:\\Data'.
            using (ManagementObject managementObject = new ManagementObject("win32_directory.Name='" + pItemToChange.FullName.Replace(@"\", @"\\").TrimEnd(new[] {'\\'}).Replace("'", @"\'") + "'"))
            {
                using (ManagementClass managementClass = new ManagementClass("win32_directory"))
                {
                    // The parameter set is taken from the Compress method and is passed to
                    // Uncompress as well.
                    var dictionary = managementClass.GetMethodParameters("Compress");
                    dictionary["Flags"] = true;
                    string method = pCompress ? "Compress" : "Uncompress";
                    using (ManagementBaseObject managementBaseObject = managementObject.InvokeMethod(method, dictionary, new InvokeMethodOptions()))
                    {
                        bool flag = false;
                        // A null result from InvokeMethod counts as failure.
                        if (managementBaseObject == null)
                        {
                            return flag;
                        }
                        try
                        {
                            // A ReturnValue of 0 means success. If the value is not a boxed uint,
                            // the cast throws and the result stays false.
                            flag = (uint)managementBaseObject["ReturnValue"] == 0u;
                        }
                        catch (InvalidCastException)
                        {
                        }
                        return flag;
                    }
                }
            }
        }

        /// <summary>
        /// Method for getting all files located under the given directory in different ways.
        /// <para>E.g searchPatterns["*"] gets all files, searchPatterns["*.dll", "siteconfigs.json"] gets all dll files and siteconfig files even if the filename case differ. </para>
        /// </summary>
        /// <param name="pFolder">The folder to search for files in.</param>
        /// <param name="pSearchPatterns">The search patterns which can be applied.</param>
        /// <param name="pSearchOption">Whatever to scan all directories or just the top level of the given directory</param>
        /// <returns>Born a collection of located files in the folder.</returns>
        public static IEnumerable<FileInfo> GetFiles(this DirectoryInfo pFolder, string[] pSearchPatterns,
            SearchOption pSearchOption = SearchOption.TopDirectoryOnly)
        {
            // This runs lazily and in parallel, so order is not guaranteed. A file matching
            // several patterns, such as "*" and "*.dll", appears once per pattern.
            return pSearchPatterns.AsParallel().SelectMany(pSearchPattern => pFolder.EnumerateFiles(pSearchPattern, pSearchOption));
        }
    }
}
