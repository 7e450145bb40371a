namespace Jam.Diagnostics.Testsuite.Tests.FileSystem {
    /// <summary>
    ///     Base class for all file tests.
    /// </summary>
    public abstract class FileTestBase : DiagnosticTestBase {
        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="pFilePath">The file to be tested.</param>
        protected FileTestBase(string pFilePath) {
            // Null and empty are accepted here; each derived test reports them as Warning at
            // execution.
            this.FilePath = pFilePath;
        }

        /// <summary>
        ///     The file path which should be tested.
        /// </summary>
        public string FilePath { get; set; }
    }
}
