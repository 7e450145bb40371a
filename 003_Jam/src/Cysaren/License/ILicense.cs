#pragma warning disable 1591
#nullable disable

namespace Jam.License
{
    /// <summary>
    /// A licence of the product: its information, its management and the check of its key.
    /// </summary>
    public interface ILicense : ILicenseInformation, ILicenseManagement
    {
        /// <summary>
        /// Checks the key and gives Invalid, Valid or EmbeddedIDPresent.
        /// </summary>
        LicenseKeyState Validate();
    }
}
