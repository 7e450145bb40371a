using System;
using System.Diagnostics;
using System.Threading;
using Jam.Diagnostics;
using Xunit;

namespace Jam.Tests
{
    public class ProcessExTests
    {
        [Fact]
        public void ProcessExStartsScriptsThroughTheirHostAndCapturesOutput()
        {
            // A .ps1 path is rewritten to start powershell.exe, with the script path quoted after
            // -File and the original arguments appended after it.
            var process = new ProcessEx { StartInfo = new ProcessStartInfo(@"C:\jobs\x.ps1", "-a") };
            Assert.Equal(@"C:\Windows\System32\WindowsPowerShell\v1.0\powershell.exe", process.StartInfo.FileName);
            Assert.Equal("-NoProfile -ExecutionPolicy ByPass -File \"C:\\jobs\\x.ps1\" -a", process.StartInfo.Arguments);

            // Extended streams are rewound at their end, which WaitForExit() waits for (a race
            // with the Exited thread before; a few runs show it).
            for (int i = 0; i < 20; i++)
                using (var echo = ProcessEx.Start(new ProcessStartInfo("/bin/echo", "hi") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }, true))
                {
                    echo.WaitForExit();
                    Assert.Equal("hi", echo.StandardOutputEx.ReadToEnd().Trim());
                }

            // Capturing the extended streams needs redirection, so a start with UseShellExecute
            // set is expected to throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => ProcessEx.Start(new ProcessStartInfo("/bin/echo") { UseShellExecute = true }, true));
        }
    }
}
