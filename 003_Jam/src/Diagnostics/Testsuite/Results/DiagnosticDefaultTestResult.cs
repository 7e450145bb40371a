using System;
using Jam.Diagnostics.Testsuite.Interfaces;
using Jam.Diagnostics.Testsuite.Utils;

namespace Jam.Diagnostics.Testsuite.Results {
    /// <summary>
    ///     Represents a simple test result which consists of a state and a message.
    /// </summary>
    [Serializable]
    public class DiagnosticDefaultTestResult : IDiagnosticTestResult {
        /// <summary>
        ///     ctor
        /// </summary>
        public DiagnosticDefaultTestResult() {
            // Defaults to NotExecuted with an empty message so a result that is never filled in
            // does not read as success.
            this.Message = string.Empty;
            this.State = DiagnosticTestState.NotExecuted;
        }

        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="pState">The state of the test result.</param>
        /// <param name="pMessage">The message of the result.</param>
        public DiagnosticDefaultTestResult(DiagnosticTestState pState, string pMessage) {
            // The message is stored as given; null is not replaced with an empty string here.
            this.State = pState;
            this.Message = pMessage;
        }

        /// <summary>
        ///     The message of the result.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        ///     The current state of the test.
        /// </summary>
        public DiagnosticTestState State { get; set; }
    }
}
