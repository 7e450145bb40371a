using System.Net;
using System.Net.Sockets;
using Jam.ExtensionMethods;

namespace Jam.Validation
{
    /// <summary>
    /// Accepts any address IPAddress can parse; an IPv4 address must be written with all four
    /// dotted parts, so "10" (which parses as 0.0.0.10) fails.
    /// </summary>
    public class IPAddressValidator : ValidatorBase<string>
    {
        public override ValidationResult Validate(string pValue)
        {
            IPAddress lAddress;
            if (IPAddress.TryParse(pValue, out lAddress)
                && (lAddress.AddressFamily != AddressFamily.InterNetwork || pValue.Split('.').Length == 4))
                return new ValidationResult(true);

            return new ValidationResult(false, ValidatorResource.ErrorString_eInvalidIp.FormatStringInv(pValue));
        }
    }
}
