using System;
using Jam.ExtensionMethods;

namespace Jam.Diagnostics.Testsuite.Tests.OperatingSystem.Service {
    /// <summary>
    ///     Base of Functionality Tests which require a service name
    /// </summary>
    public abstract class ServiceTestBase : DiagnosticTestBase {
        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="pServiceName">The name of the service which should be testet</param>
        protected ServiceTestBase(string pServiceName) {
            // Only null is rejected here; an empty name passes through, so checks against an empty
            // service name must be handled by the derived test.
            if (pServiceName.IsNull()) {
                throw new ArgumentNullException(nameof(pServiceName));
            }

            // The setter stays public, so the null rule holds only at construction; later
            // assignment can still set null.
            this.ServiceName = pServiceName;
        }

        /// <summary>
        ///     The service which should be tested
        /// </summary>
        public string ServiceName { get; set; }
    }
}
