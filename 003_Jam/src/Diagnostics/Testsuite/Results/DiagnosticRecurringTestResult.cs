using System.Collections.Generic;
using Jam.Diagnostics.Testsuite.Interfaces;
using Jam.Diagnostics.Testsuite.Utils;

namespace Jam.Diagnostics.Testsuite.Results {
    /// <summary>
    ///     A result type which can be used when one a test pass could not be enough to assess a given state. It therefore
    ///     reports to have not been executed and has a container of past results.
    /// </summary>
    public class DiagnosticRecurringTestResult : IDiagnosticTestResult {
        /// <summary>
        ///     ctor
        /// </summary>
        public DiagnosticRecurringTestResult() {
            // Reports NotExecuted because a single pass is not enough to judge the state; earlier
            // passes accumulate in PreviousResults.
            this.State = DiagnosticTestState.NotExecuted;
            this.Message = string.Empty;
            this.PreviousResults = new List<IDiagnosticTestResult>();
        }

        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="pOther">Existing test result</param>
        public DiagnosticRecurringTestResult(IDiagnosticTestResult pOther) {
            // Copies state and message from the other result but not its history; the
            // previous-result list always starts empty.
            this.State = pOther.State;
            // Each instance owns its own list; the setter is private so callers may add entries
            // but not replace the list.
            this.PreviousResults = new List<IDiagnosticTestResult>();
            this.Message = pOther.Message;
        }

        /// <summary>
        ///     The message of the result.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        ///     The state of the test result
        /// </summary>
        public DiagnosticTestState State { get; set; }

        /// <summary>
        ///     Container holding the result of previous test passes.
        /// </summary>
        public List<IDiagnosticTestResult> PreviousResults { get; private set; }
    }
}
