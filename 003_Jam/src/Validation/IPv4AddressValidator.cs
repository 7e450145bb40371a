using Jam.ExtensionMethods;

namespace Jam.Validation
{
    /// <summary>
    /// Accepts only what Jam.Validators.IPv4AddressValidator accepts: IPv4 addresses written with all
    /// four dotted parts, e.g. "192.168.0.1".
    /// </summary>
    public class IPv4AddressValidator : ValidatorBase<string>
    {
        public override ValidationResult Validate(string pValue)
        {
            // Unlike IPAddressValidator, this rejects IPv6; the "Validators." qualifier avoids
            // calling this class itself.
            if (new Validators.IPv4AddressValidator().IsValid(pValue))
                return new ValidationResult(true);

            return new ValidationResult(false, ValidatorResource.ErrorString_eInvalidIpv4.FormatStringInv(pValue));
        }
    }
}
