/*
 * Checks whether a file exists at one path with File.Exists and reports Warning for a null or
 * empty path, Success when the file is found and Failure otherwise. The path is put into the
 * success and failure messages.
 */
using System.IO;
using Jam.Diagnostics.Testsuite.Interfaces;
using Jam.Diagnostics.Testsuite.Results;
using Jam.Diagnostics.Testsuite.Utils;
using Jam.ExtensionMethods;
using Jam.Properties;

namespace Jam.Diagnostics.Testsuite.Tests.FileSystem {
    /// <summary>
    ///     Tests whether a given file exists.
    /// </summary>
    public class FileExistsTest : FileTestBase {
        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="pFilePath">The file which should be tested.</param>
        public FileExistsTest(string pFilePath)
            : base(pFilePath) {
        }

        /// <summary>
        ///     Executes this instance.
        /// </summary>
        /// <returns></returns>
        public override IDiagnosticTestResult Execute() {
            DiagnosticDefaultTestResult result = new DiagnosticDefaultTestResult();

            // File.Exists returns false for a null or empty path, so without this check an unset
            // path would be reported as a Failure.
            if (this.FilePath.IsNullOrEmpty()) {
                result.State = DiagnosticTestState.Warning;
                result.Message = Resources.TheFilePathWasEmptyOrNull;
            } else if (File.Exists(this.FilePath)) {
                result.State = DiagnosticTestState.Success;
                result.Message = Resources.File0WasFound.FormatString(this.FilePath);
            } else {
                result.State = DiagnosticTestState.Failure;
                result.Message = Resources.CouldNotFindFile0.FormatString(this.FilePath);
            }

            return result;
        }
    }
}
