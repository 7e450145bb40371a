/*
 * Computes a SHA-256 digest of a certificate's raw encoded bytes and returns it as hex text.
 */
using System;
using System.Security.Cryptography.X509Certificates;


namespace Jam.ExtensionMethods
{
    public static class X509Certificate2Extensions
    {
        /// <summary>
        /// Gets the certificates SHA256 hash as a string.
        /// </summary>
        /// <param name="pCertificate">The certificate.</param>
        public static string GetCertHashSha256String(this X509Certificate2 pCertificate)
        {
            using (var aSha256Hasher = new System.Security.Cryptography.SHA256Managed())
            {
                var aSha256Hash = aSha256Hasher.ComputeHash(pCertificate.RawData);
                // BitConverter.ToString yields upper-case hex pairs joined by hyphens; the
                // resource string is then removed from that text.
                return BitConverter.ToString(aSha256Hash).Replace(ResourceStrings.dvr(11113), string.Empty);
            }
        }
    }
}
