/*
 * Account a service logs on as: built-in, Other, or None (0).
 */
namespace Jam.ServiceProcess
{
    public enum ServiceLogOnType
    {
        None = 0,
        LocalService,
        LocalSystem,
        NetworkService,
        Other
    }
}
