/*
 * Presents a trial license built on the shared Trial.Instance object. The constructor configures
 * that object with the product name, a registry path under the local machine hive and a support
 * mail address, then enables it; Install forwards to it. Customer, instance count and key values
 * are fixed to the same defaults as DebugLicense. FeatureFlags is read from the 64-bit registry
 * view on each access, and Validate always returns Valid.
 */
#pragma warning disable 1591
#nullable disable

using System;
using static Jam.BrineFen;
using Jam.License;

namespace Jam.License
{
    public class TrialLicense : ILicense, ILicenseInformation, ILicenseManagement
    {
        private const string TrialID = "Edition";
        /// <summary>
        /// The path is relative to HKEY_LOCAL_MACHINE. This matches UseHKeyLM in the constructor
        /// and the LocalMachine hive opened in FeatureFlags. It is computed once, when the type is
        /// initialised, from CoreObject.Product.
        /// </summary>
        private static readonly string TrialKeyPath = "SOFTWARE\\Cysaren Software\\" + CoreObject.Product + "\\IGK\\Settings";
        /// <summary>
        /// Trial.Instance is shared, so each new TrialLicense writes its settings into the same
        /// object again.
        /// </summary>
        private readonly Trial MyTrial = Trial.Instance;
        private readonly int _CustomerID = 123456;
        private readonly int _InstanceCount = 255;
        private readonly bool _IsPortable;
        private readonly string _LicenseKey = "<trial-license-key>";
        private readonly int _NumericalValue = 2147483647;
        private readonly string _ShortLicenseKey = "12XLQOQ57CT955SS6ILL7EC5AYI39";

        public TrialLicense()
        {
            MyTrial.AppName = CoreObject.Product;
            MyTrial.PathToEncSerialKey = TrialKeyPath;
            MyTrial.SupportEmail = CoreObject.ProductMailAddress;
            MyTrial.UseHKeyLM = true;
            MyTrial.Enabled = true;
        }

        public int CustomerID => _CustomerID;

        public int InstanceCount => _InstanceCount;

        public int FeatureFlags
        {
            get
            {
                // Registry64 selects the 64-bit view even from a 32-bit process. The value is read
                // again on every access and never cached.
                using (var lRegKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine,
                           Microsoft.Win32.RegistryView.Registry64))
                {
                    // A missing key or value gives null through the ?. chain and counts as not
                    // "True". The comparison is ordinal, so only the exact text "True" yields 2,
                    // while "true" yields 0.
                    var lTrialVersion = lRegKey.OpenSubKey(TrialKeyPath)?.GetValue(TrialID)?.ToString();
                    if (string.Equals(lTrialVersion, "True", StringComparison.Ordinal))
                    {
                        return 2;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
        }

        public bool IsPortable => _IsPortable;

        public string LicenseKey => _LicenseKey;

        public int NumericalValue => _NumericalValue;

        public string ShortLicenseKey => _ShortLicenseKey;

        public event EventHandler<KeyChangingEventArgs> KeyChanging
        {
            add { }
            remove { }
        }

        public event EventHandler<KeyChangedEventArgs> KeyChanged
        {
            add { }
            remove { }
        }

        public void CreatePortableLicense(string pLicensePath)
        {
            throw new NotImplementedException();
        }

        public void Install()
        {
            MyTrial.Install();
        }

        public LicenseKeyState InstallLicenseKey(string pLicenseKey)
        {
            throw new NotImplementedException("Not Supported by Trial Mode");
        }

        public bool? OpenLicenseKeyDialog()
        {
            throw new NotImplementedException("Yet to be done (inbetween manual key).");
        }

        public void UninstallLicenseKey()
        {
            throw new NotImplementedException("Not Supported by Trial Mode");
        }

        public LicenseKeyState Validate()
        {
            return LicenseKeyState.Valid;
        }
    }
}
