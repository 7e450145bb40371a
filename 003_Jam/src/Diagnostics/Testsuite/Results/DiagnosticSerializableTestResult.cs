using System;
using Jam.Diagnostics.Testsuite.Interfaces;
using Jam.Diagnostics.Testsuite.Utils;

namespace Jam.Diagnostics.Testsuite.Results
{
    /// <summary>
    /// This class implements the result of a diagnostic test
    /// </summary>
    [Serializable]
    public class DiagnosticSerializableTestResult : IDiagnosticTestResult
    {
        /// <summary>
        /// Message of test result
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// State of test
        /// </summary>
        public DiagnosticTestState State { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public DiagnosticSerializableTestResult()
        {
            // An empty message and NotExecuted mark a result that no test has filled in yet.
            Message = string.Empty;
            State = DiagnosticTestState.NotExecuted;
        }

        /// <summary>
        /// Constructor that takes an IDiagnosticTestResult interface
        /// </summary>
        /// <param name="pOther">Test result to copy</param>
        public DiagnosticSerializableTestResult(IDiagnosticTestResult pOther)
        {
            // Copies only Message and State, so any extra data on the source result is not carried
            // into this serializable form.
            Message = pOther.Message;
            State = pOther.State;
        }
    }
}
