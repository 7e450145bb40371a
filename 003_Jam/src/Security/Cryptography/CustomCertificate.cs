/*
 * Manages one self-signed certificate described by an ICustomCertificateConfig: looking it up by
 * subject name, creating and installing it, or removing it. Each operation reads name, store and
 * location from the config at call time, so later config changes affect the next call. The Try
 * methods look in the store first and return false when the lookup result rules the action out.
 * CustomCertificateConfig is a settable config with defaults of two years, the My store and
 * CurrentUser.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Jam.Security.Cryptography
{
    public class CustomCertificate
    {
        private readonly ICustomCertificateConfig _managedCertificateConfig;

        public string CertificateName
        {
            get
            {
                return _managedCertificateConfig.CertificateName;
            } 
        }

        public CustomCertificate(ICustomCertificateConfig pManagedCertificateConfig)
        {
            _managedCertificateConfig = pManagedCertificateConfig;
        }

        /// <summary>
        /// The out value is the first certificate in the configured store and location found by
        /// subject name with the configured name; it is null when there is no match, and the method
        /// then returns false.
        /// </summary>
        public bool TryRetrieveFromStore(out X509Certificate2 pRetrievedCertificate)
        {
            pRetrievedCertificate = CertificateUtils.RetrieveFirstMatchingCertificate(X509FindType.FindBySubjectName,
                _managedCertificateConfig.CertificateName, _managedCertificateConfig.CertificateStoreName,
                _managedCertificateConfig.CertificateStoreLocation);

            return pRetrievedCertificate != null;
        }

        /// <summary>
        /// Returns false and leaves the store untouched if a matching certificate already exists;
        /// otherwise it creates and installs one and returns true.
        /// </summary>
        public bool TryCreateAndInstallCertificateToStore()
        {
            X509Certificate2 existingCertificate;
            var hasRetrievedCertificate = TryRetrieveFromStore(out existingCertificate);

            if (!hasRetrievedCertificate)
            {
                CreateAndInstallCertificateToStore();
            }
            else
            {
                return false;
            }

            return true;
        }

        public void CreateAndInstallCertificateToStore()
        {
            // Validity starts one day before now, so the certificate is valid at once, and ends
            // the configured number of years from now; with the default of 2 years, creation at
            // noon today gives NotBefore at noon yesterday and NotAfter at noon two years on.
            var newCertificate = CertificateUtils.CreateSelfSignedCertificate(_managedCertificateConfig.CertificateName, _managedCertificateConfig.CertificateDisplayName,
                DateTime.Now.Subtract(new TimeSpan(1, 0, 0, 0)), DateTime.Now.AddYears(_managedCertificateConfig.CertificateLifeSpanInYears),
                _managedCertificateConfig.CertificateStoreLocation);

            try
            {
                CertificateUtils.AddCertToStore(_managedCertificateConfig.CertificateStoreName, _managedCertificateConfig.CertificateStoreLocation, newCertificate);
            }
            finally
            {
                // The created certificate object is disposed whether or not adding it to the store
                // succeeds.
                newCertificate?.Dispose();
            }
        }

        /// <summary>
        /// Removes only the first match found by TryRetrieveFromStore and returns false when none
        /// exists.
        /// </summary>
        public bool TryRemoveCertificateFromStore()
        {
            X509Certificate2 existingCertificate;
            var hasRetrievedCertificate = TryRetrieveFromStore(out existingCertificate);

            if (hasRetrievedCertificate)
            {
                CertificateUtils.RemoveCertFromStore(_managedCertificateConfig.CertificateStoreName,
                    _managedCertificateConfig.CertificateStoreLocation, existingCertificate);
            }
            else
            {
                return false;
            }

            return true;
        }
    }

    public class CustomCertificateConfig : ICustomCertificateConfig
    {
        private string _certificateName;
        private string _certificateDisplayName;
        /// <summary>
        /// Default lifetime in years, used by CreateAndInstallCertificateToStore for NotAfter.
        /// </summary>
        private int _certificateLifeSpanInYears = 2;
        private StoreName _certificateStoreName = StoreName.My;
        private StoreLocation _certificateStoreLocation = StoreLocation.CurrentUser;

        public string CertificateName
        {
            get
            {
                return _certificateName;
            }
            set
            {
                _certificateName = value;
            }
        }
        public string CertificateDisplayName
        {
            get
            {
                return _certificateDisplayName;
            }
            set
            {
                _certificateDisplayName = value;
            }
        }
        public int CertificateLifeSpanInYears
        {
            get
            {
                return _certificateLifeSpanInYears;
            }
            set
            {
                _certificateLifeSpanInYears = value;
            }
        }
        public StoreName CertificateStoreName
        {
            get
            {
                return _certificateStoreName;
            }
            set
            {
                _certificateStoreName = value;
            }
        }
        public StoreLocation CertificateStoreLocation
        {
            get
            {
                return _certificateStoreLocation;
            }
            set
            {
                _certificateStoreLocation = value;
            }
        }
    }
}
