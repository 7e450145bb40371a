using Jam.ActiveDirectory;
using Jam.Diagnostics.Testsuite.Interfaces;
using Jam.Diagnostics.Testsuite.Results;
using Jam.Diagnostics.Testsuite.Utils;
using Jam.ExtensionMethods;
using Jam.Properties;

namespace Jam.Diagnostics.Testsuite.Tests.Network {
    /// <summary>
    ///     Test whether the given user is available in Active Directory.
    /// </summary>
    public class ADUserAvailableTest : DiagnosticTestBase {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ADUserAvailableTest" /> class.
        /// </summary>
        /// <param name="pUsername">The name of the user, which should be found in Active Directory.</param>
        public ADUserAvailableTest(string pUsername) {
            // No null check: a null name never equals a listed user, so it always ends in Failure.
            this.Username = pUsername;
        }

        public string Username { get; set; }

        /// <summary>
        ///     Executes the diagnostic test which should be carried out.
        /// </summary>
        public override IDiagnosticTestResult Execute() {
            // Enumerates every user in the directory, so run time grows with directory size.
            try {
                foreach (string user in ADUtils.GetAllUsers()) {
                    // Exact ordinal comparison: differing case or a domain prefix reports the user as
                    // missing.
                    if (user == this.Username) {
                        return new DiagnosticDefaultTestResult(
                            DiagnosticTestState.Success, Resources.User0WasFoundInTheDomain.FormatString(this.Username));
                    }
                }
            } catch (System.Runtime.InteropServices.COMException e) {
                // No reachable domain.
                return new DiagnosticDefaultTestResult(DiagnosticTestState.Failure,
                    Resources.ADIsNotAvailable0.FormatString(e.Message));
            }

            // Also the result when the user list is empty.
            return new DiagnosticDefaultTestResult(DiagnosticTestState.Failure,
                Resources.User0WasNotFoundInTheDomain.FormatString(this.Username));
        }
    }
}
