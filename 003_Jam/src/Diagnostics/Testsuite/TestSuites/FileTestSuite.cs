using System.Collections.Generic;
using Jam.Diagnostics.Testsuite.Tests.FileSystem;

namespace Jam.Diagnostics.Testsuite.TestSuites {
    /// <summary>
    ///     Testsuite for general file testing like existence or accessibility.
    /// </summary>
    public class FileTestSuite : DiagnosticTestSuiteBase {
        /// <summary>
        ///     ctor
        /// </summary>
        public FileTestSuite() {
        }

        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="pFileList">
        ///     List of key-value pairs of paths and flags indicating the type of test on the
        ///     path
        /// </param>
        public FileTestSuite(IDictionary<string, FileTestFlags> pFileList)
            : this() {
            // Each dictionary entry can carry its own flags, unlike the list constructor which
            // applies one set to all.
            foreach (KeyValuePair<string, FileTestFlags> entry in pFileList) {
                this.AddFile(entry.Key, entry.Value);
            }
        }

        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="pFileList">A list of files, which should be tested.</param>
        /// <param name="pFlags">
        ///     Specifies whether files should exist, be accessible or neither of these two.
        /// </param>
        public FileTestSuite(IEnumerable<string> pFileList, FileTestFlags pFlags)
            : this() {
            // Duplicate paths are not merged; each occurrence registers its own tests.
            foreach (string s in pFileList) {
                this.AddFile(s, pFlags);
            }
        }

        /// <summary>
        ///     Adds the file specified at <paramref name="pFilePath" /> to the testsuite.
        /// </summary>
        /// <param name="pFilePath">The path to the file, to test for.</param>
        /// <param name="pFlags">The flags to indicate the check modes for the file.</param>
        public void AddFile(string pFilePath, FileTestFlags pFlags = FileTestFlags.All) {
            // Flags combine, so one path can register both an existence and an access test; with
            // neither flag set it registers nothing.
            if (pFlags.HasFlag(FileTestFlags.Existance)) {
                this.RegisterTest(new FileExistsTest(pFilePath));
            }

            // Registered after the existence test so a missing file reports its cause first when
            // results follow registration order.
            if (pFlags.HasFlag(FileTestFlags.Access)) {
                this.RegisterTest(new FileAccessTest(pFilePath));
            }
        }
    }
}
