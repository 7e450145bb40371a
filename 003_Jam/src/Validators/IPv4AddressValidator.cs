/*
 * Narrows the base IP check to IPv4: text that parses as an address of any other family, such as
 * "::1", fails with an IPv4-specific message.
 */
using System.Net;
using System.Net.Sockets;
using Jam.ExtensionMethods;

namespace Jam.Validators
{
    public class IPv4AddressValidator : IPAddressValidator
    {
        #region Public methods

        public override bool IsValid(IPAddress pIPAddress)
        {
            if (pIPAddress.AddressFamily == AddressFamily.InterNetwork)
            {
                return true;
            }

            ErrorMessage = ValidatorResource.IPv4AddressValidator_IPNotValid.FormatString(pIPAddress);

            return false;
        }

        #endregion Public methods
    }
}
