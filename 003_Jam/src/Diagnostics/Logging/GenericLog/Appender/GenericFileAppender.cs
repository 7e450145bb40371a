/*
 * Appends log lines to a text file and rotates or trims it before each write, according to
 * BackupMode. WriteInternal holds a lock on the instance while it checks the current file, chooses
 * a backup step, then writes the line. Size mode shifts numbered copies (.1, .2, ...) and starts a
 * new file. EveryDay renames the file with a date suffix and prunes the oldest copies. None drops
 * bytes from the start of the file to make room. Directory, name, encoding and limits come from
 * the properties, which replace empty input with defaults.
 */
namespace Jam.Diagnostics.Logging.GenericLog.Appender {
    using Jam;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System;
    using System.Linq;
    using System.Security.AccessControl;
    using System.Text;
    using Path = System.IO.Path;
    using SpecialFolder = System.Environment.SpecialFolder;

    public class GenericFileAppender : GenericTextAppenderBase {
        private static readonly Encoding sDefaultEncoding = Encoding.UTF8;
        /// <summary>
        /// Defaults to the product folder under the user's application data directory.
        /// </summary>
        private static readonly string sDefaultDirectory = Jam.IO.Paths.GetProductPath(SpecialFolder.ApplicationData);

        public const string cDefaultFileName = "log.txt";
        private const FileBackupMode cDefaultBackupMode = FileBackupMode.Size;

        private Encoding encoding = sDefaultEncoding;
        private string fileDirectory = sDefaultDirectory;

        private string fileName = "log.txt";

        private int maxBackupFiles = 5;
        /// <summary>
        /// 5242880 bytes is 5 × 1024 × 1024, that is 5 MiB.
        /// </summary>
        private long maxFileSize = 5242880;
        private FileBackupMode backupMode = FileBackupMode.Size;

        public FileBackupMode BackupMode {
            get => backupMode;
            set => backupMode = value;
        }

        public Encoding Encoding {
            get => encoding;
            // Null falls back to UTF-8, so byte counts in WriteInternal always have an encoding.
            set => encoding = value ?? sDefaultEncoding;
        }

        public string FileDirectory {
            get => fileDirectory;
            set => fileDirectory = string.IsNullOrEmpty(value) ? sDefaultDirectory : Jam.IO.Files.MakePathValid(value);
        }

        public string FileName {
            get => fileName;
            set => fileName = string.IsNullOrEmpty(value) ? "log.txt" : Jam.IO.Files.MakeFileNameValid(value);
        }

        public string FilePath {
            get => Path.Combine(fileDirectory, fileName);
            // An empty value resets both the directory and the file name to their defaults;
            // otherwise the value is split into directory and file name parts.
            set {
                while (string.IsNullOrEmpty(value)) {
                    fileDirectory = sDefaultDirectory;
                    fileName = $"{cDefaultFileName}";

                    return;
                }

                fileDirectory = Jam.IO.Files.MakePathValid(Path.GetDirectoryName(value));
                string vFileName = Path.GetFileName(value);

                // A value ending in a directory separator has an empty file name part and gets
                // "log.txt".
                fileName = string.IsNullOrEmpty(vFileName) ? 
                    cDefaultFileName :
                    Jam.IO.Files.MakePathValid(vFileName);


            }
        }

        public int MaxBackupFiles {
            get => maxBackupFiles;
            set {
                // The loop throws on its first pass, so it works as a guard. Zero is accepted.
                while (value < 0) {
                    throw new ArgumentOutOfRangeException("MaxBackupFiles", $"{nameof(MaxBackupFiles)} must be greater than zero");
                }

                maxBackupFiles = value;
            }
        }

        public long MaxFileSize {
            get => maxFileSize;
            set {
                while (value < 0) {
                    throw new ArgumentOutOfRangeException("MaxFileSize", $"{nameof(MaxFileSize)} must be greater than zero");
                }

                maxFileSize = value;
            }
        }

