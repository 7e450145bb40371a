/*
 * Checks whether a user name appears among the members of a named group on the local machine,
 * using the WinNT directory provider. The result starts as Failure with a not-found message. It is
 * switched to Success only when a member name matches. A COMException raised while binding,
 * finding the group or listing its members ends as Failure carrying the exception text.
 */
using System;
using System.Collections;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using Jam.Diagnostics.Testsuite.Interfaces;
using Jam.Diagnostics.Testsuite.Results;
using Jam.Diagnostics.Testsuite.Utils;
using Jam.ExtensionMethods;
using Jam.Properties;

namespace Jam.Diagnostics.Testsuite.Tests.OperatingSystem
{
    /// <summary>
    /// Prüft ob ein lokaler Windows-Benutzer einer Gruppe angehört.
    /// </summary>
    public class UserIsInGroupTest : DiagnosticTestBase
    {
        #region Properties

        public string Username { get; set; }
        public string Group { get; set; }
        #endregion

        #region Ctors

        /// <summary>
        /// Erstellt eine neue <see cref="UserIsInGroupTest"/>-Instanz.
        /// </summary>
        public UserIsInGroupTest(string pUsername, string pGroup)
        {
            Username = pUsername;
            Group = pGroup;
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

            // Preset so that a group without a matching member, including an empty group, falls
            // through to the not-found result.
            result.State = DiagnosticTestState.Failure;
            result.Message = Jam.Properties.Resources.User0WasNotFoundInGroup1.FormatString(Username, Group);

            try
            {
                // Binds to the local computer by its machine name, then looks up the child named
                // Group whose schema class is group.
                using (DirectoryEntry directoryEntry = new DirectoryEntry("WinNT://" + Environment.MachineName))
                using (DirectoryEntry group = directoryEntry.Children.Find(Group, "group"))
                {
                    // Members is invoked on the native group object, and each returned item is
                    // wrapped in a DirectoryEntry to read its name. The comparison is ordinal and
                    // case-sensitive, e.g. admin does not match Admin.
                    foreach (var member in (IEnumerable)group.Invoke("Members", null))
                        using (var memberEntry = new DirectoryEntry(member))
                            if (Username.Equals(memberEntry.Name, StringComparison.Ordinal))
                            {
                                result.State = DiagnosticTestState.Success;
                                result.Message = Jam.Properties.Resources.User0WasFoundInGroup1.FormatString(Username, Group);
                            }

                    return result;
                }
            }
            catch (COMException ex)
            {
                result.State = DiagnosticTestState.Failure;
                result.Message = ex.Message;
                return result;
            }
        }
        #endregion
    }
}
