/*
 * On a settings load error, either throw (default, 0) or create a new file.
 */
namespace Jam.Configuration
{
    public enum SettingsLoadErrorBehavior
    {
        ThrowException = 0,
        CreateNewFile
    }
}
