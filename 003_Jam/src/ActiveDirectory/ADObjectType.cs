/*
 * Kinds of directory object handled: Group is 0, User is 1.
 */
namespace Jam.ActiveDirectory
{
    public enum ADObjectType
    {
        Group = 0,
        User = 1,
    }
}
