/*
 * Four places settings can be tied to: User (0), Machine, the executing assembly or the entry
 * assembly.
 */
namespace Jam.Configuration
{
    public enum SettingsLocation
    {
        User,
        Machine,
        ExecutingAssembly,
        EntryAssembly
    }
}
