/*
 * An implementing object only has to expose a read-only string Key.
 */
namespace Jam.Collections
{
    public interface ICacheObject
    {
        #region public members

        string Key { get; }

        #endregion
    }
}
