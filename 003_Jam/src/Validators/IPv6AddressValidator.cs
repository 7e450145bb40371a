using System.Net;
using System.Net.Sockets;
using Jam.ExtensionMethods;

namespace Jam.Validators
{
    public class IPv6AddressValidator : IPAddressValidator
    {
        #region Public methods

        /// <summary>
        /// Only reached after the string form parsed, so the address is never null from that path.
        /// </summary>
        public override bool IsValid(IPAddress pIPAddress)
        {
            // Any IPv4 address, mapped or not, fails here.
            if (pIPAddress.AddressFamily == AddressFamily.InterNetworkV6)
            {
                return true;
            }

            ErrorMessage = ValidatorResource.IPv6AddressValidator_IPNotValid.FormatString(pIPAddress);

            return false;
        }

        #endregion Public methods
    }
}
