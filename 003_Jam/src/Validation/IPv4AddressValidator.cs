using System.Net;
using System.Net.Sockets;
using Jam.ExtensionMethods;

namespace Jam.Validation
{
    /// <summary>
    /// Accepts only IPv4 addresses written with all four dotted parts, e.g. "192.168.0.1".
    /// </summary>
    public class IPv4AddressValidator : ValidatorBase<string>
    {
        public override ValidationResult Validate(string pValue)
        {
            IPAddress lAddress;
            if (IPAddress.TryParse(pValue, out lAddress)
                && lAddress.AddressFamily == AddressFamily.InterNetwork
                && pValue.Split('.').Length == 4)
                return new ValidationResult(true);

            return new ValidationResult(false, ValidatorResource.ErrorString_eInvalidIpv4.FormatStringInv(pValue));
        }
    }
}
