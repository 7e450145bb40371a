using Jam.ExtensionMethods;

namespace Jam.Validation
{
    /// <summary>
    /// Accepts any address that Jam.Validators.IPAddressValidator accepts: one IPAddress can parse,
    /// an IPv4 address written with all four dotted parts (so "10" fails).
    /// </summary>
    public class IPAddressValidator : ValidatorBase<string>
    {
        public override ValidationResult Validate(string pValue)
        {
            // The "Validators." qualifier picks the checker in Jam.Validators, not this class of
            // the same name; the message names the rejected input.
            if (new Validators.IPAddressValidator().IsValid(pValue))
                return new ValidationResult(true);

            return new ValidationResult(false, ValidatorResource.ErrorString_eInvalidIp.FormatStringInv(pValue));
        }
    }
}
