/*
 * Window show commands with implicit values from 0 (Hide) to 11 (ForceMinimize), so reordering
 * members changes their numbers.
 */
namespace Jam.Win32Wrapper
{
    public enum ShowWindowOption
    {
        Hide,
        ShowNormal,
        ShowMinimized,
        Maximize,
        NoActive,
        Show,
        Minimize,
        ShowMinimizedNoActive,
        ShowNA,
        Restore,
        Default,
        ForceMinimize
    }
}
