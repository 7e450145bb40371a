/*
 * A plain enum, not flags: the values 0, 1 and 2 each select one action.
 */
namespace Jam.Win32Wrapper
{
    public enum MessageFilter
    {
        Reset = 0,
        Allow = 1,
        Disallow = 2
    }
}
