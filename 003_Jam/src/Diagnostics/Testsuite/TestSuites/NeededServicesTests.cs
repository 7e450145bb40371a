using System.Collections.Generic;
using Jam.Diagnostics.Testsuite.Tests.OperatingSystem.Service;
using Jam.Diagnostics.Testsuite.Utils;

namespace Jam.Diagnostics.Testsuite.TestSuites {
    /// <summary>
    ///     Test necessary services, whether they are present and running or not.
    /// </summary>
    public class NeededServicesTests : DiagnosticTestSuiteBase {
        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="pServiceList">The list of services names.</param>
        public NeededServicesTests(IEnumerable<string> pServiceList) {
            // Every name yields one test; a null name reaches ServiceTestBase, whose constructor
            // throws.
            foreach (string service in pServiceList) {
                this.RegisterTest(new ServiceRunningTest(service));
            }
        }

        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="pServiceList">The list of services names.</param>
        public NeededServicesTests(params string[] pServiceList) {
            // Duplicates are not removed, so a repeated name is checked twice.
            for (int i = 0; i < pServiceList.Length; i++) {
                string service = pServiceList[i];
                this.RegisterTest(new ServiceRunningTest(service));
            }
        }
    }
}
