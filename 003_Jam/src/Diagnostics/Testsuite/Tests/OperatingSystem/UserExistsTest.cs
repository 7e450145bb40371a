using System;
using System.Management;
using Jam.Diagnostics.Testsuite.Interfaces;
using Jam.Diagnostics.Testsuite.Results;
using Jam.Diagnostics.Testsuite.Utils;
using Jam.ExtensionMethods;
using Jam.Properties;

namespace Jam.Diagnostics.Testsuite.Tests.OperatingSystem
{
    /// <summary>
    /// Prüft ob ein lokaler Windows-Benutzer existiert.
    /// </summary>
    public class UserExistsTest : DiagnosticTestBase
    {
        #region Properties

        /// <summary>
        /// Compared case-sensitively against the account names WMI returns.
        /// </summary>
        public string Username { get; set; }

        #endregion

        #region Ctors

        /// <summary>
        /// Erstellt eine neue <see cref="UserExistsTest"/>-Instanz.
        /// </summary>
        public UserExistsTest(string pUser)
        {
            Username = pUser;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Führt den Test aus und gibt das Ergebnis zurück.
        /// </summary>
        /// <returns>Ein <see cref="IDiagnosticTestResult"/>-Test mit dem Ergebnis des Testdurchlaufs.</returns>
        public override IDiagnosticTestResult Execute()
        {
            var result = new DiagnosticDefaultTestResult();

            // Starts as not found, so the result stays a failure unless a matching account turns
            // up.
            result.State = DiagnosticTestState.Failure;
            result.Message = Resources.User0NotFound.FormatString(Username);

            // Queries only the Win32_UserAccount instances of local accounts, leaving domain
            // accounts out.
            using (var directoryEntrys = new ManagementObjectSearcher(new SelectQuery("Win32_UserAccount", "LocalAccount = True")))
            using (var objectCollection = directoryEntrys.Get())
                foreach (var managementObject in objectCollection)
                    using (var directoryEntry = (ManagementObject)managementObject)
                        if (Username.Equals((string)directoryEntry["name"], StringComparison.Ordinal))
                        {
                            result.State = DiagnosticTestState.Success;
                            result.Message = Resources.User0WasFound.FormatString(Username);
                        }

            // Later accounts are still enumerated and disposed after a match; a duplicate match
            // only sets the same success again.
            return result;
        }
        #endregion
    }
}
