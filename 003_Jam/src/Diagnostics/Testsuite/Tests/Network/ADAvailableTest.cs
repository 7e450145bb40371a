using System.DirectoryServices.ActiveDirectory;
using Jam.Diagnostics.Testsuite.Interfaces;
using Jam.Diagnostics.Testsuite.Results;
using Jam.Diagnostics.Testsuite.Utils;
using Jam.ExtensionMethods;
using Jam.Properties;

namespace Jam.Diagnostics.Testsuite.Tests.Network {
    /// <summary>
    ///     Test the presence and the availability of Active Directory.
    /// </summary>
    public class ADAvailableTest : DiagnosticTestBase {
        /// <summary>
        ///     Executes the check.
        /// </summary>
        /// <returns></returns>
        public override IDiagnosticTestResult Execute() {
            // Only the lookup's success matters; the returned domain is discarded.
            try {
                Domain.GetCurrentDomain();
            } catch (ActiveDirectoryObjectNotFoundException e) {
                // Not-found and directory operation errors become Failure; any other exception from the lookup
                // propagates to the caller instead of producing a result.
                return new DiagnosticDefaultTestResult(DiagnosticTestState.Failure,
                    Resources.ADIsNotAvailable0.FormatString(e.Message));
            } catch (ActiveDirectoryOperationException e) {
                return new DiagnosticDefaultTestResult(DiagnosticTestState.Failure,
                    Resources.ADIsNotAvailable0.FormatString(e.Message));
            }

            // Reached only when the current domain resolved without throwing.
            return new DiagnosticDefaultTestResult(
                DiagnosticTestState.Success, Resources.ADIsAvailable);
        }
    }
}
