/*
 * Supplies an object of type T to log; T is covariant, so a provider of a derived type fits.
 */
namespace Jam.Diagnostics.Logging.GenericLog.Interfaces
{
    public interface ISerializableLogObjectProvider<out T>
    {
        #region public members

        T GetSerializableObjectForLogging { get; }

        #endregion
    }
}
