using System.Collections.Generic;
using Jam.Diagnostics.Testsuite.Interfaces;
using Jam.Diagnostics.Testsuite.Results;
using Jam.Diagnostics.Testsuite.Utils;

namespace Jam.Diagnostics.Testsuite
{
    /// <summary>
    /// Basisklasse für Diagnosekomponenten.
    /// </summary>
    public class DiagnosticTestSuiteBase
    {
        #region Properties

        /// <summary>
        /// Alle zu ausführenden Tests.
        /// </summary>
        public List<IDiagnosticExecutable> Tests { get; private set; }
        /// <summary>
        /// Das <see cref="DiagnosticWorkerResult"/> welches beim ausführen der Tests erzeugt wird.
        /// </summary>
        public DiagnosticWorkerResult WorkerResult { get; private set; }

        /// <summary>
        /// Das Verhalten der Testsuite wenn ein <see cref="DiagnosticTestState"/> ungleich Success auftritt.
        /// </summary>
        public DiagnosticBreakBehaviour BreakBehaviour { get; set; }
        #endregion

        /// <summary>
        /// Erstellt eine neue <see cref="DiagnosticTestSuiteBase"/>-Instanz.
        /// </summary>
        public DiagnosticTestSuiteBase()
        {
            // Tests run in the order they are registered, and that order decides which results
            // exist after an early break.
            Tests = new List<IDiagnosticExecutable>();
            // By default every registered test runs, whatever state each one reports.
            BreakBehaviour = DiagnosticBreakBehaviour.AlwaysContinue;
            // Starts out as an empty result so callers reading it before the first run don't hit
            // null.
            WorkerResult = new DiagnosticWorkerResult();
        }

        #region Methods

        /// <summary>
        /// Führt alle Tests in <see cref="Tests"/> aus.
        /// </summary>
        /// <returns>Eine Collection aller Ergebnisse der <see cref="IDiagnosticTestResult"/>.</returns>
        public virtual DiagnosticWorkerResult ExecuteAllTests()
        {
            // Collects only the tests that actually ran; after a break the remaining tests have no
            // entry at all.
            var iterationResults = new List<IDiagnosticTestResult>();

            foreach (var test in Tests)
            {
                IDiagnosticTestResult res = test.ExecuteTest();

                // The result is added before the break checks, so the test that triggers the stop
                // is still part of the result.
                iterationResults.Add(res);

                // BreakOnWarning also stops on Failure, because a failure counts as at least as
                // serious as a warning.
                if (BreakBehaviour == DiagnosticBreakBehaviour.BreakOnWarning
                    && (res.State == DiagnosticTestState.Warning || res.State == DiagnosticTestState.Failure))
                    break;

                if (BreakBehaviour == DiagnosticBreakBehaviour.BreakOnError && res.State == DiagnosticTestState.Failure)
                    break;
            }

            // Replaces the previous run's result instead of appending to it, so each call reports
            // one run only.
            WorkerResult = new DiagnosticWorkerResult(iterationResults);
            return WorkerResult;
        }

        /// <summary>
        /// Registriert einen Test der Ausgeführt werden soll.
        /// </summary>
        /// <param name="pTest">Der zu registrierende <see cref="IDiagnosticExecutable"/>-Test.</param>
        public void RegisterTest(IDiagnosticExecutable pTest)
        {
            Tests.Add(pTest);
        }

        /// <summary>
        /// Registriert mehrere Tests die Ausgeführt werden sollen.
        /// </summary>
        /// <param name="pTests">Die zu registrierenden <see cref="IDiagnosticExecutable"/>-Tests.</param>
        public void RegisterTests(ICollection<IDiagnosticExecutable> pTests)
        {
            // Appends in the collection's enumeration order; existing tests stay ahead of the new
            // ones.
            Tests.AddRange(pTests);
        }
        #endregion
    }
}
