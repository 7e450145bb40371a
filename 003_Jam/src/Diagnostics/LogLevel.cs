/*
 * COM-visible levels that rise with detail, from None (0) through 5, 10, 20 and 30 to Debug (100),
 * so they order by number.
 */
using System.Runtime.InteropServices;

namespace Jam.Diagnostics
{
    [ComVisible(true)]
    [Guid("88A41A91-8453-4AFB-BA75-DB2E5BDBD8DA")]
    public enum LogLevel
    {
        None = 0,
        ErrorsAndWarnings = 5,
        MailFlow = 10,
        MailFlowAndBackup = 20,
        Detailed = 30,
        Debug = 100
    }
}
