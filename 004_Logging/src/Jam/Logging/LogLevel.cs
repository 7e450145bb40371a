namespace Jam.Logging
{
    public enum LogLevel
    {
        Debug = 100,
        Detailed = 200,
        Info = 300,
        Information = Info,
        Warn = 400,
        Warning = Warn,
        Error = 500,
        Fail = Error,
        Fatal = 550,
        Off = 600,
        Silent = Off,
        None = Off
    }
}
