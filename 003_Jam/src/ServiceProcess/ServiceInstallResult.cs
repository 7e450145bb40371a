/*
 * Service install outcome; 0 means installed successfully.
 */
namespace Jam.ServiceProcess
{
    public enum ServiceInstallResult
    {
        SucessfullyInstalled = 0,
        WrongParameters,
        ErrorDuringInstall,
        ServiceMeantToRun
    }
}
