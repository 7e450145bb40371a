using Jam.ActiveDirectory;
using Jam.Reflection;
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace Jam.Security.Cryptography
{
    /// <summary>
    /// Exposes certificate fields as display strings through a COM default interface.
    /// </summary>
    [Serializable]
    [ComDefaultInterface(typeof(IX509Certificate2DataSourceAdapter))]
    [Guid("4610FF35-63FA-4A67-A7CE-99E32F15082D")]
    public class X509Certificate2DataSourceAdapter : X509Certificate2, IX509Certificate2DataSourceAdapter
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the X509Certificate2DataSourceAdapter class.
        /// </summary>
        /// <param name="pBaseCert">The local certificate object to get the new adapter instance from.</param>
        public X509Certificate2DataSourceAdapter(X509Certificate2 pBaseCert)
        {
            // Copies the fields of pBaseCert into this instance through reflection, so the adapter
            // reads the same certificate data.
            ReflectionUtils.ShallowCopyObject(pBaseCert, this);
        }

        /// <summary>
        /// Constructor for deserialization.
        /// </summary>
        /// <param name="pInfo">Serialization information.</param>
        /// <param name="pContext">Streaming context.</param>
        protected X509Certificate2DataSourceAdapter(SerializationInfo pInfo, StreamingContext pContext) : base(pInfo, pContext)
        { }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether the X.509 certificate has a private key.
        /// </summary>
        bool IX509Certificate2DataSourceAdapter.HasPrivateKey
        {
            get { return this.HasPrivateKey; }
        }

        /// <summary>
        /// Gets a value indicating whether the certificate contains a PublicKey.
        /// </summary>
        public bool HasPublicKey
        {
            get { return this.PublicKey != null; }
        }

        /// <summary>
        /// Gets the issuer for this instance.
        /// </summary>
        public string Issuer
        {
            get { return ADUtils.RemoveLDIFTokens(this.IssuerName.Name); }
        }

        /// <summary>
        /// Gets a list of strings describing the uses of this Certificate.
        /// </summary>
        public StringCollection Purposes
        {
            // Gathers the friendly name of every enhanced key usage across all EKU extensions. The
            // result is empty when the certificate has none.
            get
            {
                StringCollection retVal = new StringCollection();

                foreach (X509Extension ext in this.Extensions)
                {
                    if (ext is X509EnhancedKeyUsageExtension usageExt)
                        foreach (Oid usage in usageExt.EnhancedKeyUsages)
                            retVal.Add(usage.FriendlyName);
                }
                return retVal;
            }
        }

        /// <summary>
        /// Gets raw certificate date
        /// </summary>
        public string RawData
        {
            get
            {
                // Decodes the DER bytes with the system's default code page. The string is for
                // display and may not map back to the original bytes.
                return Encoding.Default.GetString(base.RawData);
            }
        }

        /// <summary>
        /// Gets the friendly name of the X509Certificate2 SignatureAlgorithm.
        /// </summary>
        public string SignatureAlgorithm
        {
            get
            {
                return base.SignatureAlgorithm.FriendlyName;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current key usages support S/MIME decription/encription.
        /// </summary>
        public bool SmimeSupported
        {
            get
            {
                // True only when the subject text lacks "<MS>" and a private key is present. The
                // extensions are not examined.
                if (this.Subject.Contains("<MS>") == false && this.HasPrivateKey)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Gets the subject for this instance.
        /// </summary>
        public string Subject
        {
            get
            {
                string retVal = ADUtils.RemoveLDIFTokens(this.SubjectName.Name);

                // Subjects without a CN get the RFC822 alternative name appended. If none is
                // found, the result ends in ", ".
                if (retVal.Contains("CN=") == false)
                    retVal += ", " + GetSubjectAlternativeNames();

                return retVal;
            }
        }

        /// <summary>
        /// Gets the subject alternative name for this instance.
        /// </summary>
        private string GetSubjectAlternativeNames()
        {
            // Without RegexOptions.Multiline, $ anchors at the end of the text. The value returned
            // is what follows the first '=' on the last line of the formatted extension.
            foreach (X509Extension ext in this.Extensions)
            {
                string tmp = ext.Format(multiLine: true);

                if (tmp.Contains("RFC822 Name="))
                    return Regex.Match(tmp, @"(?:=(.*)$)").Groups[1].Value;
            }

            // Empty when no extension's text contains "RFC822 Name=".
            return string.Empty;
        }
        #endregion

        /// <summary>
        /// Gets or sets a value that indicates whether an X.509 certificate has been archived.
        /// </summary>
        bool IX509Certificate2DataSourceAdapter.Archived
        {
            get
            {
                return this.Archived;
            }
            set
            {
                this.Archived = value;
            }
        }

        /// <summary>
        /// Gets a collection of X509Extension objects.
        /// </summary>
        X509ExtensionCollection IX509Certificate2DataSourceAdapter.Extensions
        {
            get
            {
                return this.Extensions;
            }
        }

        /// <summary>
        /// Gets or sets the friendly name of the certificate.
        /// </summary>
        string IX509Certificate2DataSourceAdapter.FriendlyName
        {
            get
            {
                return this.FriendlyName;
            }
            set
            {
                this.FriendlyName = value;
            }
        }

        /// <summary>
        /// Gets the X500DistinguishedName associated with the issuer of a certificate.
        /// </summary>
        X500DistinguishedName IX509Certificate2DataSourceAdapter.IssuerName
        {
            get
            {
                return this.IssuerName;
            }
        }

        /// <summary>
        /// Gets the date in local time after which an X.509 certificate is no longer valid.
        /// </summary>
        DateTime IX509Certificate2DataSourceAdapter.NotAfter
        {
            get
            {
                return this.NotAfter;
            }
        }

        /// <summary>
        /// Gets the date in local time on which a certificate becomes valid.
        /// </summary>
        DateTime IX509Certificate2DataSourceAdapter.NotBefore
        {
            get
            {
                return this.NotBefore;
            }
        }

        /// <summary>
        /// Gets or sets the private key associated with a certificate.
        /// </summary>
        AsymmetricAlgorithm IX509Certificate2DataSourceAdapter.PrivateKey
        {
            get
            {
                return this.PrivateKey;
            }
            set
            {
                this.PrivateKey = value;
            }
        }

        /// <summary>
        /// Gets a PublicKey object associated with a certificate.
        /// </summary>
        PublicKey IX509Certificate2DataSourceAdapter.PublicKey
        {
            get
            {
                return this.PublicKey;
            }
        }

        /// <summary>
        /// Gets the serial number of an X.509 certificate.
        /// </summary>
        string IX509Certificate2DataSourceAdapter.SerialNumber
        {
            get
            {
                return this.SerialNumber;
            }
        }

        /// <summary>
        /// Gets the X500DistinguishedName associated with the subject from an X.509 certificate.
        /// </summary>
        X500DistinguishedName IX509Certificate2DataSourceAdapter.SubjectName
        {
            get
            {
                return this.SubjectName;
            }
        }

        /// <summary>
        /// Gets the thumbnail, or hash, for an X.509 certificate.
        /// </summary>
        string IX509Certificate2DataSourceAdapter.Thumbprint
        {
            get
            {
                return this.Thumbprint;
            }
        }

        /// <summary>
        /// Gets the X.509 format version of a certificate.
        /// </summary>
        int IX509Certificate2DataSourceAdapter.Version
        {
            get
            {
                return this.Version;
            }
        }
    }
}
