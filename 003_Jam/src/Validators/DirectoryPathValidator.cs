/*
 * Checks a string as a directory path by its text alone: null or empty input fails, and so does
 * input containing any character from Path.GetInvalidPathChars, with ErrorMessage set to explain
 * the failure.
 */
using System.IO;
using Jam.ExtensionMethods;

namespace Jam.Validators
{
    public class DirectoryPathValidator : StringValidator
    {
        #region Public methods

        public override bool IsValid(string pValue)
        {
            if (string.IsNullOrEmpty(pValue))
            {
                ErrorMessage = ValidatorResource.DirectoryPathValidator_PathIsNullOrEmpty;
                return false;
            }

            // Only the characters are checked, so a well-formed path that does not exist still
            // passes.
            if (pValue.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                ErrorMessage = ValidatorResource.DirectoryPathValidator_PathNotValid.FormatString(pValue);
                return false;
            }

            return true;
        }

        #endregion Public methods
    }
}
