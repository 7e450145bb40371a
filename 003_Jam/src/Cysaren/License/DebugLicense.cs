/*
 * Provides a fixed license through the same three interfaces as the other adapters, with every
 * value settable and Validate always returning Valid. The defaults are customer 123456, 255
 * instances, feature flags 2 and NumericalValue int.MaxValue. The key-management methods and the
 * dialog throw NotImplementedException. Event subscriptions are discarded.
 */
#pragma warning disable 1591
#nullable disable

using System;

namespace Jam.License
{
    public class DebugLicense : ILicense, ILicenseInformation, ILicenseManagement
    {
        private int _CustomerID = 123456;
        private int _InstanceCount = 255;
        private int _FeatureFlags = 2;
        private bool _IsPortable;

        private string _LicenseKey = "<trial-license-key>";

        /// <summary>
        /// 2147483647 equals int.MaxValue.
        /// </summary>
        private int _NumericalValue = 2147483647;

        private string _ShortLicenseKey = "12XLQOQ57CT955SS6ILL7EC5AYI39";

        public int CustomerID
        {
            get { return _CustomerID; }
            set { _CustomerID = value; }
        }

        public int InstanceCount
        {
            get { return _InstanceCount; }
            set { _InstanceCount = value; }
        }

        public int FeatureFlags
        {
            get { return _FeatureFlags; }
            set { _FeatureFlags = value; }
        }

        public bool IsPortable
        {
            get { return _IsPortable; }
            set { _IsPortable = value; }
        }

        public string LicenseKey
        {
            get { return _LicenseKey; }
            set { _LicenseKey = value; }
        }

        public int NumericalValue
        {
            get { return _NumericalValue; }
            set { _NumericalValue = value; }
        }

        public string ShortLicenseKey
        {
            get { return _ShortLicenseKey; }
            set { _ShortLicenseKey = value; }
        }

        /// <summary>
        /// The empty add and remove accessors store no handler, so neither event can ever fire.
        /// </summary>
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

        public LicenseKeyState InstallLicenseKey(string pLicenseKey)
        {
            throw new NotImplementedException("Not Supported by Debug Mode");
        }

        /// <summary>
        /// Throws, whereas ArmadilloLicenseAdapter opens a dialog here. Callers that switch between
        /// adapters must expect the exception.
        /// </summary>
        public bool? OpenLicenseKeyDialog()
        {
            throw new NotImplementedException("Yet to be implemented similar to Armadillo.");
        }

        public void UninstallLicenseKey()
        {
            throw new NotImplementedException("Not Supported by Debug Mode");
        }

        /// <summary>
        /// Ignores every field, so setting LicenseKey or any other value does not change the
        /// result.
        /// </summary>
        public LicenseKeyState Validate()
        {
            return LicenseKeyState.Valid;
        }
    }
}
