/*
 * Immutable outcome of one validation: a flag plus an optional message. The message stays null
 * when none is given, as the validators do on success.
 */
namespace Jam.Validation
{
    public class ValidationResult
    {
        private readonly bool mIsValid;
        private readonly string mMessage;

        public bool IsValid => this.mIsValid;
        public string Message => this.mMessage;

        public ValidationResult(bool pIsValid, string pMessage = null)
        {
            this.mIsValid = pIsValid;
            this.mMessage = pMessage;
        }
    }
}
