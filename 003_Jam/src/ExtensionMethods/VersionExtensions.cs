using System;


namespace Jam.ExtensionMethods
{
    public static class VersionExtensions
    {
        /// <summary>
        /// Returns a simple two- or three-part <see cref="Version"/> that can be displayed.
        /// </summary>
        public static Version ToDisplayVersion(this Version pVersion)
        {
            if (pVersion.Build > 0)
            {
                return new Version(pVersion.Major, pVersion.Minor, pVersion.Build);
            }

            return new Version(pVersion.Major, pVersion.Minor);
        }

        /// <summary>
        /// Returns a simple two- or three-part version string that can be displayed.
        /// </summary>
        public static string ToDisplayString(this Version pVersion)
        {
            return pVersion.ToDisplayVersion().ToString();
        }
    }
}
