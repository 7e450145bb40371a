/*
 * A test result: a settable DiagnosticTestState and a settable message.
 */
using Jam.Diagnostics.Testsuite.Utils;

namespace Jam.Diagnostics.Testsuite.Interfaces
{
    public interface IDiagnosticTestResult
    {
        DiagnosticTestState State { get; set; }
        string Message { get; set; }
    }
}
