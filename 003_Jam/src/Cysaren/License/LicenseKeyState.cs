#pragma warning disable 1591
#nullable disable

namespace Jam.License
{
    /// <summary>
    /// Result of a licence key check.
    /// </summary>
    public enum LicenseKeyState
    {
        /// <summary>
        /// Invalid is the first member, value zero, so it is the default.
        /// </summary>
        Invalid,
        Valid,
        EmbeddedIDPresent
    }
}
