using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Jam.IO
{
    /// <summary>
    /// File helpers: the application temp folder, text files, starting programs and documents,
    /// and file name checks.
    /// </summary>
    public static class Files
    {
        /// <summary>
        /// The flag of MoveFileEx that puts the delete off until the next restart.
        /// </summary>
        private const int MOVEFILE_DELAY_UNTIL_REBOOT = 0x4;

        /// <summary>
        /// The temp folder of this application: a folder named after the entry assembly (or the
        /// process when there is none) under the user's temp path, without a trailing separator.
        /// The folder is not created here.
        /// </summary>
        public static string GetApplicationTempPath()
        {
            // GetEntryAssembly is null when the process was started by unmanaged code.
            Assembly lEntryAssembly = Assembly.GetEntryAssembly();
            string lName = lEntryAssembly != null
                ? lEntryAssembly.GetName().Name
                : Process.GetCurrentProcess().ProcessName;

            // GetTempPath ends with a separator; Combine adds none after lName, so the result has
            // no trailing separator.
            return Path.Combine(Path.GetTempPath(), lName);
        }

        /// <summary>
        /// A new random file name (no folder) with the extension .tmp.
        /// </summary>
        public static string GetTempFileName()
        {
            return Path.ChangeExtension(Path.GetRandomFileName(), ".tmp");
        }

        /// <summary>
        /// Returns pPath when no file or folder of that name exists, else the first free
        /// "name (N).ext" beside it. With pCreateEmptyFile the returned file is created empty.
        /// </summary>
        public static string GetFileNameIfFileExists(string pPath, bool pCreateEmptyFile)
        {
            string lPath = pPath;
            // GetDirectoryName gives null for a root path such as "C:\", and the empty folder then
            // keeps the new names relative.
            string lFolder = Path.GetDirectoryName(pPath) ?? string.Empty;
            string lName = Path.GetFileNameWithoutExtension(pPath);
            string lExtension = Path.GetExtension(pPath);

            // A folder of that name counts as taken too. The number is always added to the
            // original name: "a.txt" taken gives "a (1).txt", then "a (2).txt", never "a (1)
            // (1).txt".
            for (int lNumber = 1; File.Exists(lPath) || Directory.Exists(lPath); lNumber++)
            {
                lPath = Path.Combine(lFolder, string.Format("{0} ({1}){2}", lName, lNumber, lExtension));
            }

            if (pCreateEmptyFile)
            {
                // CreateNew throws IOException if a file of that name appears after the check
                // above.
                using (new FileStream(lPath, FileMode.CreateNew, FileAccess.Write))
                {
                }
            }

            return lPath;
        }

        /// <summary>
        /// Writes pText to pPath, creating its folder when missing. An existing file is appended
        /// to when pAppend is set, else replaced when pOverwrite is set; with neither an
        /// IOException is thrown. A null pEncoding means UTF-8.
        /// </summary>
        public static void SaveToTxtFile(this string pText, string pPath, bool pOverwrite = true, bool pAppend = false, Encoding pEncoding = null)
        {
            Encoding lEncoding = pEncoding ?? Encoding.UTF8;
            // GetFullPath resolves a bare file name against the current directory, so lFolder is
            // that directory.
            string lFolder = Path.GetDirectoryName(Path.GetFullPath(pPath));

            if (!string.IsNullOrEmpty(lFolder) && !Directory.Exists(lFolder))
            {
                Directory.CreateDirectory(lFolder);
            }

            if (File.Exists(pPath))
            {
                // pAppend wins over pOverwrite.
                if (pAppend)
                {
                    File.AppendAllText(pPath, pText, lEncoding);
                    return;
                }

                if (!pOverwrite)
                {
                    throw new IOException(string.Format("The file '{0}' already exists.", pPath));
                }
            }

            // Also reached when the file does not exist yet, whatever pAppend and pOverwrite are.
            // Encoding.UTF8 writes a byte order mark first.
            File.WriteAllText(pPath, pText, lEncoding);
        }

        /// <summary>
        /// Reads the whole text of pPath (the encoding is taken from its byte order mark, else
        /// UTF-8).
        /// </summary>
        public static string ReadFromTxtFile(string pPath)
        {
            return File.ReadAllText(pPath);
        }

        /// <summary>
        /// Asks Windows to delete pPath at the next restart (MoveFileEx with
        /// MOVEFILE_DELAY_UNTIL_REBOOT). Returns false when Windows refuses.
        /// </summary>
        public static bool DeleteAfterReboot(string pPath)
        {
            // A null new name makes MoveFileEx delete the file instead of moving it.
            return NativeMethods.MoveFileEx(pPath, null, MOVEFILE_DELAY_UNTIL_REBOOT);
        }

        /// <summary>
        /// Opens a document, URL or program through the shell. Throws Win32Exception when nothing
        /// can open it.
        /// </summary>
        public static void Exec(string pFileName)
        {
            // The handle is released at once; the started program keeps running. Process.Start can
            // return null when an already running program takes the request, and using accepts
            // null.
            using (Process.Start(new ProcessStartInfo(pFileName) { UseShellExecute = true }))
            {
            }
        }

        /// <summary>
        /// Starts pFileName with pArguments in a hidden window; with pWait it waits until the
        /// program has ended.
        /// </summary>
        public static void Exec(string pFileName, string pArguments, bool pWait)
        {
            // Passing 0 means no waiting at all.
            Exec(pFileName, pArguments, pWait ? Timeout.Infinite : 0, true);
        }

        /// <summary>
        /// Starts pFileName with pArguments, hidden when pHidden is set, and waits up to
        /// pWaitMilliseconds for it to end (0: no wait, Timeout.Infinite: until it ends).
        /// </summary>
        public static void Exec(string pFileName, string pArguments, int pWaitMilliseconds, bool pHidden)
        {
            // A null pArguments becomes an empty argument string.
            var lStartInfo = new ProcessStartInfo(pFileName, pArguments ?? string.Empty);

            if (pHidden)
            {
                lStartInfo.CreateNoWindow = true;
                lStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }

            using (Process lProcess = Process.Start(lStartInfo))
            {
                // WaitForExit returns at the timeout without ending the program.
                if (lProcess != null && pWaitMilliseconds != 0)
                {
                    lProcess.WaitForExit(pWaitMilliseconds);
                }
            }
        }

        /// <summary>
        /// True when the file can be opened for reading.
        /// </summary>
        public static bool IsAccessible(string pPath)
        {
            try
            {
                // FileShare.ReadWrite lets a file that another process holds open for writing
                // still count as accessible.
                using (new FileStream(pPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // Any failure, a bad or missing path included, counts as not accessible.
                return false;
            }
        }

        /// <summary>
        /// True for a PowerShell script (.ps1).
        /// </summary>
        public static bool IsPowerShellScript(string pPath)
        {
            return string.Equals(Path.GetExtension(pPath), ".ps1", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True for a VBScript file (.vbs).
        /// </summary>
        public static bool IsVisualBasicScript(string pPath)
        {
            return string.Equals(Path.GetExtension(pPath), ".vbs", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// pPath without the characters that are not allowed in a path.
        /// </summary>
        public static string MakePathValid(string pPath)
        {
            char[] lInvalid = Path.GetInvalidPathChars();
            // Characters are removed, not replaced, so the result can be shorter or empty.
            return new string(pPath.Where(c => !lInvalid.Contains(c)).ToArray());
        }

        /// <summary>
        /// pFileName without the characters that are not allowed in a file name.
        /// </summary>
        public static string MakeFileNameValid(string pFileName)
        {
            char[] lInvalid = Path.GetInvalidFileNameChars();
            return new string(pFileName.Where(c => !lInvalid.Contains(c)).ToArray());
        }

        /// <summary>
        /// A null, empty or rooted path as it is; a relative one under the folder of the entry
        /// assembly (or the application base folder when there is no entry assembly).
        /// </summary>
        public static string GetAssemblyRelativePath(string pPath)
        {
            if (string.IsNullOrEmpty(pPath) || Path.IsPathRooted(pPath))
            {
                return pPath;
            }

            Assembly lEntryAssembly = Assembly.GetEntryAssembly();
            // Location is the full path of the assembly file, so its folder is taken.
            string lFolder = lEntryAssembly != null
                ? Path.GetDirectoryName(lEntryAssembly.Location)
                : AppDomain.CurrentDomain.BaseDirectory;

            return Path.Combine(lFolder, pPath);
        }

        private static class NativeMethods
        {
            /// <summary>
            /// SetLastError keeps the Win32 error for Marshal.GetLastWin32Error after a false
            /// return.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool MoveFileEx(string pExistingFileName, string pNewFileName, int pFlags);
        }
    }
}
