using System.Collections.Generic;
using Jam.Diagnostics.Testsuite.Tests.Network;

namespace Jam.Diagnostics.Testsuite.TestSuites {
    /// <summary>
    ///     Test availability of given ports.
    /// </summary>
    public class ImportantPortTests : DiagnosticTestSuiteBase {
        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="pPortList">The list of ports, which should be checked for their availability.</param>
        public ImportantPortTests(IEnumerable<int> pPortList) {
            foreach (int port in pPortList) {
                // Every port is probed on the local machine via a DNS lookup of "LocalHost", whose
                // first address is used.
                this.RegisterTest(new PortAvailableTest(port, "LocalHost"));
            }
        }

        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="pPortList">The list of ports, which should be checked for their availability.</param>
        public ImportantPortTests(params int[] pPortList) {
            // The params form lets callers list ports inline; an empty call registers no tests.
            for (int i = 0; i < pPortList.Length; i++) {
                int currentPort = pPortList[i];

                this.RegisterTest(new PortAvailableTest(currentPort, "LocalHost"));
            }
        }
    }
}
