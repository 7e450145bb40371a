/*
 * Anything that can run a diagnostic test and return an IDiagnosticTestResult.
 */
namespace Jam.Diagnostics.Testsuite.Interfaces
{
    public interface IDiagnosticExecutable
    {
        IDiagnosticTestResult ExecuteTest();
    }
}
