using System.Collections.Generic;
using Jam.Diagnostics.Testsuite.Interfaces;
using Jam.Diagnostics.Testsuite.Utils;
using Jam.ExtensionMethods;

namespace Jam.Diagnostics.Testsuite.Results
{
    /// <summary>
    /// This class implements the result of a diagnostic worker non serializable
    /// </summary>
    public class DiagnosticWorkerResult : IDiagnosticTestResult
    {
        /// <summary>
        /// List of single test results
        /// </summary>
        public List<IDiagnosticTestResult> TestResults { get; private set; }
        /// <summary>
        /// State of diagnostic tests
        /// </summary>
        public DiagnosticTestState State { get; set; }
        /// <summary>
        /// Message of diagnostic tests
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Constructor that evaluate message from a collection of IDiagnosticTestResult
        /// </summary>
        /// <param name="pResultsList">Results of the single tests</param>
        public DiagnosticWorkerResult(IEnumerable<IDiagnosticTestResult> pResultsList)
        {
            // The input is copied into a new list, so later changes to the caller's collection do
            // not affect TestResults or the counts below.
            TestResults = new List<IDiagnosticTestResult>(pResultsList);
            // The overall state starts at Success, so an empty input gives Success with every
            // count at zero.
            var lStatus = DiagnosticTestState.Success;
            // 0 = NotExecuted, 1 = Success, 2 = Warnings, 3 = Failures, 4 = Total
            var lStates = new int[5];

            foreach (IDiagnosticTestResult lResult in TestResults)
            {
                // A state outside the four handled cases adds to no bucket but is still counted in
                // the total.
                switch (lResult.State)
                {
                    case DiagnosticTestState.NotExecuted:
                        ++lStates[0];
                        break;
                    case DiagnosticTestState.Success:
                        ++lStates[1];
                        break;
                    case DiagnosticTestState.Warning:
                        ++lStates[2];
                        break;
                    case DiagnosticTestState.Failure:
                        ++lStates[3];
                        break;
                }

                ++lStates[4];

                // Failure outranks Warning: once a failure is seen, later warnings never lower the
                // overall state back to Warning.
                if (lResult.State == DiagnosticTestState.Warning && lStatus != DiagnosticTestState.Failure)
                {
                    lStatus = DiagnosticTestState.Warning;
                }

                // Any single failure makes the whole run a failure, whatever order the results
                // come in.
                if (lResult.State == DiagnosticTestState.Failure)
                {
                    lStatus = DiagnosticTestState.Failure;
                }
            }

            State = lStatus;
            // Arguments go in the order total, passed, warned, failed, skipped. For example, 5
            // results with 3 Success, 1 Warning and 1 NotExecuted give 5, 3, 1, 0, 1.
            Message = Jam.Properties.Resources.DiagnosticWorkerResultMessage.FormatString(new object[] { lStates[4], lStates[1], lStates[2], lStates[3], lStates[0] });
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public DiagnosticWorkerResult()
        {
            TestResults = new List<IDiagnosticTestResult>();
            Message = string.Empty;
            State = DiagnosticTestState.NotExecuted;
        }
    }
}
