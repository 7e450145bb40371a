/*
 * Checks whether one file path can be accessed and maps the outcome to a three-way result: Warning
 * when the path is null or empty, Success when Files.IsAccessible reports true, and Failure
 * otherwise. The constructor gives the test its fixed name and description, and each Execute call
 * builds a new result object.
 */
using Jam.Diagnostics.Testsuite.Interfaces;
using Jam.Diagnostics.Testsuite.Results;
using Jam.Diagnostics.Testsuite.Utils;
using Jam.ExtensionMethods;
using Jam.IO;
using Jam.Properties;

namespace Jam.Diagnostics.Testsuite.Tests.FileSystem {
    /// <summary>
    ///     Tests whether a given file is accessible.
    /// </summary>
    public class FileAccessTest : FileTestBase {
        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="pFilePath">The file which should be tested.</param>
        public FileAccessTest(string pFilePath)
            : base(pFilePath) {
            this.Name = @"File Access";
            this.Description = @"Checks whether a file can be opened for reading";
        }

        /// <summary>
        ///     Executes this instance.
        /// </summary>
        /// <returns></returns>
        public override IDiagnosticTestResult Execute() {
            // The result starts as NotExecuted with an empty message, but every branch below
            // overwrites both.
            DiagnosticDefaultTestResult result = new DiagnosticDefaultTestResult();

            // The path is checked first so that an unset path is reported as a Warning and is
            // never passed to Files.IsAccessible.
            if (this.FilePath.IsNullOrEmpty()) {
                result.State = DiagnosticTestState.Warning;
                result.Message = Resources.TheFilePathWasEmptyOrNull;
            } else if (Files.IsAccessible(this.FilePath)) {
                result.State = DiagnosticTestState.Success;
                result.Message = Resources.TheFileIsAccessible;
            } else {
                result.State = DiagnosticTestState.Failure;
                result.Message = Resources.FileCouldNotBeAccessed;
            }

            return result;
        }
    }
}
