/*
 * A diagnostic test that keeps its previous results and counts of runs, successes, warnings and
 * failures, plus a failure threshold, a file name and whether warnings count as failures.
 */
using Jam.Diagnostics.Testsuite.Results;
using System.Collections.Generic;

namespace Jam.Diagnostics.Testsuite.Interfaces
{
    public interface IDiagnosticRecurringTest : IDiagnosticTest
    {
        #region public members

        string FileName { get; set; }

        int FailureThreshold { get; set; }

        bool CountWarningsAsFailure { get; set; }

        List<DiagnosticSerializableTestResult> PreviousResults { get; }
        int ExecutedCount { get; }
        int SuccessCount { get; }
        int WarningCount { get; }
        int FailureCount { get; }

        #endregion
    }
}
