/*
 * IsValid accepts any object, and ErrorMessage holds the text that explains a failed check.
 */
using System;

namespace Jam.Validators
{
    public interface IValidate
    {
        #region Public properties

        string ErrorMessage { get; }

        #endregion Public properties

        #region Public methods

        Boolean IsValid(object pValue);

        #endregion Public methods
    }
}
