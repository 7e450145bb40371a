/*
 * Accepts integers from 0 through 65535, the port number range, and otherwise reports the value in
 * a formatted message.
 */
using Jam.ExtensionMethods;


namespace Jam.Validation
{
    public class PortValidator : ValidatorBase<int>
    {
        public override ValidationResult Validate(int pValue)
        {
            if (pValue >= 0 && pValue <= 65535)
                return new ValidationResult(true);

            return new ValidationResult(false, ValidatorResource.ErrorString_ePortInvalid.FormatStringInv(pValue));
        }
    }
}
