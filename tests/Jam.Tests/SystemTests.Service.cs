using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using Jam.ServiceProcess;
using Microsoft.CSharp;
using Xunit;

namespace Jam.Tests
{
    public class SystemServiceTests : IDisposable
    {
        // A service executable as a service project writes it: Main hands its command line to
        // HandleServiceExeParams and returns the result as exit code.
        private const string cServiceExeSource =
            "class Program { static int Main() { return (int)Jam.ServiceProcess.Service.HandleServiceExeParams(false); } }";

        /// <summary>
        /// It is placed in the test's base folder so the referenced Jam assembly resolves next to
        /// it at run time.
        /// </summary>
        private readonly string mExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JamServiceExe_" + Guid.NewGuid().ToString("N") + ".exe");

        public SystemServiceTests()
        {
            var lParameters = new CompilerParameters(new[] { typeof(Service).Assembly.Location }, mExePath) { GenerateExecutable = true };
            CompilerResults lResults = new CSharpCodeProvider().CompileAssemblyFromSource(lParameters, cServiceExeSource);
            Assert.False(lResults.Errors.HasErrors);
        }

        public void Dispose()
        {
            File.Delete(mExePath);
        }

        // Started without arguments (as the service manager starts it) the executable is meant to
        // run as a service; an unknown switch shows the usage hint, waits for a line and is refused.
        [Fact]
        public void HandleServiceExeParamsTellsServiceRunFromWrongParameters()
        {
            string lOutput;
            // Empty output shows that nothing was printed before deciding to run as a service.
            Assert.Equal(ServiceInstallResult.ServiceMeantToRun, RunServiceExe("", out lOutput));
            Assert.Equal(string.Empty, lOutput);

            Assert.Equal(ServiceInstallResult.WrongParameters, RunServiceExe("/bogus", out lOutput));
            Assert.Contains("/install", lOutput);
            Assert.Contains(Path.GetFileName(mExePath), lOutput);
        }

        private ServiceInstallResult RunServiceExe(string pArguments, out string pOutput)
        {
            // The executable runs through mono, so mono must be on the PATH; the path is quoted in
            // case it has spaces.
            var lStartInfo = new ProcessStartInfo("mono", "\"" + mExePath + "\" " + pArguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (Process lProcess = Process.Start(lStartInfo))
            {
                // The blank line answers the wait after the usage hint. Without it, the /bogus run
                // would never exit.
                lProcess.StandardInput.WriteLine();
                // Output is read to the end before waiting, so a full pipe cannot stall the child.
                pOutput = lProcess.StandardOutput.ReadToEnd();
                Assert.True(lProcess.WaitForExit(60000));
                // Main returns the result as int, so the exit code maps straight back to the enum.
                return (ServiceInstallResult)lProcess.ExitCode;
            }
        }
    }
}
