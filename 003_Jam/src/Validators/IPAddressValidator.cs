using System.Net;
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
            // A failed parse sets the generic message; subclasses never see unparsable text.
            if (!IPAddress.TryParse(pValue, out lIPAddress))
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
