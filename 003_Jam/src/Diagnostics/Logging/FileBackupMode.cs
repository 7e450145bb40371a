/*
 * When log files are backed up: never (0), by size, or every day.
 */
namespace Jam.Diagnostics.Logging
{
    public enum FileBackupMode
    {
        None = 0,
        Size,
        EveryDay
    }
}
