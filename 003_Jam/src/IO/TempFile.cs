/*
 * Builds a unique temporary file path, optionally under an application temp folder that it
 * creates, and removes the file and any created folder when the object is disposed. Deletion
 * either runs at once, retrying until WaitForDeletionTimeout passes, or is queued in a static
 * dictionary keyed by path. That queue is emptied by CleanFiles, which also runs on process exit.
 * A failed immediate deletion that is not meant to throw joins the same queue. Only Dispose()
 * triggers cleanup; the finalizer deletes nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using jz = global::FxResources.Jam.Utils.Strings;

namespace Jam.IO
{
    public class TempFile : IDisposable
    {
        /// <summary>
        /// Holds the delete action and error flag captured when a path is queued.
        /// </summary>
        private struct DeletionEntry
        {
            public TempFile.DeleteHandler DeleteAction;

            public bool ThrowOnError;

            public DeletionEntry(TempFile.DeleteHandler pDeleteAction, bool pThrowOnError)
            {
                DeleteAction = pDeleteAction;
                ThrowOnError = pThrowOnError;
            }
        }

        private delegate void DeleteHandler(string pPath);

        /// <summary>
        /// Paths waiting for deletion, shared by all instances. Keying by path queues each path
        /// only once, and Dispose locks the dictionary while adding to it.
        /// </summary>
        private static readonly Dictionary<string, TempFile.DeletionEntry> filesToDelete;

        /// <summary>
        /// True only when this instance created the temp folder, in which case disposal also
        /// removes that folder once it is empty.
        /// </summary>
        private readonly bool directoryCreated;

        private readonly string fileName;

        private readonly string tempPath;

        private bool disposed;

        /// <summary>
        /// How long, in milliseconds, DeleteWithRetry keeps retrying; it is static, so it applies
        /// to every instance.
        /// </summary>
        private static int waitForDeletionTimeout;

        static TempFile()
        {
            filesToDelete = new Dictionary<string, TempFile.DeletionEntry>();
            // Hooking ProcessExit gives queued paths a final deletion attempt at shutdown.
            AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
            WaitForDeletionTimeout = 5000;
        }

        /// <summary>
        /// Empty arguments make the main constructor pick the application temp folder and a
        /// generated name.
        /// </summary>
        public TempFile() : this(string.Empty, string.Empty)
        {
        }

        public TempFile(bool pWaitForDeletion) : this(string.Empty, string.Empty)
        {
            WaitForDeletion = pWaitForDeletion;
        }

        public TempFile(string pTempFileNameOrExtension) : this(string.Empty, pTempFileNameOrExtension)
        {
        }

        public TempFile(string pTempPath, string pFileName) : this(pTempPath, pFileName, false)
        {
        }

        public TempFile(string pTempPath, string pFileName, bool pCreateEmptyFile)
            : this(pTempPath, pFileName, pCreateEmptyFile, false)
        {
        }

        public TempFile(string pTempPath, string pFileName, bool pCreateEmptyFile, bool pUseTempFolderAsRoot)
        {
            tempPath = pTempPath;
            fileName = pFileName;

            // The application temp folder is used when no path is given, or when
            // pUseTempFolderAsRoot is set and the given path is relative.
            if (string.IsNullOrEmpty(tempPath)
                || (pUseTempFolderAsRoot && Path.IsPathRooted(tempPath) == false))
            {
                // A relative path is appended to the temp root with the resource string between
                // them. If the path already starts with that string, it is concatenated directly,
                // so the string is not doubled.
                if (pUseTempFolderAsRoot
                    && string.IsNullOrEmpty(pTempPath) == false
                    && pTempPath.Equals(jz.dvr(13873), StringComparison.Ordinal) == false)
                {
                    if (tempPath.StartsWith(jz.dvr(13873), StringComparison.OrdinalIgnoreCase))
                    {
                        tempPath = Files.GetApplicationTempPath() + tempPath;
                    }
                    else
                    {
                        tempPath = Files.GetApplicationTempPath() + jz.dvr(13873) + tempPath;
                    }
                }
                else
                {
                    tempPath = Files.GetApplicationTempPath();
                }

                // Creation is recorded so that Dispose knows to remove the folder as well.
                if (Directory.Exists(tempPath) == false)
                {
                    Directory.CreateDirectory(tempPath);
                    directoryCreated = true;
                }
            }

            // Without a name, a generated temp file name is used. A short name of at most six
            // characters that starts with the resource prefix is instead appended to the stem of a
            // generated name.
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = Files.GetTempFileName();
            }
            else if (fileName.StartsWith(jz.dvr(13875), StringComparison.Ordinal)
                && fileName.Length <= 6)
            {
                fileName = Path.GetFileNameWithoutExtension(Files.GetTempFileName()) + fileName;
            }

            filePath = Path.Combine(tempPath, fileName);

            if (string.IsNullOrEmpty(FileExtension) == false)
            {
                filePath = Path.ChangeExtension(FilePath, FileExtension);
            }

            filePath = Files.GetFileNameIfFileExists(FilePath, pCreateEmptyFile);
        }

        /// <summary>
        /// Passing false means nothing is deleted here; the object is only marked disposed.
        /// </summary>
        ~TempFile()
        {
            Dispose(false);
        }

        public static int WaitForDeletionTimeout
        {
            get
            {
                return waitForDeletionTimeout;
            }
            set
            {
                waitForDeletionTimeout = value;
            }
        }

        public string FileExtension
        {
            get
            {
                return fileExtension;
            }
            set
            {
                fileExtension = value;
            }
        }

        public string FilePath
        {
            get
            {
                return filePath;
            }
        }

        public bool ThrowErrorIfDeletionFails
        {
            get
            {
                return throwErrorIfDeletionFails;
            }
            set
            {
                throwErrorIfDeletionFails = value;
            }
        }

        private bool waitForDeletion = true;

        [DefaultValue(true)]
        public bool WaitForDeletion
        {
            get
            {
                return waitForDeletion;
            }
            set
            {
                waitForDeletion = value;
            }
        }

        /// <summary>
        /// Tries to delete every queued path. Errors are swallowed per path, and entries stay in
        /// the dictionary afterwards.
        /// </summary>
        public static void CleanFiles()
        {
            foreach (KeyValuePair<string, TempFile.DeletionEntry> entry in filesToDelete)
            {
                DeleteFileOrDirectory(entry.Key);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleanup happens only on explicit disposal and only once, because disposed is set on
        /// every call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed == false
                && disposing == true)
            {
                TempFile.DeleteHandler deleteAction = null;
                string path = string.Empty;

                // If the file is missing and no folder was created, deleteAction stays null and
                // DeleteWithRetry returns immediately.
                if (System.IO.File.Exists(FilePath))
                {
                    deleteAction = System.IO.File.Delete;
                    path = FilePath;
                }

                // If a directory was created, the file is deleted first and then the directory,
                // when nothing else is left in it.
                if (directoryCreated)
                {
                    // The file path is captured before path is switched to the folder. The lambda
                    // then deletes the file first and removes the folder only if nothing else
                    // remains in it.
                    string lFile = path;
                    deleteAction = pPath =>
                    {
                        if (lFile.Length > 0)
                        {
                            System.IO.File.Delete(lFile);
                        }

                        if (System.IO.Directory.GetFileSystemEntries(pPath).Length == 0)
                        {
                            System.IO.Directory.Delete(pPath);
                        }
                    };
                    path = tempPath;
                }

                // Either block the caller until deletion succeeds or times out, or defer the
                // deletion to CleanFiles.
                if (WaitForDeletion)
                {
                    DeleteWithRetry(deleteAction, path, ThrowErrorIfDeletionFails);
                }
                else
                {
                    lock (filesToDelete)
                    {
                        if (filesToDelete.ContainsKey(path) == false)
                        {
                            filesToDelete.Add(path, new TempFile.DeletionEntry(deleteAction, ThrowErrorIfDeletionFails));
                        }
                    }
                }
            }

            disposed = true;
        }

        private static void OnProcessExit(object sender, EventArgs e)
        {
            CleanFiles();
        }

        private static void DeleteWithRetry(TempFile.DeleteHandler pDeleteAction, string pPath, bool pThrowOnError)
        {
            if (pDeleteAction == null)
            {
                return;
            }

            // The loop retries every 200 ms until success or timeout, which is about 25 attempts
            // with the 5000 ms default. It always runs at least once, even with a timeout of 0.
            DateTime start = DateTime.Now;
            Exception lastError = null;
            bool deleted = false;

            do
            {
                try
                {
                    pDeleteAction(pPath);
                    deleted = true;
                }
                catch (Exception ex)
                {
                    lastError = ex;

                    Thread.Sleep(200);
                }
            }
            while (deleted == false && (start.AddMilliseconds(WaitForDeletionTimeout) > DateTime.Now));

            if (deleted || lastError == null)
            {
                return;
            }

            if (pThrowOnError)
            {
                // The last failure is handed to the caller of Dispose.
                throw lastError;
            }

            // Without throwing, the path is queued so that CleanFiles can try again later.
            if (filesToDelete.ContainsKey(pPath) == false)
            {
                filesToDelete.Add(pPath, new TempFile.DeletionEntry(pDeleteAction, pThrowOnError));
            }
        }

        private static void DeleteFileOrDirectory(string pPath)
        {
            try
            {
                if (System.IO.File.Exists(pPath) == false && System.IO.Directory.Exists(pPath) == false)
                {
                    return;
                }

                // Attributes tell folders from files, since each needs a different delete call.
                if ((System.IO.File.GetAttributes(pPath) & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory)
                {
                    // Folders inside the application temp path are deleted with their contents;
                    // any other folder is deleted only if it is empty.
                    if (pPath.Contains(Files.GetApplicationTempPath()) == false)
                    {
                        System.IO.Directory.Delete(pPath);
                    }
                    else
                    {
                        System.IO.Directory.Delete(pPath, true);
                    }
                }
                else
                {
                    System.IO.File.Delete(pPath);
                }
            }
            catch (Exception)
            {
            }
        }

        private string fileExtension;

        private readonly string filePath;

        private bool throwErrorIfDeletionFails;
    }
}
