/*
 * Exposes the license state held by the Armadillo.Instance singleton through the three license
 * interfaces. Key queries, the serial dialog and validation are forwarded to that singleton.
 * Installing, uninstalling, portable licenses, FeatureFlags and NumericalValue throw
 * NotImplementedException. Subscriptions to the key change events are discarded, so handlers never
 * run.
 */
#pragma warning disable 1591
#nullable disable

using System;
using System.Globalization;
using Jam.License;
using Jam.Security;

namespace Jam.License
{
    public class ArmadilloLicenseAdapter : ILicense, ILicenseInformation, ILicenseManagement
    {
        /// <summary>
        /// Never assigned, so IsPortable always returns false.
        /// </summary>
        private readonly bool _IsPortable;

        public int CustomerID
        {
            // Falls back to "123" when no embedded ID string is returned. int.Parse with invariant
            // format throws FormatException for a non-numeric ID and OverflowException for a value
            // beyond the Int32 range.
            get
            {
                string lCustID = Armadillo.Instance.EmbeddedUserIDAsString();
                if ((lCustID == null))
                {
                    lCustID = "123";
                }

                return int.Parse(lCustID, NumberFormatInfo.InvariantInfo);
            }
        }

        public int InstanceCount => Armadillo.Instance.GetLicenseCount();

        public int FeatureFlags => throw new NotImplementedException("Feature flags are currently not supported");

        public bool IsPortable => _IsPortable;

        public string LicenseKey => Armadillo.Instance.ProductKey();

        public int NumericalValue => throw new NotImplementedException("Numeric license keys are currently not supported.");

        public string ShortLicenseKey => Armadillo.Instance.GetShortProductKey();

        public event EventHandler<KeyChangedEventArgs> KeyChanged
        {
            add { }
            remove { }
        }

        public event EventHandler<KeyChangingEventArgs> KeyChanging
        {
            add { }
            remove { }
        }

        public void CreatePortableLicense(string pLicensePath)
        {
            throw new NotImplementedException();
        }

        public LicenseKeyState InstallLicenseKey(string pLicenseKey)
        {
            throw new NotImplementedException("Not Supported by Armadillo");
        }

        public bool? OpenLicenseKeyDialog()
        {
            return Armadillo.Instance.QuerySerialDialog();
        }

        public void UninstallLicenseKey()
        {
            throw new NotImplementedException("Not Supported by Armadillo");
        }

        /// <summary>
        /// The stolen-key check decides first: when it reports true, the result is
        /// EmbeddedIDPresent even if a valid key is installed. Otherwise IsValidKeyInstalled
        /// chooses between Valid and Invalid.
        /// </summary>
        public LicenseKeyState Validate()
        {
            if (!Armadillo.Instance.UsingStolenKey())
            {
                if (Armadillo.Instance.IsValidKeyInstalled())
                {
                    return LicenseKeyState.Valid;
                }

                return LicenseKeyState.Invalid;
            }

            return LicenseKeyState.EmbeddedIDPresent;
        }
    }
}
