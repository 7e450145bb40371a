#pragma warning disable 1591
#nullable disable

namespace Jam.License
{
    /// <summary>
    /// The facts a licence gives about the installation: customer, key and what it allows.
    /// </summary>
    public interface ILicenseInformation
    {
        /// <summary>
        /// All members are read-only; changes to the licence go through ILicenseManagement.
        /// </summary>
        int CustomerID { get; }

        int InstanceCount { get; }

        int FeatureFlags { get; }

        bool IsPortable { get; }

        string LicenseKey { get; }

        int NumericalValue { get; }

        string ShortLicenseKey { get; }
    }
}
