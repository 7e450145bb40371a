/*
 * Test outcome: NotExecuted is -1, then Success 0, Warning 1, Failure 2.
 */
namespace Jam.Diagnostics.Testsuite.Utils
{
    public enum DiagnosticTestState
    {
        NotExecuted = -1,
        Success = 0,
        Warning,
        Failure
    }
}
