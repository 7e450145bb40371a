#pragma warning disable 1591
#nullable disable

using System;

namespace Jam.License
{
    /// <summary>
    /// Installing, removing and exchanging the licence key.
    /// </summary>
    public interface ILicenseManagement
    {
        /// <summary>
        /// KeyChanging comes before a change and may cancel it; KeyChanged follows a completed
        /// change.
        /// </summary>
        event EventHandler<KeyChangingEventArgs> KeyChanging;

        event EventHandler<KeyChangedEventArgs> KeyChanged;

        void CreatePortableLicense(string pLicensePath);

        LicenseKeyState InstallLicenseKey(string pLicenseKey);

        bool? OpenLicenseKeyDialog();

        void UninstallLicenseKey();
    }
}
