/*
 * Hands the address check to MailHelpers.IsValidEmailAddress and, when it fails, puts the rejected
 * text into a formatted ErrorMessage.
 */
using Jam.ExtensionMethods;
using Jam.Net;

namespace Jam.Validators
{
    public class EMailValidator : StringValidator
    {
        #region Public methods

        public override bool IsValid(string pValue)
        {
            if (MailHelpers.IsValidEmailAddress(pValue))
            {
                return true;
            }

            ErrorMessage = ValidatorResource.EMailValidator_MailAddressNotValid.FormatString(pValue);

            return false;
        }

        #endregion Public methods
    }
}
