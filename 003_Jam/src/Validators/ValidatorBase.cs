/*
 * Holds ErrorMessage, which only derived classes can set; the base IsValid accepts any value and
 * resets the message to empty.
 */
namespace Jam.Validators
{
    public abstract class ValidatorBase : IValidate
    {
        #region Public properties

        public string ErrorMessage { get; protected set; }

        #endregion Public properties

        #region Public methods

        public virtual bool IsValid(object pValue)
        {
            ErrorMessage = string.Empty;

            return true;
        }

        #endregion Public methods
    }
}
