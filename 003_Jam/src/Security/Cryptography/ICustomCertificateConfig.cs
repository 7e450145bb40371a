/*
 * Certificate settings: name, display name, lifetime in whole years, and the X509 store name and
 * location.
 */
using System.Security.Cryptography.X509Certificates;

namespace Jam.Security.Cryptography
{
    public interface ICustomCertificateConfig
    {
        string CertificateName { get; set; }
        string CertificateDisplayName { get; set; }
        int CertificateLifeSpanInYears { get; set; }
        StoreName CertificateStoreName { get; set; }
        StoreLocation CertificateStoreLocation { get; set; }
    }
}
