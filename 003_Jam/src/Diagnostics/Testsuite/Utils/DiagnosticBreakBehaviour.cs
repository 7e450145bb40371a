/*
 * Whether a test run always continues (0), or breaks on warning or error.
 */
namespace Jam.Diagnostics.Testsuite.Utils
{
    public enum DiagnosticBreakBehaviour
    {
        AlwaysContinue = 0,
        BreakOnWarning = 1,
        BreakOnError = 2
    }
}
