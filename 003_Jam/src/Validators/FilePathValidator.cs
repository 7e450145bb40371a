/*
 * Adds a check of the last path segment to the directory path check: that segment must be present
 * and must contain no character from Path.GetInvalidFileNameChars.
 */
using System.IO;
using Jam.ExtensionMethods;

namespace Jam.Validators
{
    public class FilePathValidator : DirectoryPathValidator
    {
        #region Public methods

        public override bool IsValid(string pValue)
        {
            if (!(base.IsValid(pValue)))
            {
                return false;
            }

            string lFileName = Path.GetFileName(pValue);

            // A path ending in a separator, such as "C:\data\", gives an empty file name and fails
            // here.
            if (string.IsNullOrEmpty(lFileName))
            {
                ErrorMessage = ValidatorResource.FilePathValidator_FileNameIsNullOrEmpty;
                return false;
            }

            if (lFileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                ErrorMessage = ValidatorResource.FilePathValidator_FileNameNotValid.FormatString(lFileName);
                return false;
            }

            return true;
        }

        #endregion Public methods
    }
}
