/*
 * None (0) forces nothing, and each Force value forces one update-check result.
 */
namespace Jam
{
    public enum CheckForUpdateQaOption
    {
        None = 0,
        ForceUpdateAvailable,
        ForceNewMajorVersion,
        ForceOsNotSupported
    }
}
