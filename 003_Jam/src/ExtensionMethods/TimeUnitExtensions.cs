using TimeUnit = Jam.Text.TimeUnit;

namespace Jam.ExtensionMethods
{
    /// <summary>
    /// Display texts of a TimeUnit, read from Jam.Properties.TimeUnit as "&lt;Unit&gt;_DisplayName",
    /// "&lt;Unit&gt;_DisplayNameSingular" and "&lt;Unit&gt;_DisplayNameAbbreviation".
    /// </summary>
    public static class TimeUnitExtensions
    {
        public static string GetDisplayName(this TimeUnit pUnit)
        {
            // For a unit named X this reads the resource "X_DisplayName".
            return GetText(pUnit, "_DisplayName");
        }

        public static string GetDisplayNameSingular(this TimeUnit pUnit)
        {
            return GetText(pUnit, "_DisplayNameSingular");
        }

        public static string GetAbbreviation(this TimeUnit pUnit)
        {
            return GetText(pUnit, "_DisplayNameAbbreviation");
        }

        private static string GetText(TimeUnit pUnit, string pSuffix)
        {
            // A null Culture means the current UI culture, and a key missing from the resources
            // gives null.
            return Properties.TimeUnit.ResourceManager.GetString(pUnit.ToString() + pSuffix, Properties.TimeUnit.Culture);
        }
    }
}
