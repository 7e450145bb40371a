/*
 * Three dialog options; an unset field of this type holds Created.
 */
namespace Jam.Forms.ActiveDirectory
{
    public enum ADUserDialogOption
    {
        Created,
        Existing,
        System
    }
}