        protected override void WriteInternal(string pMessage, Jam.Logging.LogLevel pLevel) {
            while (true) {
                // The lock on the instance serialises the check, rotation and write, so two
                // threads on one appender cannot rotate the same file twice.
                lock (this) {
                    FileBackupMode vBackupMode = BackupMode;

                    // Runs at most once (break after the switch). When no file exists yet, no
                    // backup is needed and the write creates it.
                    while (File.Exists(FilePath)) {
                        FileInfo vInfo = new FileInfo(FilePath);

                        switch (vBackupMode) {
                            case FileBackupMode.None:

                                // The size is measured in the configured encoding, including the
                                // newline, so the limit is compared in bytes on disk.
                                int vEntryLength = Encoding.GetByteCount(pMessage + Environment.NewLine);
                                // For example, a 5,242,800-byte file and a 100-byte entry total
                                // 5,242,900, which exceeds 5,242,880 and triggers trimming.
                                if (vInfo.Length + vEntryLength > MaxFileSize) {
                                    PerformBackupCopyTruncate(vEntryLength);
                                }

                                break;
                            case FileBackupMode.Size:

                                // Same byte test as above, but the full file is moved to a
                                // numbered backup instead of being trimmed.
                                if (vInfo.Length + Encoding.GetByteCount(pMessage + Environment.NewLine) > MaxFileSize) {
                                    PerformBackupMove(FileBackupMode.Size);
                                }

                                break;
                            case FileBackupMode.EveryDay:

                                // Rotates when the file was created on an earlier calendar day in
                                // local time.
                                if (vInfo.CreationTime.Date < DateTime.Now.Date) {
                                    PerformBackupMove(FileBackupMode.EveryDay);
                                }

                                break;
                        }
                        break;
                    }

                    // Writes after any rotation, so the new line lands in the new or trimmed file.
                    Jam.IO.Files.SaveToTxtFile(pMessage + Environment.NewLine, FilePath, false, true, Encoding);
                }

                break;
            }
        }

        private void PerformBackupMove(FileBackupMode pBackupMode) {
            switch (pBackupMode) {
                case FileBackupMode.Size:
                    // Removes the highest-numbered copy first to free its name; when
                    // MaxBackupFiles is 0, the copy removed is ".1".
                    File.Delete(string.Format(CultureInfo.InvariantCulture, "{0}.{1}", FilePath, Math.Max(MaxBackupFiles, 1)));

                    // Counts downward so each target name is already free. For example, with 3
                    // copies: delete .3, move .2 to .3, move .1 to .2, then the live file becomes
                    // .1.
                    for (int vIterator = MaxBackupFiles - 1; vIterator > 0; vIterator--) {
                        if (!File.Exists(string.Format(CultureInfo.InvariantCulture, "{0}.{1}", FilePath, vIterator))) {
                            continue;
                        }
                        File.Move(string.Format(CultureInfo.InvariantCulture, "{0}.{1}", FilePath, vIterator),
                            string.Format(CultureInfo.InvariantCulture, "{0}.{1}", FilePath, vIterator + 1));
                    }

                    File.Move(FilePath, string.Format(CultureInfo.InvariantCulture, "{0}.{1}", FilePath, 1));

                    break;
                case FileBackupMode.EveryDay:
                    // The suffix uses DateFormat with the invariant culture.
                    File.Move(FilePath, string.Format(CultureInfo.InvariantCulture, "{0}.{1}", FilePath, DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture)));

                    string vDirectory = Path.GetDirectoryName(FilePath);

                    // Acts as an if: a path without a directory part searches the current
                    // directory.
                    while (string.IsNullOrEmpty(vDirectory)) {
                        vDirectory = Environment.CurrentDirectory;
                        continue;
                    }

                    // Matches every file whose name starts with the log file name, newest creation
                    // time first.
                    List<FileInfo> vFiles = Directory.GetFiles(vDirectory, $"{Path.GetFileName(FilePath)}*", SearchOption.TopDirectoryOnly).Select(pItem => new FileInfo(pItem)).OrderByDescending(pItem => pItem.CreationTime).ToList();

                    // Keeps the first MaxBackupFiles entries of that list and deletes the rest.
                    for (int vIterator = MaxBackupFiles; vIterator < vFiles.Count; vIterator++) {
                        vFiles[vIterator].Delete();
                    }

                    break;
            }
        }

        /// <summary>
        /// Removes the first pBytes bytes from the log by renaming it to ".org", copying the
        /// remainder into a new file with the original name, and deleting the renamed file.
        /// </summary>
        private void PerformBackupCopyTruncate(int pBytes) {
            string vTempFile = FilePath + ".org";
            File.Move(FilePath, vTempFile);

            FileStream vInputStream = new FileStream(vTempFile, FileMode.Open, FileAccess.Read, FileShare.Read);

            try {
                FileStream vOutputStream = new FileStream(FilePath, FileMode.Create, FileAccess.Write, FileShare.Read);

                try {
                    // Seeking past pBytes makes the copy start after the oldest bytes, so the file
                    // shrinks by about the size of the incoming entry.
                    long vNumberOfBytesSkipped = vInputStream.Seek(pBytes, SeekOrigin.Begin);

                    while (true) {
                        while (true) {
                            int vReadBytes;
                            byte[] vData = new byte[65536];

                            // Copies in chunks until Read returns 0 at the end of the file.
                            while ((vReadBytes = vInputStream.Read(vData, 0, 1024)) > 0) {
                                vOutputStream.Write(vData, 0, vReadBytes);
                            }
                            break;
                        }
                        break;
                    }

                    vOutputStream.Flush();
                } finally {
                    vOutputStream?.Dispose();
                }
            } finally {
                vInputStream?.Dispose();
            }

            // Runs only after both streams are disposed, so the renamed file is no longer open
            // when it is deleted.
            File.Delete(vTempFile);
        }
    }
}
