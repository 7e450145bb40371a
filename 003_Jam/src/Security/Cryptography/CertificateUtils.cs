using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Jam.Security.Cryptography
{
    /// <summary>
    /// Finds, creates, adds and removes certificates in the X.509 stores.
    /// </summary>
    public static class CertificateUtils
    {
        /// <summary>
        /// The first certificate in the store that matches pFindValue by pFindType, valid or not
        /// (a self-signed certificate is never chain-valid); null when none matches.
        /// </summary>
        public static X509Certificate2 RetrieveFirstMatchingCertificate(X509FindType pFindType, object pFindValue, StoreName pStoreName, StoreLocation pStoreLocation)
        {
            var lStore = new X509Store(pStoreName, pStoreLocation);
            lStore.Open(OpenFlags.ReadOnly);
            try
            {
                var lFound = lStore.Certificates.Find(pFindType, pFindValue, false);
                return lFound.Count > 0 ? lFound[0] : null;
            }
            finally
            {
                lStore.Close();
            }
        }

        /// <summary>
        /// Creates a self-signed certificate for "CN=pName" with a 2048-bit RSA key, valid from
        /// pNotBefore to pNotAfter, with pDisplayName as friendly name. The private key is persisted
        /// in the key store of pStoreLocation, so it stays usable once the certificate is added to a
        /// store there.
        /// </summary>
        public static X509Certificate2 CreateSelfSignedCertificate(string pName, string pDisplayName, DateTime pNotBefore, DateTime pNotAfter, StoreLocation pStoreLocation)
        {
            using (var lRsa = RSA.Create(2048))
            {
                var lRequest = new CertificateRequest("CN=" + pName, lRsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                lRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
                lRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, false));
                lRequest.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(lRequest.PublicKey, false));

                using (var lEphemeral = lRequest.CreateSelfSigned(new DateTimeOffset(pNotBefore), new DateTimeOffset(pNotAfter)))
                {
                    // The key of CreateSelfSigned lives only in memory; a round trip through PFX
                    // stores it in the user's or the machine's key container.
                    var lKeyStorage = X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable |
                        (pStoreLocation == StoreLocation.LocalMachine ? X509KeyStorageFlags.MachineKeySet : X509KeyStorageFlags.UserKeySet);
                    var lCertificate = new X509Certificate2(lEphemeral.Export(X509ContentType.Pfx), (string)null, lKeyStorage);
                    lCertificate.FriendlyName = pDisplayName;
                    return lCertificate;
                }
            }
        }

        /// <summary>
        /// Adds pCertificate (with its private key, if it has one) to the store.
        /// </summary>
        public static void AddCertToStore(StoreName pStoreName, StoreLocation pStoreLocation, X509Certificate2 pCertificate)
        {
            var lStore = new X509Store(pStoreName, pStoreLocation);
            lStore.Open(OpenFlags.ReadWrite);
            try
            {
                lStore.Add(pCertificate);
            }
            finally
            {
                lStore.Close();
            }
        }

        /// <summary>
        /// Removes pCertificate from the store; nothing happens when it is not there.
        /// </summary>
        public static void RemoveCertFromStore(StoreName pStoreName, StoreLocation pStoreLocation, X509Certificate2 pCertificate)
        {
            var lStore = new X509Store(pStoreName, pStoreLocation);
            lStore.Open(OpenFlags.ReadWrite);
            try
            {
                lStore.Remove(pCertificate);
            }
            finally
            {
                lStore.Close();
            }
        }
    }
}
