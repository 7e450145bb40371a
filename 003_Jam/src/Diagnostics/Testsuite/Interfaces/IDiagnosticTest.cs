/*
 * Named, described diagnostic test that can be enabled, run through Execute, and given actions for
 * success, warning and failure; ExecuteTest comes from IDiagnosticExecutable.
 */
using System;

namespace Jam.Diagnostics.Testsuite.Interfaces
{
    public interface IDiagnosticTest : IDiagnosticExecutable
    {
        #region public members

        string Description { get; set; }
        bool Enabled { get; set; }
        string Name { get; set; }

        Action SuccessReaction { get; set; }
        Action WarningReaction { get; set; }
        Action FailureReaction { get; set; }

        #endregion

        #region public methods

        IDiagnosticTestResult Execute();

        #endregion
    }
}
