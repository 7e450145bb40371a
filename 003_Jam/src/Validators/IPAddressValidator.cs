using System.Net;
using System.Net.Sockets;
using Jam.ExtensionMethods;

namespace Jam.Validators
{
    /// <summary>
    /// Parses the string first, then hands the parsed address to the typed overload, which
    /// subclasses narrow by family.
    /// </summary>
    public class IPAddressValidator : StringValidator
    {
        #region Public methods

        public override bool IsValid(string pValue)
        {
            IPAddress lIPAddress;
            // A failed parse sets the generic message; subclasses never see unparsable text. An
            // IPv4 address needs all four dotted parts ("10" would parse as 0.0.0.10).
            if (!IPAddress.TryParse(pValue, out lIPAddress)
                || (lIPAddress.AddressFamily == AddressFamily.InterNetwork && pValue.Split('.').Length != 4))
            {
                ErrorMessage = ValidatorResource.IPAddressValidator_IPNotValid.FormatString(pValue);
                return false;
            }

            return IsValid(lIPAddress);
        }

        /// <summary>
        /// Base form accepts any parsed address and leaves ErrorMessage as set earlier.
        /// </summary>
        public virtual bool IsValid(IPAddress pIPAddress)
        {
            return true;
        }

        #endregion Public methods
    }
}
