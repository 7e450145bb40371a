namespace Jam.Observables
{
    /// <summary>
    /// Error is 0 and severity falls as the value rises, so a lower number means a more serious
    /// issue.
    /// </summary>
    public enum ValidationSeverity
    {
        // ReSharper disable StringLiteralTypo
        // ReSharper disable InconsistentNaming
        RequiredField = 30,
        Info = 20,
        Warning = 10,
        Error = 0
        // ReSharper restore StringLiteralTypo
        // ReSharper restore InconsistentNaming
    }
}
