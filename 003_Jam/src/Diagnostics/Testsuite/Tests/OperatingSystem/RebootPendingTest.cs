using System;
using System.IO;
using System.Security;
using Jam.Diagnostics.Testsuite.Interfaces;
using Jam.Diagnostics.Testsuite.Results;
using Jam.Diagnostics.Testsuite.Utils;
using Jam.Properties;
using Microsoft.Win32;

namespace Jam.Diagnostics.Testsuite.Tests.OperatingSystem
{
    /// <summary>
    /// Prüft ob beim System ein Neustart aussteht.
    /// </summary>
    public class RebootPendingTest : DiagnosticTestBase
    {
        #region Properties

        /// <summary>
        /// When true, a pending reboot makes the test fail; when false, the outcome is inverted.
        /// </summary>
        public bool FailIfRestartIsNeeded { get; set; }
        #endregion

        #region Ctors

        /// <summary>
        /// Erstellt ein neue <see cref="RebootPendingTest"/>-Instanz.
        /// </summary>
        /// <param name="pFailIfRestartIsNeeded">Gibt an ob der Test fehlschlagen soll oder nicht wenn System ein Neustart aussteht.</param>
        public RebootPendingTest(bool pFailIfRestartIsNeeded = true) : base(Jam.Properties.Resources.Is_Reboot_Pending_Test, Resources.RebootPendingTestDescription, true)
        {
            FailIfRestartIsNeeded = pFailIfRestartIsNeeded;
        }

        /// <summary>
        /// Führt den Test aus und gibt das Ergebnis zurück.
        /// </summary>
        /// <returns>Ein <see cref="IDiagnosticTestResult"/>-Test mit dem Ergebnis des Testdurchlaufs.</returns>
        public override IDiagnosticTestResult Execute()
        {
            var result = new DiagnosticDefaultTestResult();

            try
            {
                // Windows lists the files to replace at the next start in this value. Null means
                // the value or the key does not exist.
                object testValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Session Manager", "PendingFileRenameOperations", null);

                if (testValue == null)
                {
                    // The no-reboot case also inverts: it fails when FailIfRestartIsNeeded is
                    // false.
                    result.State = FailIfRestartIsNeeded ? DiagnosticTestState.Success : DiagnosticTestState.Failure;
                    result.Message = Resources.NoRebootIsNeeded;

                    return result;
                }

                result.State = FailIfRestartIsNeeded ? DiagnosticTestState.Failure : DiagnosticTestState.Success;
                result.Message = Resources.ARebootIsPending;
            }
            catch (SecurityException ex)
            {
                result.State = DiagnosticTestState.Failure;
                result.Message = ex.Message;
            }
            catch (ArgumentException ex)
            {
                result.State = DiagnosticTestState.Failure;
                result.Message = ex.Message;
            }
            catch (IOException ex)
            {
                result.State = DiagnosticTestState.Failure;
                result.Message = ex.Message;
            }

            return result;
        }
        #endregion
    }
}
