/*
 * COM-visible set of certificate properties modeled on X509Certificate2. Most are read-only;
 * Archived, FriendlyName and PrivateKey can also be set. Purposes lists usages as strings, and
 * SmimeSupported and HasPublicKey report capabilities.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Jam.Security.Cryptography
{
    [ComVisible(true)]
    [Guid("CED85D4E-B133-4AAB-8298-265C6B7483CE")]
    public interface IX509Certificate2DataSourceAdapter
    {
        bool Archived { get; set; }

        X509ExtensionCollection Extensions { get; }
        string FriendlyName { get; set; }
        bool HasPrivateKey { get; }
        bool HasPublicKey { get; }
        string Issuer { get; }
        X500DistinguishedName IssuerName { get; }
        DateTime NotAfter { get; }
        DateTime NotBefore { get; }

        /// <summary>
        /// Unlike PublicKey, the private key can be replaced through this property.
        /// </summary>
        AsymmetricAlgorithm PrivateKey { get; set; }

        PublicKey PublicKey { get; }
        StringCollection Purposes { get; }
        /// <summary>
        /// Typed as a string here, whereas X509Certificate2 exposes raw data as a byte array.
        /// </summary>
        string RawData { get; }
        string SerialNumber { get; }
        string SignatureAlgorithm { get; }
        bool SmimeSupported { get; }
        string Subject { get; }
        X500DistinguishedName SubjectName { get; }
        string Thumbprint { get; }
        int Version { get; }
        string ToString();
        string ToString(bool verbose);
    }
}
