/*
 * Two diagnostic tests that ask the Service helper about the service named in the base class. One
 * checks only that the service is installed; the other checks installation first and then maps the
 * controller status to a result state. Both return a DiagnosticDefaultTestResult whose message
 * names the service.
 */
using Jam.Diagnostics.Testsuite.Interfaces;
using Jam.Diagnostics.Testsuite.Results;
using Jam.Diagnostics.Testsuite.Utils;
using Jam.ExtensionMethods;
using Jam.ServiceProcess;

namespace Jam.Diagnostics.Testsuite.Tests.OperatingSystem.Service
{
    /// <summary>
    /// Prüft ob ein Dienst installiert ist.
    /// </summary>
    public class ServiceExistanceTest : ServiceTestBase
    {
        /// <summary>
        /// Hands the name to ServiceTestBase, which exposes it as ServiceName for Execute.
        /// </summary>
        public ServiceExistanceTest(string pServiceName) : base(pServiceName) { }

        #region Methods

        /// <summary>
        /// Führt den Test aus und gibt das Ergebnis zurück.
        /// </summary>
        /// <returns>Ein <see cref="IDiagnosticTestResult"/>-Test mit dem Ergebnis des Testdurchlaufs.</returns>
        public override IDiagnosticTestResult Execute()
        {
            // Installed maps to Success and anything else to Failure; no status is read, so a
            // stopped service still passes this test.
            return Jam.ServiceProcess.Service.IsServiceInstalled(ServiceName)
                ? new DiagnosticDefaultTestResult(DiagnosticTestState.Success, Jam.Properties.Resources.Service0IsInstalled.FormatString(ServiceName))
                : new DiagnosticDefaultTestResult(DiagnosticTestState.Failure, Jam.Properties.Resources.Service0IsNotInstalled.FormatString(ServiceName));
        }
        #endregion
    }

    /// <summary>
    /// Prüft ob ein Dienst läuft.
    /// </summary>
    public class ServiceRunningTest : ServiceTestBase
    {
        public ServiceRunningTest(string pServiceName) : base(pServiceName) { }

        #region Methods

        /// <summary>
        /// Führt den Test aus und gibt das Ergebnis zurück.
        /// </summary>
        /// <returns>Ein <see cref="IDiagnosticTestResult"/>-Test mit dem Ergebnis des Testdurchlaufs.</returns>
        public override IDiagnosticTestResult Execute()
        {
            var result = new DiagnosticDefaultTestResult();

            // The installation check comes first, so a missing service is reported as not
            // installed before any status is queried.
            if (!Jam.ServiceProcess.Service.IsServiceInstalled(ServiceName))
            {
                result.State = DiagnosticTestState.Failure;
                result.Message = Jam.Properties.Resources.Service0IsNotInstalled.FormatString(ServiceName);
                return result;
            }

            var serviceStatus = Jam.ServiceProcess.Service.GetServiceStatus(ServiceName);

            // Running is Success and Stopped is Failure; every other status, e.g. StartPending or
            // Paused, becomes a Warning whose message includes the status.
            if (serviceStatus == System.ServiceProcess.ServiceControllerStatus.Running)
            {
                result.State = DiagnosticTestState.Success;
                result.Message = Jam.Properties.Resources.Service0IsRunning.FormatString(ServiceName);
            }
            else if (serviceStatus == System.ServiceProcess.ServiceControllerStatus.Stopped)
            {
                result.State = DiagnosticTestState.Failure;
                result.Message = Jam.Properties.Resources.Service0IsNotRunning.FormatString(ServiceName);
            }
            else
            {
                result.State = DiagnosticTestState.Warning;
                result.Message = Jam.Properties.Resources.Service0IsInState1.FormatString(ServiceName, serviceStatus);
            }

            return result;
        }
        #endregion
    }
}
